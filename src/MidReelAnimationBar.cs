/*
 * Shows a vertical fill bar for a 0-to-1 fraction. Play stores the target and tweens the displayed
 * fraction toward it. For any nonzero target it also runs a pulse animation, a particle effect and
 * a quick cycle through a row of sprites for animTime seconds. Each tween step scales the progress
 * sprite and moves the particles to its top. When the tween ends at 0 or full the particles stop,
 * and at 0 the state is reset.
 */
using UnityEngine;
using System.Collections;

using Holoville.HOTween;
using Holoville.HOTween.Core;

public class MidReelAnimationBar : MonoBehaviour
{
	public float _height = 312f;

	public tk2dSpriteAnimator _animation;
	public tk2dSprite[] _minigamesSprites;
	public Transform _appearPosition;

    /// <summary>
    /// Seconds for a full 0-to-1 sweep; partial changes take a proportional share.
    /// </summary>
    private float _animationTime = 3;	// seconds
	
	public ParticleSystem _progressFx;
	public tk2dTiledSprite _progress;

	public float _percent = 0f;
	public float _currentPercent { get; set; }
	
	private Tweener _percentTweener = null;

	private float _currentAnimationTime;

	private bool _animatingRandomGame = false;
	private IEnumerator _animatingRandomGameEnumerator = null;

	void Start()
	{
		for (int i = 0; i < _minigamesSprites.Length; i++)
		{
			if(i != 0)
				_minigamesSprites[i].gameObject.SetActive(false);
		}
	}
	
	public void Play(float percent, float animTime)
	{
		if (percent >= 1f)
		{
			percent = 1f;
		}

		// Targets above 1 are clamped, and a repeat of the current target does nothing, so the
		// tween and effects run only on a real change.
		if (_percent >= 1f && percent >= 1f)
		{
			return;
		}
		
		if (percent == _percent)
		{
			return;
		}
		
		float lastPercent = _percent;
		_percent = percent;
		
		if (_percentTweener != null)
		{
			// A tween still running is jumped to its end before the new one starts from the
			// current displayed value.
			_percentTweener.Complete();
			_percentTweener = null;
		}
		
		if (_percent != 0)
		{
			_animation.Play();

			StartCoroutine(Stop(animTime));

			AnimateRandomGame(-1, animTime);
			
			if (_progressFx != null)
			{
				_progressFx.Play();
			}
		}
		
		// From 0.2 to 0.4 this gives 0.2 * 3 = 0.6 s.
		_currentAnimationTime = Mathf.Abs(lastPercent - _percent) * _animationTime;
		
		_percentTweener = HOTween.To(this, _currentAnimationTime, new TweenParms()
		                             .Prop("_currentPercent", percent)
		                             .OnUpdate(PercentAnimUpdate)
		                             .OnComplete(PercentAnimComplete)
		                             .Ease(EaseType.EaseInSine));
	}
	
	private void PercentAnimUpdate()
	{
		// The sprite's y scale is the fill times _height, so 0.4 gives 124.8 with the default 312.
		_progress.transform.localScale = new Vector3(1, _currentPercent * _height, 1);
		if (_progressFx != null)
			_progressFx.transform.position = _progress.transform.position + new Vector3(0, _currentPercent * _height, -45);
	}
	
	private void PercentAnimComplete()
	{
		if (_percent == 0 || _percent >= 1)
		{
			if (_progressFx != null)
			{
				_progressFx.Stop();
			}
		}

		if (_percent == 0)
		{
			ResetAnimation();
		}
	}

	public void ResetAnimation()
	{
		gameObject.SetActive(true);

		_percent = 0f;
		_currentPercent = 0f;
	}

	IEnumerator Stop(float delay)
	{
		yield return new WaitForSeconds(delay);

		_animation.StopAndResetFrame();
	}

	public void AnimateRandomGame(int finalGameType, float animTime)
	{
		// A new call restarts the cycle rather than running two at once.
		if (_animatingRandomGame && _animatingRandomGameEnumerator != null)
		{
			StopCoroutine(_animatingRandomGameEnumerator);
			_animatingRandomGameEnumerator = null;
			_animatingRandomGame = false;
		}

		if (!_animatingRandomGame)
		{
			_animatingRandomGame = true;

			_animatingRandomGameEnumerator = AnimateRandomGameCor(finalGameType, animTime);

			StartCoroutine(_animatingRandomGameEnumerator);
		}
	}

	IEnumerator AnimateRandomGameCor(int finalGameType, float animTime)
	{
		int i = 0;
		float timeSinceAnimStart = 0f;
		// Every 0.05 s the next sprite in turn is shown and the rest are hidden, starting from
		// index 1 because i is raised first. The loop always runs at least once and, for animTime
		// 1, about 20 times.
		do
		{
			i++;
			for(int j = 0; j < _minigamesSprites.Length; j++)
			{
				if (j == i % _minigamesSprites.Length)
				{
					_minigamesSprites[j].gameObject.SetActive(true);
				}
				else
				{
					_minigamesSprites[j].gameObject.SetActive(false);
				}
			}

			yield return new WaitForSeconds(0.05f);

			timeSinceAnimStart += 0.05f;
		}
		while (timeSinceAnimStart < animTime);

		_animatingRandomGame = false;
	}
}
