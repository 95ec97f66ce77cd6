using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A UI camera that always shows the 1024-unit-wide, at least 768-unit-high UI area: on screens
/// narrower than 4:3 the visible height grows. height is that visible height in UI units; the
/// cameras place themselves on the area's centre.
/// </summary>
public class FlexibleUICamera : MonoBehaviour
{
    public static float height = 768f;

    private static readonly List<FlexibleUICamera> _cameras = new List<FlexibleUICamera>();

    void Awake()
    {
        _cameras.Add(this);
        UpdateCamera();
    }

    void OnDestroy()
    {
        _cameras.Remove(this);
    }

    /// <summary>
    /// Recomputes the visible height from the screen and re-places every camera.
    /// </summary>
    public static void ForceUpdateAll()
    {
        UpdateHeight();
        for (int i = 0; i < _cameras.Count; i++)
            _cameras[i].UpdateCamera();
    }

    static void UpdateHeight()
    {
        if (Screen.width > 0 && Screen.height > 0)
            height = Mathf.Max(768f, 1024f * Screen.height / Screen.width);
    }

    void UpdateCamera()
    {
        UpdateHeight();
        transform.localPosition = new Vector3(512f, height * 0.5f, transform.localPosition.z);
    }
}
