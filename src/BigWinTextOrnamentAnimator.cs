/*
 * Pops the object in on wake: its scale is zeroed, then tweened linearly back to the authored
 * scale after _delay plus _delayDelta.
 */
using UnityEngine;
using Holoville.HOTween;

public class BigWinTextOrnamentAnimator : MonoBehaviour
{
	public float _delay = 1;
	public float _delayDelta;

	public float _animationTime = 0.2f;

	void Awake()
	{
		Transform tf = transform;
		Vector3 scale = tf.localScale;
		tf.localScale = Vector3.zero;

		HOTween.To( tf, _animationTime, new TweenParms().Delay(_delay + _delayDelta)
		                                    			.Prop("localScale", scale)
		                                    			.Ease(EaseType.Linear) );
	}
}
