using UnityEngine;

/// <summary>
/// Waves the jackpot winner text up and down along a sine while its object is active.
/// </summary>
public class SinWaveTextEffect : MonoBehaviour
{
    public float _amplitude = 10f;
    public float _frequency = 2f;

    private Vector3 _basePosition;

    void OnEnable()
    {
        _basePosition = transform.localPosition;
    }

    void Update()
    {
        transform.localPosition = _basePosition + new Vector3(0f, Mathf.Sin(Time.time * _frequency * 2f * Mathf.PI) * _amplitude, 0f);
    }

    void OnDisable()
    {
        transform.localPosition = _basePosition;
    }
}
