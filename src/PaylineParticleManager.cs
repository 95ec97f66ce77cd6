/*
 * Pools ten PaylineParticle instances and keeps one running as a demo. Test plays a particle once
 * over a random payline in the next of six colors. When the particle is fully stopped it goes back
 * into the pool and Test runs again.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

public class PaylineParticleManager : MonoBehaviour
{
	public PaylineParticle _prefab;

	public Transform _t;

	private Queue<PaylineParticle> _pool = new Queue<PaylineParticle>();

	private Color[] _colors = new Color[6];

	private int _lastColor = -1;

	private void Start()
	{
		// Removes any particles already under this object before building the pool.
		PaylineParticle[] componentsInChildren = GetComponentsInChildren<PaylineParticle>(true);
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			Object.DestroyImmediate(componentsInChildren[i].gameObject);
		}
		for (int j = 0; j < 10; j++)
		{
			PaylineParticle paylineParticle = Object.Instantiate(_prefab);
			paylineParticle._t.parent = _t;
			paylineParticle._t.position = Vector3.zero;
			paylineParticle._t.localRotation = Quaternion.identity;
			paylineParticle.name = "Payline Particle " + j;
			// Started with no payline, so each particle stops at once without waiting.
			StartCoroutine(paylineParticle.StopParticle());
			_pool.Enqueue(paylineParticle);
		}
		componentsInChildren = GetComponentsInChildren<PaylineParticle>(true);
		for (int k = 0; k < componentsInChildren.Length; k++)
		{
			componentsInChildren[k].StopParticle();
			_pool.Enqueue(componentsInChildren[k]);
		}
		_colors[0] = Color.blue;
		_colors[1] = Color.red;
		_colors[2] = Color.green;
		_colors[3] = Color.cyan;
		_colors[4] = Color.yellow;
		_colors[5] = Color.magenta;
		Test();
	}

	private PaylineParticle GetParticle()
	{
		// Dequeue throws when the pool is empty.
		return _pool.Dequeue();
	}

	private void StoreParticle(PaylineParticle ps)
	{
		_pool.Enqueue(ps);
	}

	private void ParticleSystemDone(PaylineParticle p)
	{
	}

	private void ParticleSystemTotallyDone(PaylineParticle p)
	{
		StoreParticle(p);
		Test();
	}

	private void Test()
	{
		PaylineParticle particle = GetParticle();
		// Colors cycle blue, red, green, cyan, yellow and magenta, by index modulo 6.
		_lastColor++;
		particle.PlayParticle(new PaylineSymbolPositions(new int[5]
		{
			Random.Range(0, 3),
			Random.Range(0, 3),
			Random.Range(0, 3),
			Random.Range(0, 3),
			Random.Range(0, 3)
		}), ParticleSystemDone, ParticleSystemTotallyDone, 1, _colors[_lastColor % _colors.Length]);
	}
}
