using System.Collections;
using UnityEngine;

/// <summary>
/// A text that pops up and pulses over the reels: the wild multiplier ("x3") or a bonus amount.
/// </summary>
public class WildsMultiplierAnimation : MonoBehaviour
{
	public Transform _t;
	public tk2dTextMesh _text;
	public float _popTime = 0.3f;
	public float _showTime = 2f;

	private void Awake()
	{
		_t = transform;
	}

	public void AnimateX(int multiplier)
	{
		Animate("x" + multiplier, false);
	}

	/// <summary>
	/// Shows text, popping up from nothing; with destroyWhenDone the object goes away after the
	/// show time, otherwise it stays until its owner removes it.
	/// </summary>
	public void Animate(string text, bool destroyWhenDone)
	{
		if (_text != null)
		{
			_text.text = text;
			_text.Commit();
		}
		gameObject.SetActive(true);
		StartCoroutine(AnimateCor(destroyWhenDone));
	}

	private IEnumerator AnimateCor(bool destroyWhenDone)
	{
		Vector3 scale = _t.localScale;
		for (float time = 0f; time < _popTime; time += Time.deltaTime)
		{
			_t.localScale = scale * (time / _popTime);
			yield return null;
		}
		_t.localScale = scale;
		yield return new WaitForSeconds(_showTime);
		if (destroyWhenDone)
		{
			Destroy(gameObject);
		}
	}
}
