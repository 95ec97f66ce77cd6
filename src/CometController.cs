using UnityEngine;

/// <summary>
/// The comet effect of the theme's comet symbol (SlotReelDistance keeps one per reel): a comet
/// circling the symbol while it passes, an idle glow once it has landed, and a burst when the
/// reel stops on it.
/// </summary>
public class CometController : MonoBehaviour
{
	public Transform _comet;
	public GameObject _idle;
	public ParticleSystem _explosion;

	private float _secondsPerTurn;
	private bool _circling;

	/// <summary>
	/// Starts the comet circling, one turn every secondsPerTurn seconds.
	/// </summary>
	public void Animate(float secondsPerTurn)
	{
		_secondsPerTurn = secondsPerTurn;
		_circling = secondsPerTurn > 0f;
		if (_comet != null)
		{
			_comet.gameObject.SetActive(true);
		}
	}

	public void Explode()
	{
		_circling = false;
		if (_comet != null)
		{
			_comet.gameObject.SetActive(false);
		}
		if (_explosion != null)
		{
			_explosion.Play();
		}
	}

	public void AnimateIdle()
	{
		if (_idle != null)
		{
			_idle.SetActive(true);
		}
	}

	/// <summary>
	/// Ends the idle glow; with keepExplosion false a burst still playing is stopped too.
	/// </summary>
	public void StopAnimateIdle(bool keepExplosion)
	{
		if (_idle != null)
		{
			_idle.SetActive(false);
		}
		if (!keepExplosion && _explosion != null)
		{
			_explosion.Stop();
		}
	}

	public void StopAnimation()
	{
		_circling = false;
		if (_comet != null)
		{
			_comet.gameObject.SetActive(false);
		}
		StopAnimateIdle(false);
	}

	private void Update()
	{
		if (_circling && _comet != null)
		{
			_comet.RotateAround(transform.position, Vector3.forward, 360f * Time.deltaTime / _secondsPerTurn);
		}
	}
}
