using UnityEngine;

/// <summary>
/// A symbol's animated (or static) art, instantiated from the theme's symbol prefabs: shown on
/// the reels in place of the sprite, or played off screen for wins. Drawn through a stencil mask
/// (_mask) whose id keeps it inside its reel cell.
/// </summary>
public class SymbolAnimation : MonoBehaviour
{
	/// <summary>
	/// Which off-screen camera depth the animation is viewed with: over the reels, or over the
	/// symbols (parts of tall symbols at the reel edges).
	/// </summary>
	public enum UsedCamera
	{
		Reels,
		Symbols
	}

	public Transform _t;
	public MaskedAnimation _mask;
	public bool _rewindOnEachPulse = true;
	[HideInInspector]
	public int _maskId;
	[HideInInspector]
	public UsedCamera _usedCamera;

	private void Awake()
	{
		_t = transform;
	}

	/// <summary>
	/// Starts the sprite animations of the art.
	/// </summary>
	public void Play()
	{
		foreach (tk2dSpriteAnimator animator in GetComponentsInChildren<tk2dSpriteAnimator>(true))
		{
			animator.Play();
		}
	}

	/// <summary>
	/// Puts the sprite animations back to their first frame.
	/// </summary>
	public void Rewind()
	{
		foreach (tk2dSpriteAnimator animator in GetComponentsInChildren<tk2dSpriteAnimator>(true))
		{
			animator.StopAndResetFrame();
		}
	}

	public void SetMaskId(int maskId)
	{
		_maskId = maskId;
		if (_mask != null)
		{
			_mask.SetMaskId(maskId);
		}
	}
}
