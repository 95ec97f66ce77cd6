/*
 * Drives one pop-up target. Show tweens it to the config's _endTransform and then counts visible
 * time. Update hides it once that time runs out, unless it is hittable and has a ball assigned.
 * Clicks arrive through a tk2dButton and are forwarded as OnClick only while the target is
 * visible. Hide optionally flashes the hit sprite, tweens back and raises OnHide; InitWithConfig
 * must come first, because both coroutines exit while _config is null.
 */
using UnityEngine;

using System.Collections;
using System;

using Holoville.HOTween;

public class WhackAMoleTarget : MonoBehaviour
{
	public GameObject _targetIndicator;

	const float HIT_SPRITE_SHOW_TIME = 0.7f;

	public Action <WhackAMoleTarget> OnHide;

	public Action <WhackAMoleTarget> OnClick;

	public WhackAMoleBall _ball;

	public bool _canBeHit;

	public tk2dSprite _targetSprite;

	public tk2dSprite _targetHitSprite;
	
	WhackAMoleTargetConfig _config;

	bool _isVisible = false;

	/// <summary>
	/// Each flag prevents a second coroutine of its kind from starting.
	/// </summary>
	bool _isAnimatingShow = false;
	bool _isAnimatingHide = false;

	float _hideAnimTime = 0.3f;

	float _showAnimTime = 0.3f;
	float _showTime = 1.5f;

	float _showTimeElapsed;

	bool _hit;

	int _index = -1;

	Tweener _tweenPos;
	Tweener _tweenRot;
	Tweener _tweenScale;

	public bool isVisible
	{
		get { return _isVisible; }
	}

	public bool isAnimating
	{
		get { return _isAnimatingShow || _isAnimatingHide; }
	}

	public int index
	{
		get { return _index; }
	}

	void Update ()
	{
		if (_isVisible)
		{
			_showTimeElapsed += Time.deltaTime;

			if (_showTimeElapsed > _showTime)
			{
				// Once the time is up, a hide already in progress is not restarted every frame.
				if (!_isAnimatingHide)
				{
					if (!_canBeHit || _ball == null)
					{
						Hide();
					}
				}
			}
		}
	}

	public void InitWithConfig (WhackAMoleTargetConfig config)
	{
		_config = config;

		// Requires a tk2dButton on the same object; without one this line throws.
		tk2dButton button = this.GetComponent <tk2dButton>();

		button.ButtonDownEvent += ButtonDown;
	}

	void ButtonDown (tk2dButton but)
	{
		OnTargetClick ();
	}
	
	public void Show (float showTime)
	{
		// If a show animation is already running, only the display time is updated and no new show
		// starts.
		_showTime = showTime;

		if (!_isAnimatingShow)
		{
			StartCoroutine (ShowCor ());
		}

		if (_targetIndicator != null)
		{
			_targetIndicator.SetActive (false);
		}
	}

	public void Hide (float delay = 0.0f, bool hit = false)
	{
		if (!_isAnimatingHide)
		{
			StartCoroutine (HideCor (delay, hit));
		}
	}

	public Transform TargetTransform ()
	{
		if (_config != null)
		{
			return _config._endTransform;
		}

		return null;
	}

	IEnumerator ShowCor ()
	{
		if (_config == null)
		{
			yield break;
		}

		// Older tweens are stopped so the new ones do not fight them.
		StopAnimations ();

		_hit = false;

		_isAnimatingShow = true;
		_isAnimatingHide = false;

		Tweener tween = AnimateTo (_config._endTransform.position, _config._endTransform.localRotation,
		                           _config._endTransform.localScale, _showAnimTime);
		yield return StartCoroutine (tween.WaitForCompletion ());

		// The target becomes visible only after the pop-up tween completes, so OnTargetClick
		// ignores clicks made during it.
		_isVisible = true;

		_showTimeElapsed = 0.0f;

		_isAnimatingShow = false;
		_isAnimatingHide = false;
	}

	public bool IsHit()
	{
		return _hit;
	}

	IEnumerator HideCor (float delay, bool hit = false)
	{
		if (_config == null)
		{
			yield break;
		}

		// _hit is set before any delay, so IsHit is true at once and a second hit is not counted.
		if (hit)
		{
			_hit = true;
		}

		_isAnimatingShow = false;
		_isAnimatingHide = true;

		if (delay != 0.0f)
		{
			 yield return new WaitForSeconds (delay);
		}

		if (hit)
		{
			if (_targetSprite != null)
			{
				_targetSprite.gameObject.SetActive (false);
			}
			
			if (_targetHitSprite != null)
			{
				_targetHitSprite.gameObject.SetActive (true);
			}
	
			// The hit sprite stays for 0.7 seconds before swapping back.
			yield return new WaitForSeconds (HIT_SPRITE_SHOW_TIME);

			if (_targetSprite != null)
			{
				_targetSprite.gameObject.SetActive (true);
			}
			
			if (_targetHitSprite != null)
			{
				_targetHitSprite.gameObject.SetActive (false);
			}
		}

		_isVisible = false;
		_index = -1;
		
		if (_targetIndicator != null)
		{
			_targetIndicator.SetActive (false);
		}

		StopAnimations ();

		// Returns the target to the config object's own pose.
		Tweener tween = AnimateTo (_config.transform.position, _config.transform.rotation,
		                           _config.transform.localScale, _hideAnimTime);
		yield return StartCoroutine (tween.WaitForCompletion ());

		if (OnHide != null)
		{
			OnHide (this);
		}

		_isAnimatingHide = false;
		_isAnimatingShow = false;
	}

	Tweener AnimateTo (Vector3 pos, Quaternion rot, Vector3 sc, float time)
	{
		_tweenPos = HOTween.To (transform, time, new TweenParms().Prop ("position", pos)
		                             .Ease (EaseType.EaseOutBack));

		_tweenRot = HOTween.To (transform, time, "localRotation", rot);

		// Only the position tween is returned and waited on; both tweens share the same duration.
		return _tweenPos;
	}

	void StopAnimations ()
	{
		if (_tweenPos != null)
		{
			_tweenPos.Kill ();
		}
		
		if (_tweenRot != null)
		{
			_tweenRot.Kill ();
		}

		if (_tweenScale != null)
		{
			_tweenScale.Kill ();
		}

		_tweenPos = null;
		_tweenRot = null;
		_tweenScale = null;
	}

	void OnTargetClick ()
	{
		if (!_isVisible)
		{
			return;
		}

		if (_targetIndicator != null)
		{
			_targetIndicator.SetActive (true);
		}
	
		if (OnClick != null)
		{
			OnClick (this);
		}
	}
}
