/*
 * Drives the slot machine screen's UI: it tells a tap on the spin button from a hold, forwards bet
 * buttons to UiManager, and applies a theme's skin to the reels, big win display and payline
 * timing. A spin press runs in order: the down event resets _spinButtonDownTime and starts a
 * coroutine that adds 0.1 after each 0.1 s wait. If the total reaches one second, the coroutine
 * fires an auto spin and ends. The up event stops the coroutine and fires a single spin only if
 * that threshold was not reached. Other helpers switch the reel backgrounds and the bet and bottom
 * bars on and off.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UiManagerSlotMachine : MonoBehaviour

{
    #region CONSTANTS

    public const float PAYLINE_WIDTH = 30.0f;

    /// <summary>
    /// This is compared against _spinButtonDownTime, which grows in 0.1 steps, so a hold of about
    /// ten steps turns a press into an auto spin.
    /// </summary>
    private const float
        AUTO_SPIN_REQUIRED_BUTTON_TIME =
            1.0f; //the amount of time required to consider it an autospin rather than a spin

    public const float SIDEBAR_GAME_UI_WIDTH_WIDESCREEN = 0f;
    public const float SIDEBAR_GAME_UI_WIDTH = 146f;
    public const float WIDESCREEN_BOOST_BAR_WIDTH = 0f;
    public const float WIDESCREEN_SPIN_BAR_WIDTH = 350f;

    #endregion

    #region MEMBER VARIABLES

    public bool _slotMachineButtonStatus;
    public tk2dCameraAnchor[] _anchors;
    public Transform _reels;
    public tk2dFcButtonWrapper _spinButton;
    public Canvas _spinButtonCanvas;
    public tk2dFcButtonWrapper[] _slotMachineButtons;
    public tk2dButton[] _reelBgButtons;
    public TextBoxProxy _xPaysY;
    public TextBoxProxy _youWonX;
    public string _textHighlightColor;
    public tk2dFcButtonWrapper _betPlus;
    public tk2dFcButtonWrapper _betMinus;
    public tk2dFcButtonWrapper _maxBet;
    public GameObject _betPlusFX;
    public GameObject _betMaxFX;
    public GameObject[] _reelsBackgrounds;
    public Transform _rootBet;
    public Transform _bottomBackground;
    public Transform[] _helpScreenHighlightedAreas;
    public tk2dButton[] _helpScreenButtons;
    public tk2dBaseSprite _reelsBgColored;

    #endregion

    #region MEMBERS

    /// <summary>
    /// Handle to the running hold coroutine, kept so both button events can stop it; it is null
    /// when none runs.
    /// </summary>
    public IEnumerator _spinButtonCor;

    /// <summary>
    /// Hold time in seconds, counted by the coroutine's own steps rather than read from a clock,
    /// and reset on each button down.
    /// </summary>
    private float _spinButtonDownTime;

    #endregion

    #region STATIC METHODS

    /// <summary>
    /// Called with the theme id each time LoadTheme runs, if a listener is attached.
    /// </summary>
    public static System.Action<string> _onSlotMachinePlayed;

    #endregion

    #region METHODS

    // updates all member variables as necessary

    public void ApplySkin(SlotMachineThemeConfig theme, SlotMachine machine)
    {
        // apply skin to reel bg

        int numReels = machine._reels.Count;

        // _shouldUseScrollingReelBg is rewritten on every pass from the same theme value, so its
        // final value depends only on whether theme._config._reelBg is set; with zero reels it
        // keeps its old value.
        for (int i = 0; i < numReels; ++i)
        {
            SlotReelDistance reel = machine._reels[i];

            if (theme._config._reelBg != null)
            {
                machine._shouldUseScrollingReelBg = true;

                // Each reel background is skinned, shown and then created, in that order.
                reel._bg.ApplySkin(theme._config._reelBg);
                reel._bg.Show();
                reel._bg.Create();
            }
            else
            {
                machine._shouldUseScrollingReelBg = false;
                reel._bg.Hide();
            }
        }

        // apply skin to big win display

        BigWinText.instance.SetCustomBigWinSkin(theme._customBigWinSkin ??
                                                machine._genericBigWin);

        // apply skin to the payline animations

        if (theme._paylineAnimationTime != 0
        ) // is this settings provided by the theme manager?
        {
            // A zero time counts as unset and falls back to 1.25 s; this writes a static on
            // SlotMachine, so later payline animations use it whatever the machine.
            SlotMachine._PAYLINE_ANIM_TIME = theme._paylineAnimationTime;
        }
        else // null value unset so use a backup
        {
            SlotMachine._PAYLINE_ANIM_TIME = 1.25f;
        }

        if (theme._paylineNumPulses == 0
        ) // is this settings provided by the theme manager?
        {
            // The theme values are tested against zero, not null: zero pulses means unset and
            // falls back to one pulse.
            PaylineController.instance._NUM_PULSES = 1;
        }
        else // null value unset so use a backup
        {
            PaylineController.instance._NUM_PULSES = theme._paylineNumPulses;
        }
    }

    void Awake()
    {
        // Binds every camera anchor to the UI camera in Awake, so CameraLocator.instance must
        // already exist when this object wakes.
        for (int i = 0; i < _anchors.Length; ++i)
        {
            _anchors[i].AnchorCamera = CameraLocator.instance._ui;
        }
    }

    void Start()
    {
        // The spin button's transform becomes the point that ExpManager's star effect starts from.
        ExpManager.instance._starSpewOrigin = _spinButton.transform;
    }

    public void Handle_spinButtonButtonUpEvent()
    {
        // Stopping the hold coroutine first means a release before the threshold also cancels the
        // pending auto spin.
        if (_spinButtonCor != null)
        {
            StopCoroutine(_spinButtonCor);
            _spinButtonCor = null;
        }

        // If the hold reached the threshold, the coroutine has already fired an auto spin, so the
        // release adds nothing; a release at about 0.5 s turns auto spin off and fires one normal
        // spin.
        if (_spinButtonDownTime < AUTO_SPIN_REQUIRED_BUTTON_TIME)
        {
            // fire single spin
            SlotMachine.instance.SetAutoSpin(false);
            UiManager.instance.SpinReels();
        }
    }

    public void Handle_spinButtonButtonDownEvent()
    {
        // Resets the count and stops any earlier coroutine, so a second down without an up does
        // not leave two coroutines adding to the same time.
        _spinButtonDownTime = 0f;


        if (_spinButtonCor != null)
        {
            StopCoroutine(_spinButtonCor);
            _spinButtonCor = null;
        }

        _spinButtonCor = Handle_spinButtonButtonAutoFireEvent();
        StartCoroutine(_spinButtonCor);
    }

    /// <summary>
    /// It adds to the count before waiting, so the first check happens at once at 0.1. After about
    /// ten steps it fires one auto spin and breaks out, so holding longer does not fire again.
    /// </summary>
    private IEnumerator Handle_spinButtonButtonAutoFireEvent()
    {
        while (true)
        {
            _spinButtonDownTime += 0.1f;

            if (_spinButtonDownTime >= AUTO_SPIN_REQUIRED_BUTTON_TIME)
            {
                // fire auto spin

                SlotMachine.instance.SetAutoSpin(true);
                UiManager.instance.SpinReels();

                break;
            }

            // wait a little before continuing…
            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// Used by ButtonMaxBet to spin straight after the bet is maxed.
    /// </summary>
    private void ButtonSpinReels()
    {
        UiManager.instance.SpinReels();
    }

    public void ButtonBetDecrease()
    {
        UiManager.instance.BetDecrease();
    }

    public void ButtonBetIncrease()
    {
        UiManager.instance.BetIncrease();
    }

    public void ButtonMaxBet()
    {
        // Max bet raises the bet to its maximum and then spins at once.
        UiManager.instance.BetMax();
        ButtonSpinReels();
    }

    public void LoadTheme(SlotMachineThemeConfig theme)
    {
        SlotMachine slotMachine = SlotMachine.instance;

        // Listeners hear about the theme before tracking and skinning happen.
        if (_onSlotMachinePlayed != null)
        {
            _onSlotMachinePlayed(theme._id);
        }

        // Sends one play/enter_game tracking event per theme load, with the theme id as sub3 and a
        // count of 1.
        TrackingEvent trackEvent = new TrackingEvent(TrackingEventCategory.play)
        {
            sub2 = TrackingEventSub2.enter_game,
            sub3 = theme._id.ToString(),
            cnt = 1
        };

        TrackingEngine.UploadEvent(trackEvent, true);

        // The skin is applied last, on the current SlotMachine instance.
        ApplySkin(theme, slotMachine);
    }

    /// <summary>
    /// Show the two background gameobjects for reels in the slot machines.
    /// </summary>
    public void ShowReelsBackgrounds()
    {
        // Null entries in the array are skipped.
        foreach (var reelBg in _reelsBackgrounds)
        {
            if (reelBg != null)
                reelBg.SetActive(true);
        }
    }

    /// <summary>
    /// Hide the two background gameobjects for reels in the slot machines.
    /// </summary>
    public void HideReelsBackgrounds()
    {
        foreach (var reelBg in _reelsBackgrounds)
        {
            if (reelBg != null)
                reelBg.SetActive(false);
        }
    }

    public void HideUIForFreeSpins()
    {
        // Each part is null-checked on its own; ResetUIForFreeSpins turns the same two objects
        // back on.
        if (_rootBet != null)
        {
            _rootBet.gameObject.SetActive(false);
        }
        if (_bottomBackground != null)
        {
            _bottomBackground.gameObject.SetActive(false); 
        }
    }

    public void ResetUIForFreeSpins()
    {
        if (_rootBet != null)
        {
            _rootBet.gameObject.SetActive(true);
        }
        if (_bottomBackground != null)
        {
            _bottomBackground.gameObject.SetActive(true); 
        }
    }

    #endregion
}
