using UnityEngine;

/// <summary>
/// The effect played over three jackpot symbols; the slot machine stops it when a new spin
/// starts and destroys it with the machine.
/// </summary>
public class TripleJackpotSymbolEffect : MonoBehaviour
{
	public void StopAnimation()
	{
		foreach (ParticleSystem particles in GetComponentsInChildren<ParticleSystem>(true))
		{
			particles.Stop();
		}
		gameObject.SetActive(false);
	}
}
