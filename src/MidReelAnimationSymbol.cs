/*
 * Flying copy of a reel symbol: SetView copies the reel symbol's sprite style onto this view's
 * sprite, if it has one.
 */
using UnityEngine;

public class MidReelAnimationSymbol : MonoBehaviour
{
	public tk2dSprite _sprite;
	public Transform _t;
	public ParticleSystem _trailFx;

	public void SetView(SlotReelSymbol symbol)
	{
		if(_sprite == null)
			return;

		Utils.CopyStyleSprite(symbol._sprite, _sprite, false);
	}
}
