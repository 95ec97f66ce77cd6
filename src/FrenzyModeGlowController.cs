using UnityEngine;

/// <summary>
/// The glow of the frenzy (free spins) effect: while glowing, its renderer's colour pulses in and
/// out once every _pulseTime seconds; stopped, it is off.
/// </summary>
public class FrenzyModeGlowController : MonoBehaviour
{
	public Renderer _glow;
	public float _pulseTime = 1f;

	private bool _glowing;
	private float _time;

	public void StartGlowing()
	{
		_glowing = true;
		_time = 0f;
		SetAlpha(0f);
	}

	public void StopGlowing()
	{
		_glowing = false;
		SetAlpha(0f);
	}

	private void Update()
	{
		if (!_glowing)
		{
			return;
		}
		_time += Time.deltaTime;
		float phase = (_time % _pulseTime) / _pulseTime;
		SetAlpha(phase < 0.5f ? phase * 2f : (1f - phase) * 2f);
	}

	private void SetAlpha(float alpha)
	{
		if (_glow == null)
		{
			return;
		}
		Color c = _glow.material.color;
		c.a = alpha;
		_glow.material.color = c;
	}
}
