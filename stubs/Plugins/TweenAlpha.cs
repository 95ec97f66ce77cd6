// Stand-in for NGUI's TweenAlpha, headless: fades a value from `from` to `to` over `duration`
// seconds in its Update, applies it to a CanvasGroup on the same object if there is one, and calls
// onFinished at the end.
using System;
using UnityEngine;

public class TweenAlpha : MonoBehaviour
{
	public float from = 1f;
	public float to = 1f;
	public float duration;
	/// <summary>Called once when the fade ends; it stays set for later fades until replaced.</summary>
	public Action onFinished;

	private float _value = 1f;
	private float _elapsed;

	/// <summary>The current alpha: the CanvasGroup's if there is one.</summary>
	public float value
	{
		get
		{
			CanvasGroup group = GetComponent<CanvasGroup>();
			return group != null ? group.alpha : _value;
		}
		set
		{
			_value = value;
			CanvasGroup group = GetComponent<CanvasGroup>();
			if (group != null)
				group.alpha = value;
		}
	}

	/// <summary>Starts fading go from its current alpha to alpha; the returned tween's from can still be changed.</summary>
	public static TweenAlpha Begin(GameObject go, float duration, float alpha)
	{
		TweenAlpha tween = go.GetComponent<TweenAlpha>();
		if (tween == null)
			tween = go.AddComponent<TweenAlpha>();
		tween.from = tween.value;
		tween.to = alpha;
		tween.duration = duration;
		tween._elapsed = 0f;
		tween.enabled = true;
		return tween;
	}

	private void Update()
	{
		_elapsed += Time.deltaTime;
		float t = duration > 0f ? Mathf.Clamp01(_elapsed / duration) : 1f;
		value = Mathf.Lerp(from, to, t);
		if (t >= 1f)
		{
			enabled = false;
			if (onFinished != null)
				onFinished();
		}
	}
}
