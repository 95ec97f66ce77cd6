/*
 * Emits one sparkle particle after the delay passed to PlayAnimation and reports whether it has
 * happened since the last reset; without a sparkle system the flag stays false.
 */
using UnityEngine;
using System.Collections;

public class BigWinCoin : MonoBehaviour {

	public ParticleSystem _sparkle;
	
	public Transform _t;

	private bool _sparklePlayed;
	public bool _SparklePlayed
	{
		get{
			return _sparklePlayed;
		}
	}

	void ResetAnimation()
	{
		_sparklePlayed = false;
	}

	public void PlayAnimation(float delay)
	{
		ResetAnimation();
		StartCoroutine(PlayAnimationCor(delay));
	}

	IEnumerator PlayAnimationCor(float delay)
	{
		yield return new WaitForSeconds(delay);
		PlaySparkle();
	}

	void PlaySparkle()
	{
		if(_sparkle != null)
		{
			_sparkle.Emit(1);
			_sparklePlayed = true;
		}
	}
}
