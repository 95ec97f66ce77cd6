using UnityEngine;

/// <summary>
/// Lets code find the scene's cameras: the UI camera (and its tk2d camera), the reels camera and
/// the big-win text camera. One lives in the boot scene.
/// </summary>
public class CameraLocator : MonoBehaviour
{
    public static CameraLocator instance;

    public Camera _ui;
    public tk2dCamera _uiTk2d;
    public tk2dCamera _reels;
    public Camera _bigText;

    void Awake()
    {
        instance = this;
    }
}
