using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The ball thrown at a tapped mole: it flies to the target in the given time, marking the target
/// as having a ball in flight, reports its arrival and goes away.
/// </summary>
public class WhackAMoleBall : MonoBehaviour
{
	public event Action<WhackAMoleBall> OnArrive;

	public WhackAMoleTarget target { get; private set; }

	public void Animate(WhackAMoleTarget toTarget, float time)
	{
		target = toTarget;
		target._ball = this;
		StartCoroutine(FlyCor(time));
	}

	private IEnumerator FlyCor(float time)
	{
		Vector3 from = transform.position;
		for (float elapsed = 0f; elapsed < time; elapsed += Time.deltaTime)
		{
			transform.position = Vector3.Lerp(from, target.transform.position, elapsed / time);
			yield return null;
		}
		transform.position = target.transform.position;
		if (OnArrive != null)
		{
			OnArrive(this);
		}
		target._ball = null;
		Destroy(gameObject);
	}
}
