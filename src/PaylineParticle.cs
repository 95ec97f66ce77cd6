/*
 * Moves an emitter along a payline's points, emitting one particle per system each frame and
 * turning to face the next point. After the last point it restarts until its runs are used up.
 * Then it calls done at once, and calls totallyDone after StopParticle waits the first system's
 * start lifetime.
 */
using UnityEngine;
using System.Collections;

public class PaylineParticle : MonoBehaviour
{
	private const float MAX_SPEED = 2000f;

	public PaylineSymbolPositions _payline;

	public ParticleSystem[] _p;

	public Transform _t;

	private int _runsLeft;

	private int _currentTarget;

	private bool _enabled = true;

	private event System.Action<PaylineParticle> _done;

	private event System.Action<PaylineParticle> _totallyDone;

	public void PlayParticle(PaylineSymbolPositions payline, System.Action<PaylineParticle> done, System.Action<PaylineParticle> totallyDone, int runs, Color c)
	{
		_payline = payline;
		_t.localPosition = _payline._positions[0];
		// Needs at least two points, because the first target is index 1.
		_currentTarget = 1;
		_t.LookAt(_payline._positions[_currentTarget]);
		_done = done;
		_totallyDone = totallyDone;
		_runsLeft = runs;
		foreach (ParticleSystem particleSystem in _p)
		{
			particleSystem.startColor = c;
			particleSystem.Simulate(0.0001f);
			particleSystem.Play();
		}
		_enabled = true;
		base.enabled = true;
	}

	public IEnumerator StopParticle()
	{
		_enabled = false;
		if (_payline != null)
		{
			yield return new WaitForSeconds(_p[0].startLifetime);
		}
		foreach (ParticleSystem particleSystem in _p)
		{
			particleSystem.Stop();
		}
		base.enabled = false;
		if (this._totallyDone != null)
		{
			this._totallyDone(this);
		}
	}

	private void Update()
	{
		if (!_enabled)
		{
			return;
		}
		foreach (ParticleSystem p in _p)
		{
			p.Emit(1);
		}
		// MoveTowards returns the target exactly once it is within the frame's step, so the
		// equality check holds. At 60 fps that step is about 33 units.
		_t.localPosition = Vector3.MoveTowards(_t.localPosition, _payline._positions[_currentTarget], MAX_SPEED * Time.deltaTime);
		if (_t.localPosition == _payline._positions[_currentTarget])
		{
			_currentTarget++;
			if (_currentTarget >= _payline._positions.Length)
			{
				_runsLeft--;
				if (_runsLeft > 0)
				{
					_t.localPosition = _payline._positions[0];
					_currentTarget = 1;
					_t.LookAt(_payline._positions[_currentTarget]);
				}
				else
				{
					StartCoroutine(StopParticle());
					this._done(this);
				}
			}
			else
			{
				_t.LookAt(_payline._positions[_currentTarget]);
			}
		}
	}
}
