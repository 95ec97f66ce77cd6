/*
 * Two-state button that fades its on and off visuals with HOTween and reports presses through
 * _onPressEvent. UpdateState only sets and shows a state; ButtonPressed flips the state, shows it
 * and then raises the event.
 */
using UnityEngine;
using System;
using Holoville.HOTween;

/// <summary>
/// A general purpose toggle button thing.
/// </summary>
public class ToggleButton : MonoBehaviour
{
	/// <summary>
	/// Raised in ButtonPressed when there is at least one subscriber.
	/// </summary>
	public event Action<bool> _onPressEvent;

	public tk2dSprite _onState;
	public tk2dSlicedSprite _onStateSliced;
	public tk2dSprite _offState;
	public tk2dSlicedSprite _offStateSliced;
	public bool _state = false;

	public TextBoxProxy _onStateText;
	public TextBoxProxy _offStateText;

	float _animationTime = 0.25f;

	public void UpdateState(bool state)
	{
		_state = state;

		Color offColor = new Color( 1, 1, 1, 0 );
		Color onColor = new Color( 1, 1, 1, 1 );

		// When _state is true, the off visuals fade to alpha 0 and the on visuals fade to alpha 1;
		// when it is false, the reverse happens.
		if( _state )
		{
			offColor.a = 1;
			onColor.a = 0;
		}

		AnimateColor( _offState, onColor, _animationTime );
		AnimateColor( _offStateSliced, onColor, _animationTime );
		AnimateColor( _offStateText, onColor, _animationTime );

		AnimateColor( _onState, offColor, _animationTime );
		AnimateColor( _onStateSliced, offColor, _animationTime );
		AnimateColor( _onStateText, offColor, _animationTime );
	}

	void ButtonPressed()
	{
		_state = !_state;
		
		UpdateState(_state);

		if (_onPressEvent != null)
			_onPressEvent(_state);
	}

	void AnimateColor(UnityEngine.Object target, Color clr, float time)
	{
		// Each of the six visuals is optional, and missing ones are skipped.
		if (target != null)
		{
			// Tweens the target's color property linearly over the given time, 0.25 seconds from
			// UpdateState.
			HOTween.To(target, time, new TweenParms().Prop("color", clr).Ease(EaseType.Linear));
		}
	}
}
