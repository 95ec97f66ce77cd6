using System;
using UnityEngine;

/// <summary>
/// A treasure chest on the level-up screen. While set for picking and enabled, a tap (OnButtonDown
/// from its tk2d button) raises OnClick; Highlight pulses it until StopHighlight; _wasPicked marks
/// an opened chest.
/// </summary>
public class TreasureChestButton : MonoBehaviour
{
    public event Action<TreasureChestButton> OnClick;

    public Transform _t;
    public bool _wasPicked;
    public float _highlightScale = 1.1f;
    public float _highlightSpeed = 4f;

    private bool _pickable;
    private bool _highlighted;

    void Awake()
    {
        _t = transform;
        tk2dButton button = GetComponent<tk2dButton>();
        if (button != null)
            button.ButtonDownEvent += OnButtonDown;
    }

    void OnButtonDown(tk2dButton source)
    {
        if (_pickable && enabled && OnClick != null)
            OnClick(this);
    }

    public void SetForPicking()
    {
        _pickable = true;
        _wasPicked = false;
    }

    public void MakeDisabled()
    {
        _pickable = false;
    }

    public void Highlight()
    {
        _highlighted = true;
    }

    public void StopHighlight()
    {
        if (_highlighted && !_wasPicked)
            _t.localScale = Vector3.one;
        _highlighted = false;
    }

    void Update()
    {
        if (_highlighted && !_wasPicked)
        {
            float s = 1f + (_highlightScale - 1f) * (0.5f + 0.5f * Mathf.Sin(Time.time * _highlightSpeed));
            _t.localScale = new Vector3(s, s, 1f);
        }
    }
}
