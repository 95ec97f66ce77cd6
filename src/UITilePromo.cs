/*
 * A clickable lobby tile for a promotion that builds on UITileBase. The click handler and
 * OpenFullScreenPromo check the same UiManager and tile state before acting, and
 * OpenFullScreenPromo passes the tile's _promo to the promo popup.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

[RequireComponent(typeof(Button))]
public class UITilePromo : UITileBase {
    public CountdownTimer _timeLeft;
    public GameObject _enterButton;
    public Slider _timerBar;
    public TextMeshProUGUI _jackpotText;
    public TextMeshProUGUI _playersText;
    public RawImage _titleSprite2;
    public RawImage _backgroundSprite2;
    public Promo _promo;

    protected override void Awake() {
        base.Awake();
        // Runs after base.Awake, so the tile starts unlocked whatever the base class set.
        _locked = false;
    }

    public override void OnPointerClick( PointerEventData eventData ) {
        FC.Debug.Log("Promo Tile Click " + _waitingForDownload + " / " + UiManager.instance.CanLeaveLobby() + " / " + UiManager.instance._currentFullScreenWindow + " / " + UiManager.instance._inStateTransition);
        // Ignores the click while a download is pending, the tile is locked or inactive, the lobby
        // can't be left, a full-screen window is open, or a transition is running.
        if (_waitingForDownload || _isLocked || !UiManager.instance.CanLeaveLobby() || !gameObject.activeInHierarchy || UiManager.instance._currentFullScreenWindow != null || UiManager.instance._inStateTransition) {
            return;
        }
		AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._uiButtonClick);
		IAPScreen._refer = "dummy_promo";
    }

    void Update() {
    }

    public override void Set(Tile data, ThemeSelectorCard cardPrefab) {
        // Without a prefab, it uses the ThemeSelectorCard on this tile's own GameObject.
        if (cardPrefab == null) {
            cardPrefab = gameObject.GetComponent<ThemeSelectorCard>();
        }
        base.Set(data, cardPrefab);
    }

    public override bool _isLocked {
        get {
            return base._isLocked;
        }

        set {
            base._isLocked = value;
        }
    }

    public void OpenCoinStore() {
        UiManager.instance.AddCreditsButton(transform, false);
    }

    public void OpenFullScreenPromo() {
        // Uses the same guard as OnPointerClick, so change both together.
        if (_waitingForDownload || _isLocked || !UiManager.instance.CanLeaveLobby() || !gameObject.activeInHierarchy || UiManager.instance._currentFullScreenWindow != null || UiManager.instance._inStateTransition) {
            return;
        }
        AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._uiButtonClick);
        UiManager.instance.ShowPromoPopup(_promo);
    }
}
