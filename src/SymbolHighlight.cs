using UnityEngine;

/// <summary>
/// The animated glow put over a winning symbol. PaylineController clears _gotHighlightController
/// before each payline it shows: the first highlight set up after that restarts its clip, so a
/// payline's highlights pulse from the same frame.
/// </summary>
public class SymbolHighlight : MonoBehaviour
{
	public static bool _gotHighlightController;

	public tk2dSpriteAnimator _animSprite;

	/// <summary>
	/// Shows the highlight over the symbol of the given reel and board row, at its world position.
	/// </summary>
	public void Setup(Vector3 position, int reelId, int row)
	{
		transform.position = position;
		gameObject.SetActive(true);
		if (_animSprite == null)
		{
			return;
		}
		if (!_gotHighlightController)
		{
			_gotHighlightController = true;
			_animSprite.StopAndResetFrame();
		}
		_animSprite.Play("clip");
	}

	public void Hide()
	{
		if (_animSprite != null)
		{
			_animSprite.Stop();
		}
		gameObject.SetActive(false);
	}
}
