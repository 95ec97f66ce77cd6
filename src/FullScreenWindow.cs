/*
 * Manages modal full-screen windows through two static stacks. A window is pushed onto both stacks
 * when it starts showing. It leaves the hiding stack when its close animation begins and leaves
 * the main stack when it is fully hidden. Those removals decide when the black backdrop fades,
 * which window regains focus and when the "all closed" events fire. A window only becomes usable
 * after a subclass calls DoneLoading: at the end of that frame it is moved into place, marked
 * ready, and either shown or deactivated. Show and Hide wait one frame, then tween scale, and
 * position too when an expand origin is set, with HOTween. HideImmediately skips the tweens but
 * runs the same stack bookkeeping at once.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;

/// <summary>
/// Contract the static stack code relies on, so any window type can be pushed, focused, darkened
/// behind and hidden.
/// </summary>
public interface iWindow
{
	void SetBlackStatus(bool status);
	bool CanCloseFromBlackClick();
	bool IsBlackEnabled();
	bool StillShowTopBar();
	void LostFocus();
	void GainedFocus();
	void HideOrHideImmediately(bool runPendingActions = true);
    void HideImmediately();
    void Hide();
    void AddOnCloseCallback(System.Action cb);
}

public class FullScreenWindow : MonoBehaviour, iWindow
{
    public float _showTime = 0.5f;
    public float _hideTime = 0.3f;
    public float _tabletSizeAdjustment = 1f;
    public Transform _t;
    public tk2dButton[] _buttonsToDisableOnClose;
    public System.Action _onLoaded;
    public bool _fitToHeight = false;
    public tk2dSprite _bgSpriteForHeight;
    public tk2dSlicedSprite _bgSpriteForHeightSliced;
    public Vector3 _finalSize, _finalPos;
    /// <summary>
    /// _shown flips as soon as Show or Hide is accepted, before any animation, while
    /// _inStateTransition is true only during the tween phase of ShowCor or HideCor.
    /// </summary>
    public bool _shown, _inStateTransition;
    /// <summary>
    /// Set before ShowCor or HideCor yield for a frame; HideImmediately clears it so a coroutine
    /// that resumes afterwards sees false and exits.
    /// </summary>
    private bool _waitingOneFrame;
    public Vector3 _hideSize = new Vector3(0, 0, 1);
    public bool _showImmediately = true;
    public bool _closeFromBlackClick = true;
    public bool _runPendingActionsOnClose = true;
    protected bool _ready = false;
    private bool _loaded;
    public bool _playOpenCloseSounds = true;
    public bool _disableOtherMasks = false;
    public Transform _expandFromPosition;
    /// <summary>
    /// Expand origin shared by all windows: ShowCor reads it without clearing, and HideCor reads it
    /// and then clears it, so one value serves one show and hide pair.
    /// </summary>
    public static Transform _sExpandFromPosition;
    public bool _stillShowTopBar = false;

    protected float _windowOpenTime;

    private event System.Action _onClose, _onOpen;

    /// <summary>
    /// _windows keeps a window until it is fully hidden, _windowsForHiding only until its hide
    /// starts, so during a close animation a window is on the first stack but not the second.
    /// </summary>
    private static Stack<iWindow> _windows = new Stack<iWindow>();
    private static Stack<iWindow> _windowsForHiding = new Stack<iWindow>();

    #region Public Window Stack  functions

    public static System.Action _lastWindowHidingCallback;
    /// <summary>
    /// Static one-shot callback, run and cleared by WindowIsHidden when the last window on _windows
    /// is gone.
    /// </summary>
    public static void AddLastWindowHidingCallback(System.Action cb)
    {
        _lastWindowHidingCallback += cb;
    }

    public void RemoveLastWindowHidingCallback(System.Action cb)
    {
        _lastWindowHidingCallback -= cb;
    }


    /// <summary>
    /// Closes all windows currently on stack.
    /// Use with caution. Should only be called by other windows that have to open right away.
    /// </summary>
    public static void HideAllWindows()
    {
        // Iterating a copy lets HideImmediately remove windows from _windowsForHiding mid-loop;
        // the copy is built from top-first enumeration, so it holds the windows reversed and they
        // are hidden bottom window first.
        Stack<iWindow> lCopy = new Stack<iWindow>(_windowsForHiding);
        foreach (iWindow window in lCopy)
            window.HideImmediately();
    }

    /// <summary>
    /// Polls once per frame until UiManager exists, then retries WindowIsShowing, so the window is
    /// pushed later than the call that asked for it.
    /// </summary>
    private static IEnumerator WaitForUiManager(iWindow window, bool setBlack)
    {
        yield return 1;

        while (UiManager.instance == null)
        {
            ZENLANIX.Debug.Log("window waiting for ui manager: " + window.ToString());
            yield return 1;
        }

        WindowIsShowing(window, setBlack);
    }

    /// <summary>
    /// Raises the static event that other code can hook into when a window has shown.
    /// </summary>
    /// <param name="window"></param>
    public static void WindowHasShown(iWindow window)
    {
		if (_onOtherWindowOpened != null)
			_onOtherWindowOpened(window);
	}

    /// <summary>
    /// Registers a window as showing: it darkens the backdrop if needed, fires the opening event
    /// when nothing was open before, and pushes onto both stacks. The previous current window is
    /// told it lost focus before the new one replaces it.
    /// </summary>
    public static void WindowIsShowing(iWindow window, bool setBlack = true)
    {
        if (UiManager.instance == null)
        {
            Brain.instance.StartCoroutine(WaitForUiManager(window, setBlack));
            return;
        }

        // Only turns the backdrop on when it is off, so stacking a second window does not restart
        // the fade.
        if (setBlack && !UiManager.instance._blackStatus)
            window.SetBlackStatus(true);

        //if the stack was empty before, this means we're about to open a new window on top of nothing.
        if (_windowsForHiding.Count == 0 && _onOtherWindowOpening != null)
            _onOtherWindowOpening(window);

        // Button state is updated to the new window before it is pushed on the stacks.
        UiManager.instance.UpdateUIButtonStatusToWindow(window);

        _windows.Push(window);
        _windowsForHiding.Push(window);

        if (UiManager.instance != null)
        {
            UiManager.instance.SetTopBarCanGreyOut(!window.StillShowTopBar());
            if (UiManager.instance._currentFullScreenWindow != null)
                UiManager.instance._currentFullScreenWindow.LostFocus();

            UiManager.instance._currentFullScreenWindow = window;
        }
    }

    /// <summary>
    /// Removes one window from anywhere in a stack and keeps the others in order. For example,
    /// top-to-bottom [C,B,A] minus B moves C aside, pops B and pushes C back, giving [C,A]; a
    /// window that is not present leaves the stack unchanged.
    /// </summary>
    private static void RemoveWindowFromStack(Stack<iWindow> stack, iWindow window)
    {
        if (stack.Peek() == window)
        {
            stack.Pop();
        }
        else
        {
            // A temporary stack reverses the popped items on the way out, then reverses them again
            // on the way back, restoring the original order.
            Stack<iWindow> lStack = new Stack<iWindow>();
            while (stack.Count > 0 && stack.Peek() != window)
            {
                lStack.Push(stack.Pop());
            }

            // Guards the case where the loop emptied the stack without finding the window.
            if (stack.Count > 0)
                stack.Pop();

            while (lStack.Count > 0)
            {
                stack.Push(lStack.Pop());
            }
        }
    }

    /// <summary>
    /// First stage of closing, called when the hide animation starts. When the hiding stack
    /// empties, the backdrop fades and the closing event fires; otherwise the backdrop follows the
    /// next window's IsBlackEnabled.
    /// </summary>
    public static void WindowIsHiding(iWindow window)
    {
        RemoveWindowFromStack(_windowsForHiding, window);

        if (_windowsForHiding.Count == 0)
        {
            if (UiManager.instance._black.enabled)
                window.SetBlackStatus(false);

            //if the stack is now empty, we're just hiding the bottom window, which means the entire stack of windows is coming down.
            if (_onOtherWindowClosing != null)
                _onOtherWindowClosing();
        }
        else
        {
            // Goes through the hiding window's SetBlackStatus, so that window's show or hide time
            // drives the fade.
            window.SetBlackStatus(_windowsForHiding.Peek().IsBlackEnabled());
        }
    }

    /// <summary>
    /// Second stage of closing, called once the window is fully hidden. With no windows left it
    /// clears the current window and runs the closed event, the one-shot callback, the promo text
    /// refresh and the lobby pop-ups. Otherwise it may hand focus to the new top window.
    /// </summary>
    public static void WindowIsHidden(iWindow window)
    {
        RemoveWindowFromStack(_windows, window);

        if (UiManager.instance == null)
            return;

        if (_windows.Count == 0)
        {
            UiManager.instance._currentFullScreenWindow = null;
            UiManager.instance.SetTopBarCanGreyOut(true);

            // aggregated event to indicate all windows have closed.
            if (_onOtherWindowClosed != null)
                _onOtherWindowClosed();

            // if a final window closed callback was given before this, invoke it and remove it.
            if (_lastWindowHidingCallback != null)
            {
                _lastWindowHidingCallback();
                _lastWindowHidingCallback = null;
            }

            if (LobbyBottomBarUnified.instance != null
            && LobbyBottomBarUnified.instance._promo != null)
            {
                UiManager.instance.SetPromoButtonText();
            }

			if (UiManager.instance._state == UiState.Lobby && PromoWindow.instance != null) {
                PromoWindow.instance.TryShowingLobbyPopUps(false);
			}
        }
        else if (UiManager.instance._currentFullScreenWindow == null ||
            UiManager.instance._currentFullScreenWindow == window)
        {
            //give the top window focus
            iWindow lLocal = _windows.Peek();
            lLocal.GainedFocus();
            UiManager.instance._currentFullScreenWindow = lLocal;

            UiManager.instance.UpdateUIButtonStatusToWindow(lLocal);
        }
    }

    public static event System.Action<iWindow> _onOtherWindowOpened;
    public static event System.Action<iWindow> _onOtherWindowOpening;
    public static event System.Action _onOtherWindowClosed;
    public static event System.Action _onOtherWindowClosing;

    #endregion

    /// <summary>
    /// Caches the transform and collects every child tk2dButton, including inactive ones, for
    /// SetButtonStatus. _showImmediately windows register on the stacks here, which is why Show
    /// skips WindowIsShowing for them.
    /// </summary>
    public virtual void Awake()
    {
        _t = transform;

        _buttonsToDisableOnClose = GetComponentsInChildren<tk2dButton>(true);

        if (_showImmediately)
            WindowIsShowing(this);
    }

    public virtual void Start()
    {
        ZENLANIX.Debug.Log(name + ": " + "FullScreenWindow.Start, frame=" + Time.frameCount + ", showImmediate=" + _showImmediately);
        // The inspector _finalPos is an offset added to (512, 384, local z). For example, an
        // offset (0, -20, -10) with local z 5 gives (512, 364, -5).
        _finalPos = new Vector3(512, 384, _t.localPosition.z) + _finalPos;
        // Clamps z to no lower than -2000; for example, a combined z of -2300 becomes -2000.
        _finalPos = new Vector3(_finalPos.x, _finalPos.y, Mathf.Max(_finalPos.z, -2000));

        // In both cases the window is parked at x = -5000 until OnStart moves it to _finalPos.
        if (!_showImmediately)
        {
            _t.position = new Vector3(-5000, 0, _t.localPosition.z);
        }
        else
        {
            _t.position = new Vector3(-5000, 0, _t.localPosition.z);
        }

        // Full scale is 1, multiplied by _tabletSizeAdjustment on non-widescreen displays; for
        // example, 0.9 gives (0.9, 0.9, 1).
        _finalSize = new Vector3(1, 1, 1);

		if(!Brain._widescreen)
			_finalSize = new Vector3(_finalSize.x * _tabletSizeAdjustment, _finalSize.y*_tabletSizeAdjustment, _finalSize.z);
    }

    /// <summary>
    /// Subclasses call this when their content is ready; the _loaded flag makes repeat calls do
    /// nothing.
    /// </summary>
    protected void DoneLoading()
    {
        if (_loaded)
            return;
        _loaded = true;
        StartCoroutine(OnStart());
    }

    /// <summary>
    /// Waits for end of frame, then places the window at _finalPos with _hideSize scale so it is
    /// invisible but positioned. It sets _ready so Show can proceed, and either shows the window or
    /// deactivates it until Show is called.
    /// </summary>
    IEnumerator OnStart()
    {
        yield return new WaitForEndOfFrame();

        // Stops if the window was destroyed or disabled during the wait, leaving _ready false.
        if (this == null || gameObject == null || enabled == false || gameObject.activeInHierarchy == false)
            yield break;

        _t.position = _finalPos;
        _t.localScale = _hideSize;
        

        _ready = true;

        if (_showImmediately)
            Show();
        else
            gameObject.SetActive(false);

        if (_onLoaded != null)
            _onLoaded();

        yield break;
    }

    public virtual void CloseButtonOnClick()
    {
        Hide();
    }

    public bool Shown()
    {
        return _shown;
    }

    #region Virtual Functions

    /// <summary>
    /// Fades the shared backdrop on over _showTime or off over _hideTime; does nothing before
    /// UiManager exists.
    /// </summary>
    public virtual void SetBlackStatus(bool status)
    {
        if (UiManager.instance == null)
            return;

        if (status)
            UiManager.instance.SetBlackStatus(true, true, _showTime, 0, 0.8f);
        else
            UiManager.instance.SetBlackStatus(false, true, _hideTime, 0, 0.8f);
    }

    public virtual void PlayShowSound()
    {
        if (_playOpenCloseSounds && AudioPlayer.instance != null)
            AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._menuSlideOpenIn);
    }
    #endregion

    public void AddOnCloseCallback(System.Action cb)
    {
        _onClose += cb;
    }

    public void RemoveOnCloseCallback(System.Action cb)
    {
        _onClose -= cb;
    }

    public void AddOnOpenCallback(System.Action cb)
    {
        _onOpen += cb;
    }

    public void RemoveOnOpenCallback(System.Action cb)
    {
        _onOpen -= cb;
    }

    // used to let a window prevent itself from closing.
    protected virtual bool Advance()
    {
        if (_inStateTransition){
            return true;
        }

        return false;
    }

    /// <summary>
    /// Goes through Advance, so a subclass can refuse this plain close.
    /// </summary>
    public virtual void Hide()
    {
        Hide(false, true);
    }

    /// <summary>
    /// Mid-transition the window snaps shut. Otherwise it animates closed and bypasses Advance. If
    /// the transition in progress is a hide, _shown is already false and HideImmediately does
    /// nothing.
    /// </summary>
    public virtual void HideOrHideImmediately(bool runPendingActions = true)
    {
        if (_inStateTransition)
            HideImmediately();
        else
            Hide(true, runPendingActions);
    }

	public virtual void Hide(bool overrideAdvance)
    {
        Hide(overrideAdvance, true);
    }
    /// <summary>
    /// Applies the same checks as Hide without side effects.
    /// </summary>
    public bool CanHide(bool overrideAdvance)
    {
        if (!_shown || _inStateTransition)
        {
            return false;
        }

        if(overrideAdvance == false && Advance())
        {
            return false;
        }

        return true;
    }
    /// <summary>
    /// After the guards, _shown is cleared immediately so any repeated Hide call returns early; the
    /// actual closing runs in HideCor.
    /// </summary>
    public virtual void Hide(bool overrideAdvance, bool runPendingActions)
    {
        if (this == null || gameObject == null)
        {
            ZENLANIX.Debug.Log(string.Format("Hide() not hiding because this(null={0}) or gameObject is null", this == null));
            return;
        }

        if (!_shown || _inStateTransition)
        {
            ZENLANIX.Debug.Log("Hide(" + gameObject.name + ") not hiding because _shown(" + _shown + ") is false or _inStateTransition(" + _inStateTransition + ") is true.");
            return;
        }

        if (overrideAdvance == false && Advance())
        {
            ZENLANIX.Debug.Log("Hide(" + gameObject.name + ") not hiding because overrideAdvance is false and Advance() is true. ");
            return;
        }
        ZENLANIX.Debug.Log("Hide: hiding window @@@@@@@@@@@@@@@@@@@@ " + gameObject.name);
        _shown = false;

        StartCoroutine(HideCor());
    }
	public bool IsShown()
	{
		return _shown;
	}

    /// <summary>
    /// Synchronous teardown. It deactivates the window and stops its coroutines, which cancels a
    /// pending ShowCor or HideCor, then runs BeforeClose and both stack stages around the close
    /// callbacks. It only checks _shown, so it also interrupts a show in progress.
    /// </summary>
    public virtual void HideImmediately()
    {
        if (this == null || gameObject == null)
        {
            ZENLANIX.Debug.Log(string.Format("HideImmediately() not hiding because this(null={0}) or gameObject is null", this == null));
            return;
        }

        if (!_shown)
        {
            ZENLANIX.Debug.Log("HideImmediately(" + gameObject.name + ") not hiding because _shown(" + _shown + ").");
            return;
        }

        ZENLANIX.Debug.Log("HideImmediately @@@@@@@@@@@@@@@@@@@@ "+gameObject.name);

        _waitingOneFrame = false;

        _shown = false;
        _inStateTransition = false;

        SetButtonStatus(false);

        _t.localScale = _hideSize;

        gameObject.SetActive(false);

        StopAllCoroutines();

        if (UiManager.instance != null)
            UiManager.instance._inStateTransition = false;

        BeforeClose();

        WindowIsHiding(this);

        if (_onClose != null)
        {
            _onClose();
            // Close callbacks run once and are then dropped.
            _onClose = null;
        }

        WindowIsHidden(this);

        // _showImmediately windows are destroyed after closing; others stay inactive so Show can
        // reuse them.
        if (_showImmediately)
            Destroy(gameObject);
    }

    /// <summary>
    /// Disables buttons and runs BeforeClose at once, then waits one frame. It exits if the window
    /// is gone, if HideImmediately ran, or if Show re-set _shown in the meantime. After that it
    /// leaves the hiding stack, tweens to _hideSize, deactivates, runs close callbacks and leaves
    /// the main stack.
    /// </summary>
    IEnumerator HideCor()
    {
        SetButtonStatus(false);
        
        if (UiManager.instance != null)
            UiManager.instance._inStateTransition = true;

        BeforeClose();

		_waitingOneFrame = true;

		yield return 1;

        if (this == null || gameObject == null || enabled == false || gameObject.activeInHierarchy == false)
            yield break;
        
		if (_waitingOneFrame == false)
			yield break;

        if (_shown || _inStateTransition)
            yield break;

        _inStateTransition = true;

        WindowIsHiding(this);
        if(_playOpenCloseSounds && AudioPlayer.instance != null)
            AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._menuSlideClosedOut);
        
        // A per-window origin wins over the shared one; the shared one is cleared here so it is
        // used for one close only.
        Transform expandOutPosition = _expandFromPosition != null ? _expandFromPosition : _sExpandFromPosition;
        _sExpandFromPosition = null;
        if (expandOutPosition != null)
        {
            Vector3 expandOutPos = expandOutPosition.position;
            expandOutPos.z = _finalPos.z;
            // This position tween runs alongside the scale tween with the same duration; only the
            // scale tween is awaited.
            HOTween.To(_t, _hideTime, new TweenParms().Prop("position", expandOutPos));
        }


        Tweener lTween = HOTween.To(_t, _hideTime, new TweenParms().Prop("localScale", _hideSize));

        yield return StartCoroutine(lTween.WaitForCompletion());

        if (this == null || gameObject == null || enabled == false || gameObject.activeInHierarchy == false)
            yield break;

        gameObject.SetActive(false);

        if (UiManager.instance != null)
            UiManager.instance._inStateTransition = false;
        _inStateTransition = false;

        if (_onClose != null)
        {
            _onClose();
            _onClose = null;
        }

        WindowIsHidden(this);

        // Restores the lobby masks that BeforeShow hid for this window.
        if (_disableOtherMasks)
            UILobby.instance.ShowAnimationMasks();

        if (_showImmediately)
            Destroy(gameObject);

        yield break;
    }

    /// <summary>
    /// cb is registered as a close callback before the guard, so it stays registered even when the
    /// window is not ready or already shown.
    /// </summary>
    public void Show(System.Action cb = null)
    {
        ZENLANIX.Debug.Log("showing window @@@@@@@@@@@@@@@@@@@@ " + gameObject.name);
        if (cb != null)
            AddOnCloseCallback(cb);

        if (_shown || _ready == false)
        {
          ZENLANIX.Debug.Log(name+": not ready" );
           return;
        }

        _shown = true;

       ZENLANIX.Debug.Log(name + ": ready! doing show");

        // _showImmediately windows were already pushed in Awake, so this avoids pushing them
        // twice.
        if (!_showImmediately)
            WindowIsShowing(this);

        gameObject.SetActive(true);

        StartCoroutine(ShowCor());
    }


    /// <summary>
    /// Mirrors HideCor's one-frame wait and exit checks. It then tweens from the expand origin, if
    /// any, to _finalPos and scales up to _finalSize. At 80% of _showTime it enables buttons and
    /// ends the transition; after another 21% it calls AfterShow. For example, with _showTime 0.5,
    /// buttons enable at 0.4s and AfterShow runs at about 0.505s, after both tweens finish.
    /// </summary>
    IEnumerator ShowCor()
    {
        if (UiManager.instance != null)
            UiManager.instance._inStateTransition = true;

        _waitingOneFrame = true;

        yield return 1;

        if (this == null || gameObject == null || enabled == false || gameObject.activeInHierarchy == false)
            yield break;

        if (_waitingOneFrame == false)
            yield break;

        if (!_shown || _inStateTransition)
            yield break;

        _inStateTransition = true;

        BeforeShow();
        PlayShowSound();

        Transform expandOutPosition = _expandFromPosition != null ? _expandFromPosition : _sExpandFromPosition;
        // The shared origin is not cleared here, so the later HideCor can shrink back toward the
        // same point.
        if (expandOutPosition != null)
        {
            Vector3 expandOutPos = expandOutPosition.position;
            expandOutPos.z = _finalPos.z;
            _t.position = expandOutPos;
            HOTween.To(_t, _showTime, new TweenParms().Prop("position", _finalPos));
        }
        else
        {
            _t.position = _finalPos;
        }
        HOTween.To(_t, _showTime, new TweenParms().Prop("localScale", _finalSize));
        yield return new WaitForSeconds(_showTime * 0.8f);

        if (this == null || gameObject == null || enabled == false || gameObject.activeInHierarchy == false)
            yield break;

        SetButtonStatus(true);

        if (UiManager.instance != null)
            UiManager.instance._inStateTransition = false;

        WindowHasShown(this);

        _inStateTransition = false;

        yield return new WaitForSeconds(_showTime * 0.21f);

        if (this == null || gameObject == null || enabled == false || gameObject.activeInHierarchy == false)
            yield break;

        AfterShow();

        yield break;
    }

    void SetButtonsToCamera(Camera cam)
    {
        foreach (tk2dButton button in _buttonsToDisableOnClose)
        {
            button.viewCamera = cam;
        }
    }

    protected virtual TrackingEvent GetWindowOpenCloseTrackingEvent() {
		return new TrackingEvent(TrackingEventCategory.dialog) {
			sub1 = TrackingEventSub1.full_screen_window,
			sub4 = HelperMethods.CurrentSlotMachineName,
			sub5 = gameObject.name,
			sub6 = TrackingEventSub6.view.ToString(),
			cnt = 1,
		};
	}

    /// <summary>
    /// Runs on every completed show: it records the open time, fires the open callbacks, which stay
    /// registered, and uploads the tracking event unless a subclass returns null.
    /// </summary>
    protected virtual void AfterShow()
    {
        _windowOpenTime = Time.time;
        if (_onOpen != null)
            _onOpen();

		TrackingEvent trackingEvent = GetWindowOpenCloseTrackingEvent();
		if (trackingEvent != null) {
			TrackingEngine.UploadEvent(trackingEvent, true);
		}
    }

    protected virtual void BeforeShow()
    {
        if (_disableOtherMasks)
            UILobby.instance.HideAnimationMasks();
    }

    protected virtual void BeforeClose()
    {
    }

    /// <summary>
    /// Toggles every child button collected in Awake, so a window cannot be clicked during its show
    /// or hide animations.
    /// </summary>
    protected virtual void SetButtonStatus(bool status)
    {
        foreach (tk2dButton button in _buttonsToDisableOnClose)
            button.enabled = status;
    }

    #region iWindow
    public bool StillShowTopBar()
    {
        return _stillShowTopBar;
    }

    public bool CanCloseFromBlackClick()
    {
        return _closeFromBlackClick;
    }

    /// <summary>
    /// Because this returns true, the backdrop stays on whenever one of these windows is still open
    /// below a closing one.
    /// </summary>
    public bool IsBlackEnabled()
    {
        return true;
    }

    public void LostFocus()
    {

    }

    public void GainedFocus()
    {
    }
    #endregion
}
