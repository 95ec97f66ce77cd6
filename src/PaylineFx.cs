/*
 * Caches the transform and the particle system's starting emission rate. Simplify turns the
 * particle object off and leaves the trail and line settings alone.
 */
using UnityEngine;

public class PaylineFx : MonoBehaviour
{
	public Color _lineTint = Color.white;

	public Color _particleTint = Color.white;

	public ParticleSystem _fx;

	public Material _lineMaterial;

	public TrailRenderer _trail;

	[HideInInspector]
	public float _emissionRate;

	[HideInInspector]
	public Transform _t;

	private void Awake()
	{
		_t = transform;
		if (_fx != null)
		{
			_emissionRate = _fx.emissionRate;
		}
	}

	public void Simplify()
	{
		if (_fx != null)
		{
			_fx.gameObject.SetActive(false);
		}
	}
}
