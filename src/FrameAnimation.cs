using UnityEngine;

/// <summary>
/// The frame animated around a winning symbol's off-screen animation (OffScreenCameras makes one
/// per animation from the theme's frame prefabs): restarted on each pulse, stopped on reset.
/// </summary>
public class FrameAnimation : MonoBehaviour
{
	public void Restart()
	{
		gameObject.SetActive(true);
		foreach (tk2dSpriteAnimator animator in GetComponentsInChildren<tk2dSpriteAnimator>(true))
		{
			animator.StopAndResetFrame();
			animator.Play();
		}
	}

	public void Stop()
	{
		foreach (tk2dSpriteAnimator animator in GetComponentsInChildren<tk2dSpriteAnimator>(true))
		{
			animator.Stop();
		}
		gameObject.SetActive(false);
	}
}
