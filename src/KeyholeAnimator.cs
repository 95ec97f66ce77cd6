/*
 * Drives a DownloadAnimationController's progress every frame. With _debugAnimation on, the value
 * ping-pongs between 0 and 100 at 25 per second, four seconds each way; otherwise the inspector
 * value is passed through unchanged.
 */
using UnityEngine;

public class KeyholeAnimator : MonoBehaviour
{
	[Range(0, 100)] public float _progress = 0f;
	public bool _debugAnimation = true;

	private DownloadAnimationController keyhole;
	private bool forward = true;
	
	void Start()
	{
		keyhole = GetComponent<DownloadAnimationController>();
	}
	
	void Update()
	{	
		if (_debugAnimation)
		{
			float animationSpeed = 25f;

			if (forward)
			{
				_progress += (animationSpeed * Time.deltaTime);
				if (_progress >= 100f)
				{
					forward = false;
					_progress = 100f;
				}
			}

			if (!forward)
			{
				_progress -= (animationSpeed * Time.deltaTime);
				if (_progress <= 0)
				{
					forward = true;
					_progress = 0f;
				}
			}
		}

		keyhole.progress = _progress;
	}
}
