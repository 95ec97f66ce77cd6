/*
 * Hides a list of objects in Awake and switches them back on from a coroutine started in Start,
 * after either one frame or _delay seconds. AutoFillArrayWithMasksAndParticles can rebuild that
 * list from the active particle systems and sprite masks under a given object.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DelayedActivation : MonoBehaviour 
{
	public List<GameObject> _objects;
	public float _delay;
	public bool _waitForOneFrame = true;

#region Unity Entry Points
	private void Awake()
	{
		DeactivateObjects();
	}

	private void Start () 
	{
		StartCoroutine(Activate());
	}
#endregion

	private IEnumerator Activate()
	{
		if (_waitForOneFrame) {
			// Yielding any plain value waits one frame, so _delay is ignored when _waitForOneFrame
			// is set.
			yield return 1;
		}else {
			yield return new WaitForSeconds(_delay);
		}

		int i = 0, n = _objects.Count;

		while(i < n)
		{
			GameObject obj = _objects[i];
			// Entries destroyed before activation are skipped.
			if (obj != null)
			{
				obj.SetActive(true);
			}

			++i;
		}
	}

	public void AutoFillArrayWithMasksAndParticles(GameObject obj)
	{
		_objects = new List<GameObject>();
		ParticleSystem[] particles = obj.GetComponentsInChildren<ParticleSystem>(false);
		foreach (var particle in particles) {
			_objects.Add(particle.gameObject);
		}
		SpriteMask[] masks = obj.GetComponentsInChildren<SpriteMask>(false);
		foreach (var mask in masks) {
			_objects.Add(mask.gameObject);
		}
	}

	public void DeactivateObjects()
	{
		foreach(GameObject obj in _objects)
		{
			if(obj != null)
			{
				obj.SetActive(false);
			}
		}
	}
}
