/*
 * Drives the promo strip of the lobby bottom bar: it places the strip, forwards sale and promo-buy
 * clicks to UiManager and PromoWindow, and keeps the buy button's sprite and hit areas aligned
 * when it moves.
 */
using System;
using UnityEngine;
using System.Collections;

public class LobbyBottomBarPromo : LobbyBottomBarComponent
{
    /// <summary>
    /// Exposes the inherited RelativePosition so the unified bar can tween this panel.
    /// </summary>
    public RelativePosition _promoRP { get {
            return _rp;
        }}
    public GameObject _buyButton;
    public FCQuadSprite _promoBuySprite;
    public GameObject _promoBuyParent;
    public BoxCollider _promoUguiBlock;
    public Transform _promoMovableAnchor;
    public tk2dTextMesh _promoText;
    public tk2dTextMesh _promoCounter;

    float _promoBuyButtonLockout = 0f;

    protected override void Awake()
    {
        base.Awake();
        // Fixes the panel's starting position at x 0, y 116, overriding whatever the prefab held.
        _rp._position = _rp._position.SetY(116f);
        _rp._position = _rp._position.SetX(0);
    }

    void SaleButtonClicked()
    {
        UiManager.instance.SaleButtonClicked();
    }

    void PromoBuyClicked()
    {
        // Debounces the buy button for two seconds. A click at time 10 sets the lockout to 12, so
        // clicks before 12 are ignored.
        if(Time.time < _promoBuyButtonLockout) return;
        _promoBuyButtonLockout = Time.time + 2f;

        PromoWindow.instance.PromoLobbyButtonClicked();
    }

    public void StartPromoTimer(Promo promo)
    {
        // Stopping every coroutine on this component first means at most one timer coroutine runs,
        // and a null promo simply stops it.
        StopAllCoroutines();
        if(promo != null)
        {
            StartCoroutine(PromoTimerCor(promo));
        }
    }

    IEnumerator PromoTimerCor(Promo promo)
    {
        bool showTimer = false;
        System.TimeSpan timeLeft = new System.TimeSpan(0);

        if(showTimer)
        {
            _promoCounter.text = string.Format( "{0:D2}:{1:D2}:{2:D2}", (int)timeLeft.TotalHours, timeLeft.Minutes, timeLeft.Seconds );
            _promoCounter.Commit();
            yield return new WaitForSeconds(0.8f);
            StartCoroutine(PromoTimerCor(promo));
        }
    }

    public void SetPromoButtonOffset(Vector3 offset)
    {
        // Moves the sprite, the parent's BoxCollider and the uGUI blocking collider by the same
        // offset so the visible button and its clickable areas stay together.
        offset.z = 0; // do not move z!
        _promoBuySprite._t.localPosition = offset;
        _promoBuyParent.GetComponent<BoxCollider>().center = offset;
        _promoUguiBlock.center = offset;
    }
}
