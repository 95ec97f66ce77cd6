using System;
using UnityEngine;

/// <summary>
/// An on/off slide switch of the options screen: tapping it flips the state and raises _onToggle;
/// SetState sets it from saved options, sliding the knob (_knob between _offPosition and
/// _onPosition) or placing it at once, and raises _onToggle unless silent.
/// </summary>
public class SlideToggleControl : MonoBehaviour
{
    public event Action<bool> _onToggle;

    public Transform _knob;
    public Vector3 _offPosition;
    public Vector3 _onPosition;
    public float _slideTime = 0.2f;

    private bool _state;

    public void SetState(bool state, bool immediately = false, bool silent = false)
    {
        _state = state;
        if (_knob != null)
        {
            Vector3 target = state ? _onPosition : _offPosition;
            if (immediately)
                _knob.localPosition = target;
            else
                Holoville.HOTween.HOTween.To(_knob, _slideTime, new Holoville.HOTween.TweenParms().Prop("localPosition", target));
        }
        if (!silent && _onToggle != null)
            _onToggle(_state);
    }

    /// <summary>The switch was tapped.</summary>
    public void OnClick()
    {
        SetState(!_state);
    }
}
