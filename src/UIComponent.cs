using UnityEngine;

/// <summary>
/// A part of the main screen (top bar, middle, bottom bar) that slides away and back: it keeps its
/// transform, object and the position it started at.
/// </summary>
public class UIComponent : MonoBehaviour
{
    public Transform _t;
    public GameObject _go;
    public Vector3 _startPosition;

    void Awake()
    {
        _t = transform;
        _go = gameObject;
        _startPosition = _t.localPosition;
    }
}
