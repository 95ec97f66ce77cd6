using UnityEngine;

/// <summary>
/// A light of the frenzy effect that sweeps around while the component is enabled (the effect
/// disables it when it stops).
/// </summary>
public class FrenzyModeLightController : MonoBehaviour
{
	public float _degreesPerSecond = 90f;

	private void Update()
	{
		transform.Rotate(0f, 0f, _degreesPerSecond * Time.deltaTime);
	}
}
