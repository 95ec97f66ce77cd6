/*
 * On Start, optionally tweens the local rotation toward _rotationFinal and the attached Light's
 * intensity toward _intensityFinal. Each tween is linear, loops back and forth forever and starts
 * after a random delay up to its matching delay field.
 */
using UnityEngine;


using Holoville.HOTween;

public class WhackAMoleLightAnimator : MonoBehaviour
{
	public float _rotationDelay;
	public bool _animateRotation = true;
	public float _rotationTime = 3.0f;
	public Vector3 _rotationFinal = Vector3.zero;

	public bool _animateIntensity;
	public float _intensityDelay;
	public float _intensityTime = 3.0f;
	public float _intensityFinal = 1.0f;

	void Start ()
	{
		if (_animateRotation)
		{
			HOTween.To (transform, _rotationTime, new TweenParms().Prop ("localRotation", Quaternion.Euler (_rotationFinal))
			.Ease (EaseType.Linear).Loops (-1, LoopType.Yoyo).Delay(UnityEngine.Random.Range (0.0f, _rotationDelay)));
		}

		if (_animateIntensity)
		{
			Light lightComp = GetComponent <Light>();

			// Without a Light component, the intensity animation is skipped.
			if (lightComp != null)
			{
				HOTween.To (lightComp, _intensityTime, new TweenParms().Prop ("intensity", _intensityFinal)
				           .Ease (EaseType.Linear).Loops (-1, LoopType.Yoyo).Delay(UnityEngine.Random.Range (0.0f, _intensityDelay)));
			}
		}
	}
}
