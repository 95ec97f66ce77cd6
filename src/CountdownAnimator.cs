using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Counts down before a mini game starts: shows _seconds, _seconds - 1 ... 1, one per second,
/// then reports that the countdown is complete.
/// </summary>
public class CountdownAnimator : MonoBehaviour
{
	public event Action<CountdownAnimator> OnCountdownComplete;

	public tk2dTextMesh _text;
	public int _seconds = 3;

	public void Animate()
	{
		StartCoroutine(CountdownCor());
	}

	private IEnumerator CountdownCor()
	{
		for (int i = _seconds; i > 0; i--)
		{
			if (_text != null)
			{
				_text.gameObject.SetActive(true);
				_text.text = i.ToString();
				_text.Commit();
			}
			yield return new WaitForSeconds(1f);
		}
		if (_text != null)
		{
			_text.gameObject.SetActive(false);
		}
		if (OnCountdownComplete != null)
		{
			OnCountdownComplete(this);
		}
	}
}
