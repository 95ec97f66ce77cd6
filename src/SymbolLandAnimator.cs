/*
 * Plays a land animation on its own transform as soon as it is created, using a HOTween sequence
 * that stretches, settles, holds and optionally fades the sprite, then destroys the object.
 * Subclasses can replace the animation through DoAnimate and Stop.
 */
using UnityEngine;
using Holoville.HOTween;

public class SymbolLandAnimator : MonoBehaviour
{
	public SpriteRenderer _sprite;

	[HideInInspector]
	public Transform _t;

	Sequence _seq;

	void Awake()
	{
		_t=transform;
		// Falls back to a SpriteRenderer on the same object; without one, the fade step is left
		// out.
		if (_sprite == null)
		{
			SpriteRenderer s =  GetComponent<SpriteRenderer>();
			if (s != null)
			{
				_sprite = s;
			}
		}
		DoAnimate();
	}
	
	void OnDestroy()
	{
		// Kills an unfinished sequence so no tween keeps acting on a destroyed transform.
		if (_seq != null && _seq.isComplete == false)
		{
			_seq.Kill();
			_seq = null;
		}
	}

	protected virtual void DoAnimate()
	{
		Animate(_t, _sprite);
	}

	void Animate(Transform t, SpriteRenderer sprite)
	{
		if (t == null)
		{
			return;
		}
		t.gameObject.SetActive(true);
		
		// Starts flat (x and z at 0) so the first tween grows it from nothing.
		t.localScale = new Vector3(0, 1, 0);
		
		// When the sequence finishes, the object removes itself 0.1 seconds later; Stop kills the
		// sequence, so a stopped animator is not removed by this callback.
		_seq = new Sequence(new SequenceParms().OnComplete(()=>
		{
			Destroy(gameObject, 0.1f);
		}));
		// After a 0.2 second delay it stretches to (0.4, 4, 1) over 0.3 seconds, then eases back
		// to normal scale with an overshoot.
		_seq.Append(HOTween.To(t, 0.3f, new TweenParms().Prop("localScale", new Vector3(0.4f, 4f, 1f)).Ease(EaseType.Linear).Delay(0.2f)));
		_seq.Append(HOTween.To(t, 0.5f, new TweenParms().Prop("localScale", new Vector3(1, 1, 1)).Ease(EaseType.EaseOutBack)));
		// These two tweens target the scale it already has, so they only add 0.8 seconds of hold
		// before the fade.
		_seq.Append(HOTween.To(t, 0.2f, new TweenParms().Prop("localScale", new Vector3(1, 1, 1))));
		_seq.Append(HOTween.To(t, 0.6f, new TweenParms().Prop("localScale", new Vector3(1, 1, 1))));
		if (sprite != null)
		{
			_seq.Append(HOTween.To(sprite, 0.6f, new TweenParms().Prop("color", new Color(1, 1, 1, 0))));
		}
	
		_seq.Play();
	}

	public virtual void Stop()
	{
		if (_seq != null)
		{
			_seq.Kill();
			_seq = null;
		}
	}

}
