using UnityEngine;

/// <summary>
/// A bar that fills from a minimum to a maximum value: SetValue moves the fill to the value, at
/// once or easing there over _fillTime; the fill is _fill's x scale (0..1).
/// </summary>
public class ProgressBarControl : MonoBehaviour
{
    public Transform _fill;
    public float _fillTime = 0.5f;

    private float _min;
    private float _max = 1f;
    private float _value;
    private float _shownValue;

    public void SetValueRange(float min, float max)
    {
        _min = min;
        _max = max;
        ShowFill();
    }

    public void SetValue(float value, bool immediately)
    {
        _value = Mathf.Clamp(value, _min, _max);
        if (immediately)
        {
            _shownValue = _value;
            ShowFill();
        }
    }

    void Update()
    {
        if (_shownValue == _value)
            return;
        float step = Mathf.Abs(_max - _min) * Time.deltaTime / Mathf.Max(0.01f, _fillTime);
        _shownValue = Mathf.MoveTowards(_shownValue, _value, step);
        ShowFill();
    }

    void ShowFill()
    {
        if (_fill == null)
            return;
        float share = _max > _min ? Mathf.Clamp01((_shownValue - _min) / (_max - _min)) : 0f;
        Vector3 s = _fill.localScale;
        _fill.localScale = new Vector3(share, s.y, s.z);
    }
}
