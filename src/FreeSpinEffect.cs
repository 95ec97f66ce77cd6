/*
 * At start, fades a background sprite to 60% black over one second with HOTween.
 * StopFreeSpinEffect stops five border particle systems and fades the sprite back to transparent
 * over 1.5 seconds. Update then destroys the object once the fade-out has nearly finished, so it
 * must be called for the effect to go away.
 */
using Holoville.HOTween;
using UnityEngine;

public class FreeSpinEffect : MonoBehaviour
{
	public ParticleSystem _ovalParticles;
	public ParticleSystem _leftBorderParticles;
	public ParticleSystem _rightBorderParticles;
	public ParticleSystem _topBorderParticles;
	public ParticleSystem _bottomBorderParticles;
	public tk2dSprite _darkenBackgroundSprite;

	[HideInInspector] public Transform _t;
	private bool _effectOver = false;
	private void Awake()
	{
		_t = transform;
	}

	void Start () {
		HOTween.To(_darkenBackgroundSprite, 1, new TweenParms().Prop("color", new Color(0, 0, 0, 0.6f)).Ease(EaseType.EaseInQuad));
	}

	void Update () {
		if (_effectOver) {
			// A small threshold is used instead of exact zero so a tween ending just above zero
			// still ends the effect.
			if (_darkenBackgroundSprite.color.a <= 0.001) {
				Destroy(gameObject);
			}
		}
	}

	public void StopFreeSpinEffect() {
		_ovalParticles.Stop();
		_leftBorderParticles.Stop();
		_rightBorderParticles.Stop();
		_topBorderParticles.Stop();
		_bottomBorderParticles.Stop();

		HOTween.To(_darkenBackgroundSprite, 1.5f, new TweenParms().Prop("color", new Color(0, 0, 0, 0)).Ease(EaseType.EaseInQuad));
		_effectOver = true;
	}
}
