using UnityEngine;

/// <summary>
/// Places a UI element at _position from an anchor point (0..1) of the screen, or of the
/// SizedObject area of _parentObject when _isRelative. _screenDeltaMultiplier moves it by that
/// share of the screen's extra size beyond 1024x768, and with _respectContent the element's own
/// SizedObject is shifted so that its _contentAnchor point sits on the anchor. Placement is redone
/// every frame while _doUpdate is set, and on UpdateValues.
/// </summary>
public class RelativePosition : MonoBehaviour
{
    public Vector2 _anchor;
    public Vector2 _contentAnchor;
    public Vector3 _position;
    public Vector2 _screenDeltaMultiplier;
    public bool _doUpdate = true;
    public bool _respectContent;
    public bool _isRelative;
    public GameObject _parentObject;
    public Transform _t;

    /// <summary>How far the UI screen exceeds 1024x768 (never negative).</summary>
    internal static Vector2 ScreenDelta
    {
        get { return new Vector2(Mathf.Max(0f, Brain._screenWidth - 1024f), Mathf.Max(0f, FlexibleUICamera.height - 768f)); }
    }

    void Awake()
    {
        _t = transform;
    }

    void LateUpdate()
    {
        if (_doUpdate)
            UpdateValues();
    }

    public void UpdateValues()
    {
        if (_t == null)
            _t = transform;

        bool relative = _isRelative && _parentObject != null;
        Vector2 area;
        if (relative)
        {
            SizedObject parentSize = _parentObject.GetComponent<SizedObject>();
            area = parentSize != null ? parentSize._dimensions : Vector2.zero;
        }
        else
        {
            area = new Vector2(Mathf.Max(1024f, Brain._screenWidth), FlexibleUICamera.height);
        }

        Vector2 p = Vector2.Scale(area, _anchor) + Vector2.Scale(ScreenDelta, _screenDeltaMultiplier) + new Vector2(_position.x, _position.y);
        if (_respectContent)
        {
            SizedObject own = GetComponent<SizedObject>();
            if (own != null)
                p -= Vector2.Scale(own._dimensions, _contentAnchor);
        }

        if (relative)
        {
            Vector3 origin = _parentObject.transform.position;
            _t.position = new Vector3(origin.x + p.x, origin.y + p.y, origin.z + _position.z);
        }
        else
        {
            _t.localPosition = new Vector3(p.x, p.y, _position.z);
        }
    }
}
