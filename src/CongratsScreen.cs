using System;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// The "congratulations" window after a mini game: shows the prizes won (optionally in custom
/// dialog art set by the game) and, when collected, gives them, runs the before-close callback and
/// closes. It lives in the scene, hidden, and is reused (instance).
/// </summary>
public class CongratsScreen : FullScreenWindow
{
    public static CongratsScreen instance;

    public AnimationCurve _flyInCurve = new AnimationCurve();
    public tk2dSprite _customDialogBg;
    public TextBoxProxy _customDialogText;
    public bool _useCustomDialogBg;
    public TextBoxProxy _title;
    public TextBoxProxy _message;
    public TextBoxProxy _amountText;
    /// <summary>Seconds an auto-closing screen stays up after it has shown.</summary>
    public float _autoCloseTime = 2f;

    private List<TreasurePrize> _prizes;
    private Action _beforeCloseCb;
    private bool _givePrizes;
    private bool _collected;

    public override void Awake()
    {
        instance = this;
        // The screen stays in the scene, hidden until a Show, and is reused.
        _showImmediately = false;
        base.Awake();
    }

    public override void Start()
    {
        base.Start();
        DoneLoading();
    }

    /// <summary>
    /// Shows prizes after delay with an optional title and message. beforeCloseCb runs when they
    /// are collected, afterCloseCb once the window has closed and onShownCb once it is up.
    /// givePrizes credits them on collect; showAmount writes their coin total; playSound plays the
    /// open and close sounds; autoClose collects by itself after _autoCloseTime. amountTransform is
    /// the caller's amount text, which MoveAmount may move.
    /// </summary>
    public void Show(List<TreasurePrize> prizes, string title, string message, Action beforeCloseCb, Action afterCloseCb,
        Action onShownCb, float delay, bool autoClose, bool givePrizes, bool showAmount, bool playSound, Transform amountTransform)
    {
        _prizes = prizes;
        _beforeCloseCb = beforeCloseCb;
        _givePrizes = givePrizes;
        _collected = false;
        _playOpenCloseSounds = playSound;

        if (title != null && _title != null)
            _title.text = title;
        if (message != null && _message != null)
            _message.text = message;
        if (showAmount && _amountText != null)
        {
            double coins = 0;
            if (prizes != null)
            {
                foreach (TreasurePrize prize in prizes)
                {
                    if (prize != null && prize._type == TreasurePrizeType.CoinVariableAmount)
                        coins += prize._quantity;
                }
            }
            _amountText.text = coins.ToString("N0");
        }

        if (onShownCb != null)
        {
            Action shown = null;
            shown = delegate { RemoveOnOpenCallback(shown); onShownCb(); };
            AddOnOpenCallback(shown);
        }

        // The screen is inactive while hidden, so the wait runs on the Brain.
        Brain.instance.StartCoroutine(ShowCor(delay, afterCloseCb, autoClose));
    }

    IEnumerator ShowCor(float delay, Action afterCloseCb, bool autoClose)
    {
        if (delay > 0f)
            yield return new WaitForSeconds(delay);
        if (this == null)
            yield break;

        Show(afterCloseCb);

        if (autoClose)
        {
            yield return new WaitForSeconds(_showTime + _autoCloseTime);
            if (this != null)
                CollectClicked();
        }
    }

    /// <summary>The collect button: gives the prizes (when asked to) and closes.</summary>
    public void CollectClicked()
    {
        if (!_shown || _collected)
            return;
        _collected = true;

        if (_givePrizes && _prizes != null)
        {
            foreach (TreasurePrize prize in _prizes)
            {
                if (prize != null)
                    prize.GivePrize(null, SyncType.ModelView);
            }
        }

        Action cb = _beforeCloseCb;
        _beforeCloseCb = null;
        if (cb != null)
            cb();

        Hide(true);
    }

    /// <summary>Closing any other way counts as collecting.</summary>
    public override void Hide()
    {
        if (!_collected)
            CollectClicked();
        else
            base.Hide();
    }

    /// <summary>
    /// Moves the amount text by offset over time seconds (at once for 0).
    /// </summary>
    public void MoveAmount(Transform amount, Vector3 offset, float time)
    {
        if (amount == null)
            return;
        Vector3 target = amount.localPosition + offset;
        if (time <= 0f)
            amount.localPosition = target;
        else
            HOTween.To(amount, time, new TweenParms().Prop("localPosition", target));
    }

    protected override void BeforeClose()
    {
        base.BeforeClose();
        if (_useCustomDialogBg)
        {
            _useCustomDialogBg = false;
            if (_customDialogBg != null)
                _customDialogBg.gameObject.SetActive(false);
        }
    }
}
