/*
 * Animates, then removes, the overlay symbol it is attached to. On the first payout it spawns fake
 * experience stars from the symbol's position, fades and shrinks its art over one second, and
 * spins it each frame. A spin start then marks it done, and the next payout or a load removes it.
 * Removal unsubscribes all three machine events and destroys the star origin and the symbol
 * itself.
 */
using Holoville.HOTween;
using UnityEngine;

public class CustomOverlayAnimations : MonoBehaviour {

    private SlotReelSymbol _symbol;
    private SlotMachineModel _model;
    private Transform _spewingOrigin;
    public int _reelId;
    private bool _isAnimating;
    private bool _doneAnimating;
    /// <summary>
    /// Seconds used by both the fade tween and the shrink tween.
    /// </summary>
    private float _animationLength = 1.0f;
    /// <summary>
    /// Limits the star sound to once per spin; each spin start clears it.
    /// </summary>
    private bool _playedSoundThisSpin;

    private void Start() {
        _model = SlotMachine.instance._model;
        _symbol = GetComponent<SlotReelSymbol>();
        SlotMachine.instance.OnPayout += OnPayout;
        SlotMachine.instance.OnSpinStart += OnSpinStart;
        SlotMachine.instance.OnLoad += OnLoad;
    }

    private void Update() {
        if(_isAnimating) {
            Transform symbolSprite = ((_symbol._spriteArt != null) ? _symbol._spriteArt.transform : _symbol._sprite.transform);
            // Turns 25 degrees per frame, about 1500 degrees a second at 60 frames per second.
            symbolSprite.RotateAround(_symbol._t.position, Vector3.forward, 25f);
            // Hides the text once the art shrinks to half scale or below.
            if(symbolSprite.localScale.x <= 0.5f) {
                _symbol._text.color = new Color(0, 0, 0, 0);
            }
        }
    }

    private void OnPayout() {
        if(_doneAnimating) {
            RemoveOverlaySymbol();
        } else {
            _symbol._text.transform.SetParent(_symbol._t);
            // The stars spawn from a standalone origin at the symbol's position, parented to the
            // symbol's grandparent; RemoveOverlaySymbol destroys it.
            _spewingOrigin = new GameObject("overlay symbol spewing origin").transform;
            _spewingOrigin.position = _symbol._t.position;
            _spewingOrigin.SetParent(_symbol._t.parent.parent);
            Brain.instance._xp._view.AddFakeExperienceWithSpewingStars(_model._lastBetAmountStarsXp / _model._amountStarsXp, _spewingOrigin, _model.GetExpStarAmount(), false, 1);

            HOTween.To(_symbol._spriteArt, _animationLength, new TweenParms().Prop("color", new Color(1, 1, 1, 0)).Ease(EaseType.EaseInQuad).OnComplete(() => {
                _symbol._text.gameObject.SetActive(false);
            }));
            HOTween.To(_symbol._spriteArt.transform, _animationLength, new TweenParms().Prop("localScale", Vector3.zero).Ease(EaseType.EaseOutSine));

            _isAnimating = true;

            if(!_playedSoundThisSpin) {
                _playedSoundThisSpin = true;
                AudioPlayer.instance.PlayRandomSoundEffect(AudioPlayer.instance._globalAudio._starAccent);
            }
        }
    }

    private void OnSpinStart() {

        // Runs any pending star callback before the next spin.
        if(UiManager.instance._pendingExpManagerStars != null) {
            UiManager.instance._pendingExpManagerStars();
        }

        _symbol._text.color = new Color(0, 0, 0, 0);
        _isAnimating = false;
        // From here on, the next payout removes the symbol instead of animating it again.
        _doneAnimating = true;
        _playedSoundThisSpin = false;
    }

    private void OnLoad() {
        RemoveOverlaySymbol();
    }

    private void RemoveOverlaySymbol() {
        SlotMachine.instance.OnPayout -= OnPayout;
        SlotMachine.instance.OnSpinStart -= OnSpinStart;
        SlotMachine.instance.OnLoad -= OnLoad;
        if(_spewingOrigin != null) {
            Destroy(_spewingOrigin.gameObject);
        }
        Destroy(gameObject);
    }
}
