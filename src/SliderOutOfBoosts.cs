/*
 * Each slider stores itself by _kind in a static field on Awake, starting hidden and inactive, and
 * HideAllSliders reaches the three through those fields. Show restarts the whole sequence from
 * _hiddenPosition, while Hide cuts it short and slides out from wherever the slider is.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// A message slider that slides in from its hidden position, stays a while and slides back. The
/// game loads three (free spins, bet cannot change, match tutorial); _kind says which instance a
/// slider is.
/// </summary>
public class SliderOutOfBoosts : MonoBehaviour
{
	public enum Kind
	{
		FreeSpin,
		NoBetChange,
		MatchTutorial
	}

	public static SliderOutOfBoosts instanceFreeSpin;
	public static SliderOutOfBoosts instanceNoBetChange;
	public static SliderOutOfBoosts instanceMatchTutorial;

	public Kind _kind;
	public Vector3 _hiddenPosition;
	public Vector3 _shownPosition;
	public float _slideTime = 0.3f;
	public float _showTime = 3f;

	private void Awake()
	{
		switch (_kind)
		{
			case Kind.FreeSpin:
				instanceFreeSpin = this;
				break;
			case Kind.NoBetChange:
				instanceNoBetChange = this;
				break;
			case Kind.MatchTutorial:
				instanceMatchTutorial = this;
				break;
		}
		transform.localPosition = _hiddenPosition;
		gameObject.SetActive(false);
	}

	public static void HideAllSliders(bool immediately)
	{
		SliderOutOfBoosts[] sliders = { instanceFreeSpin, instanceNoBetChange, instanceMatchTutorial };
		foreach (SliderOutOfBoosts slider in sliders)
		{
			if (slider != null)
			{
				slider.Hide(immediately);
			}
		}
	}

	public void Show()
	{
		gameObject.SetActive(true);
		// Stops a show or slide-out already running, so that two sequences never drive
		// localPosition at once.
		StopAllCoroutines();
		StartCoroutine(ShowCor());
	}

	private void Hide(bool immediately)
	{
		// Nothing to hide, and an inactive object cannot start the slide-out coroutine.
		if (!gameObject.activeInHierarchy)
		{
			return;
		}
		StopAllCoroutines();
		if (immediately)
		{
			transform.localPosition = _hiddenPosition;
			gameObject.SetActive(false);
		}
		else
		{
			StartCoroutine(SlideOutCor());
		}
	}

	private IEnumerator ShowCor()
	{
		yield return StartCoroutine(Slide(_hiddenPosition, _shownPosition));
		yield return new WaitForSeconds(_showTime);
		yield return StartCoroutine(SlideOutCor());
	}

	private IEnumerator SlideOutCor()
	{
		// Starts from the current position, so hiding mid-slide does not jump.
		yield return StartCoroutine(Slide(transform.localPosition, _hiddenPosition));
		gameObject.SetActive(false);
	}

	private IEnumerator Slide(Vector3 from, Vector3 to)
	{
		// With _slideTime 0.3, at 0.15 seconds the slider is halfway. A _slideTime of 0 skips the
		// loop.
		for (float time = 0f; time < _slideTime; time += Time.deltaTime)
		{
			transform.localPosition = Vector3.Lerp(from, to, time / _slideTime);
			yield return null;
		}
		// The loop ends before reaching the target, so this sets the exact end position.
		transform.localPosition = to;
	}
}
