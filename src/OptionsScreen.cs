/*
 * Options window with music, sound and notification toggles, support and sharing buttons that
 * upload tracking events, and admin-only tools such as server switching and debug buttons. Awake
 * registers the static instance, shows the debug buttons only for admins and shows the paytable
 * button only over a slot machine. Start registers LoadFromSavedData with DataPersister; that
 * callback sets the toggles from saved data and then attaches their handlers, and BeforeClose
 * removes it. Each toggle handler writes the new value to the saved data, queues a change record
 * where it applies, updates audio and uploads a settings event.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class OptionsScreen : FullScreenWindow 
{
    /// <summary>
    /// Shared by all instances; true until DisableAdmin clears it.
    /// </summary>
    public static bool _allowAdmin = true;

    public SlideToggleControl _musicToggle;
    public SlideToggleControl _soundEffectToggle;

    public ToggleButton _notificationsToggle;

    /// <summary>
    /// Counts presses of SuperSecretGuidButton; Start resets it to 0 each time the screen starts.
    /// </summary>
    int _superSecretGuidButtonCounter;

    public TextBoxProxy _version;

    public Transform _feedbackButton;
    public GameObject _closeGameButton;
    public GameObject _restorePurchasesButton;
    public GameObject _reviewGameButton;
    public CCText _contactUsButtonText;

    public TextBoxProxy _cudlrIP;
    public TextBoxProxy _server;
    public TextBoxProxy _reelEditText;
    public GameObject _paytableButton;
	public TextBoxProxy _pdcvButtonText;
    public GameObject _debugButtons;

    [System.Serializable]
    public class ThemeSpecificPanel
    {
        public string _theme;
        public GameObject _root;
    }

    public ThemeSpecificPanel[] _themeSpecificPanels;

    //
    // Static
    //

    public static OptionsScreen instance;

    public NotificationBadge _supportBadge;
    public TextBoxProxy _latestBoard;

    // feedbackwindow stuff!
    public static bool _sendingFeedback;

    #region Base Class Implementation
    public override void Awake()
    {
        base.Awake();
        instance = this;
        _expandFromPosition = LobbyTopBar.instance._optionsButton;

        if (_debugButtons != null)
        {
            _debugButtons.SetActive(DataPersister.IsAdmin);
        }

        if (DataPersister.IsAdmin && _server != null)
        {
            _server.text = RemoteSaves.SAVE_HOST;
        }

        // The paytable button is shown only when the parent UI state is SlotMachine and is hidden
        // otherwise; a missing button is skipped.
        if ((UiManager.instance._parentState == UiState.SlotMachine))
        {
            if (_paytableButton != null)
            {
                _paytableButton.gameObject.SetActive(true);
            }
        }
        else
        {
            if (_paytableButton != null)
            {
                _paytableButton.gameObject.SetActive(false);
            }
        }
    }


    public override void Start()
    {
        base.Start();

        // Registering the callback here pairs with its removal in BeforeClose.
        DataPersister.instance.AddOnDataLoadedCallback(LoadFromSavedData);
        _superSecretGuidButtonCounter = 0;

        if (_version != null) _version.text = string.Format("v{0}", AppVersion.fullVersion);
        if (_contactUsButtonText != null)
        {
            // Paying players see Get Help; all other players see the FAQ label.
            _contactUsButtonText.Text = Brain.instance.IsPayer() ? "Get Help" : "F A Q";
        }

        LobbyTopBar.instance.UpdateCustomerSupportBadgeCount();
		_pdcvButtonText.text = "PDCV OFF";

		DoneLoading();
    }

    protected override void BeforeShow()
    {
        // Every theme panel starts hidden each time the screen is shown.
        foreach (ThemeSpecificPanel p in _themeSpecificPanels)
            p._root.SetActive(false);

        if (_supportBadge != null)
        {
            _supportBadge.gameObject.SetActive(true);
            _supportBadge.SetBadgeNumber(FCHelpshift.instance._support.getNotificationCount(false));
        }
    }

    protected override void BeforeClose()
    {
        base.BeforeClose();
        // Removing the callback keeps later saved-data loads from touching this screen's toggles
        // after it closes.
        DataPersister.instance.RemoveOnDataLoadedCallback(LoadFromSavedData);
        LobbyTopBar.instance.UpdateCustomerSupportBadgeCount();
    }
    #endregion

    #region Save and Load
    void LoadFromSavedData(PersistedData d)
    {
        // UpdateState below does not raise _onPressEvent, so only later presses reach
        // NotificationsTogglePressed.
        if (_notificationsToggle != null)
            _notificationsToggle._onPressEvent += NotificationsTogglePressed;

        _musicToggle.SetState(d.music, true, true);
        _soundEffectToggle.SetState(d.sounds, true, true);

        // On the first call, the handlers are attached after SetState, so the initial state does
        // not run MusicTogglePressed or SoundTogglePressed.
        _musicToggle._onToggle += MusicTogglePressed;
		_soundEffectToggle._onToggle += SoundTogglePressed;

        PersistedDataLog log = PersistedDataLog.GetLog();

        // Notifications default to on when there is no log.
        bool notifState = true;
        if (log != null)
        {
            notifState = log.notifications;
        }

        if (_notificationsToggle != null)
        {
            _notificationsToggle.UpdateState(notifState);
        }
    }

	#endregion

	#region Admin
    public void DisableAdmin()
    {
        _allowAdmin = false; 
        DataPersister.IsAdmin = false;
        _debugButtons.SetActive(DataPersister.IsAdmin);
    }
    public void SetServerLocal()
    {
        // Local also increments _localServerCounter. Apart from that, the three server setters do
        // the same things: store the type, persist it as an int override in the log, refresh the
        // host label, reset the promo check time and force a tuning download.
        RemoteSaves._localServerCounter++;
        RemoteSaves._server = RemoteSaves.ServerType.Local;
        DataPersister.instance._log.serverTypeOverride = (int)RemoteSaves._server;

        _server.text = RemoteSaves.SAVE_HOST;
        PromoWindow.ResetCheckTime();
        TuningDataManager.instance.DownloadTuningData(true);
    }

    public void SetServerProd()
    {
        RemoteSaves._server = RemoteSaves.ServerType.Prod;
        DataPersister.instance._log.serverTypeOverride = (int)RemoteSaves._server;

        _server.text = RemoteSaves.SAVE_HOST;
        PromoWindow.ResetCheckTime();
        TuningDataManager.instance.DownloadTuningData(true);
    }

    public void SetServerDev()
    {
        RemoteSaves._server = RemoteSaves.ServerType.Dev;
        DataPersister.instance._log.serverTypeOverride = (int)RemoteSaves._server;

        _server.text = RemoteSaves.SAVE_HOST;
        PromoWindow.ResetCheckTime();
        TuningDataManager.instance.DownloadTuningData(true);
    }

    public void ForceUpdate()
    {
        RemoteSaves._forceUpdate = true;
    }

    public void SetupCUDLR()
    {
        Brain.instance.SetupCUDLR();
		// The label joins the device IP address and 55055 with a colon.
		_cudlrIP.text = Network.player.ipAddress + ":" + 55055;

        FC.Debug.Log(_cudlrIP.text);

		// Replays every log line already held by ConsoleLog into the console that was just set up.
		foreach (string _log in ConsoleLog.instance._logs)
			CUDLR.Console.Log (_log);
    }

	public void ShowPaytable()
	{
		UiManager.instance.ShowPaytable( PaytablePage.Layout.None, 0 );
        CloseButtonOnClick();
	}

	public void ForceCrash()
	{
		GameObject test = null;
		test.transform.localPosition = transform.localPosition;
	}

    IEnumerator ForceCrashOOM()
    {
        FC.Debug.Log("ForceCrashOOM");

        var sb = new System.Text.StringBuilder();
        var list = new List<string>();
        for (var i = 0; i < int.MaxValue; i++)
        {
            FC.Debug.Log(i);
            if (i % 10 == 0)
            {
                yield return 1;
            }

            try
            {
                sb.AppendFormat("!! {0},{1},{2},{3} !!\n", i, i * 2, Mathf.Pow(i, 2), int.MaxValue - i);
                list.Add(sb.ToString());
            }
            catch
            {
                FC.Debug.Log("ForceCrashOOM .... BOOOM!!");
            }
        }
    }

    public void ForceCrashWorker(int i)
    {
        ForceCrashWorker(i++);
    }

	#endregion

    #region PDCV
    public void OnPDCVButtonPressed()
    {
        FC.Debug.LogWarning("OptionsScreen.OnPDCVButtonPressed: PDCV flow is disabled, so nothing to do.");
    }
    #endregion

    #region DevMenu
    private void IncreaseLevel()
    {
        // Adds the amount shown as needed for the next level, then closes the screen.
        Brain.instance._xp.AddExperienceRaw(ExpManager.instance._nextExpAmountView, true);
        Hide();
    }


    public void IncreaseVipLevel()
    {
        // Without a VIP view, this logs a warning and does nothing.
        if (VipManagerView.instance == null)
        {
            FC.Debug.LogWarning("VipManagerView is null. Most probably that user is on no-vip experiment. So nothing will happen.");
            return;
        }
        
        VipManagerModel vipManagerModel = Brain.instance._vipManagerModel;
        int currentPointsForLevel = vipManagerModel.GetCurrentPointsForLevel();
        int pointsForNextLevel = vipManagerModel.GetPointsForNextLevel();
        // Points still missing for the next level, e.g. 200 needed with 120 held gives 80.
        int pointsToNextLevel = pointsForNextLevel - currentPointsForLevel;

        System.DateTime now = vipManagerModel._now;
        // Uses the model's own _now as the time of the award.
        vipManagerModel.AddPointsNoMult(pointsToNextLevel, TrackingEventSub2.none, now, false);
    }

    public void BuyCoinPack()
    {
        // Requires a non-empty _packageData; buys the last package's sku without consuming it.
        IAPManager.instance.PurchaseWithoutConsume(IAPManager.instance._packageData[IAPManager.instance._packageData.Length - 1].sku);
    }

    public void ForceCloudSync()
    {
        StartCoroutine(ForceCloudSyncCor());
    }

    IEnumerator ForceCloudSyncCor()
    {
        // The request carries the saved guid as a query parameter.
        string url = string.Format("http://admin.sv.game-studio.example/admin/forceCloudSync?guid={0}", DataPersister.instance._data.guid);

        WWW req = new WWW(url);
        // Waits for the request to finish. The outcome is only logged, and the local save runs
        // either way.
        yield return req;

        FC.Debug.Log("ForceCloudSync: " + url + ", " + req.text + ", " + req.error);

        DataPersister.instance.SaveData(true);
    }

    private void BuyPromoSku()
    {
        IAPManager.instance.PurchaseWithoutConsume("promo_34");
    }

    public void RestorePurchasesButtonPressed()
    {
        IAPManager.instance.RestorePurchases();
    }

    public void QuitButtonPressed()
    {
        // Uploads a close event for the options dialog before handing the quit to UiManager.
        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.dialog) { sub2 = TrackingEventSub2.options, sub5 = TrackingEventSub5.close.ToString(), cnt = 1 }, true);
        UiManager.instance.QuitButtonPressed();
    }

    public void FeedbackButtonPressed()
    {
        // Feedback from this screen opens the FAQ, with no first context and Options Screen as the
        // second.
        FeedbackButtonPressed(null, "Options Screen");
    }

    public static void FeedbackButtonPressed(string context1, string context2)
    {
        ShowFaq(context1, context2);
    }

    public void FaqButtonPressed()
    {
        ShowFaq("OptionsScreen", "Button");
    }

    /// <summary>
    /// Both the feedback and FAQ buttons end here: context1 goes into sub6 and context2 into
    /// txt_val of the tracking event before the FAQ opens.
    /// </summary>
    public static void ShowFaq(string context1, string context2)
    {
        FC.Debug.Log("OptionsScreen.ShowFaq");
        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.dialog) { sub2 = TrackingEventSub2.options, sub5 = "faq", cnt = 1, sub6 = context1, txt_val = context2 }, true);
        FCHelpshift.instance._support.showFAQs();
    }

    public void ReviewButtonPressed()
    {
        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.dialog) { sub2 = TrackingEventSub2.options, sub5 = TrackingEventSub5.rate.ToString(), cnt = 1 }, true);
        // The screen is hidden immediately, before the review prompt is requested with 0f.
        HideImmediately();
        UiManager.instance.AskForReview(0f);
    }

    void ResetReview()
    {
        PersistedDataLog log = DataPersister.instance._log;
        log.lastReviewAppTime = System.DateTime.MinValue;
        log.currentReviewAppInterval = 0;
        log.alreadySeenThisVersionReviewScreen = false;
    }
    static void ShowAlert(string title, string message)
    {
        EtceteraAndroid.showAlert(title, message, "OK");
    }
    
    public static void SendFeedback(string errorText = null, string extraText = null)
    {
        FC.Debug.Log("OptionsScreen.SendFeedback (ask for help)");
        FCHelpshift.instance.ShowConversation(errorText, extraText);
    }

    void ResetData()
    {
        HideOrHideImmediately(true);
        UiManager.instance.ResetData(true, null);
        ResetKeys();
    }

    void FrenzyDev()
    {
    }

    void UpdateReelEditText()
    {
        // Shows ON only when a slot machine exists and its _editReelMode is set; with no slot
        // machine, the label reads Off.
        if ((SlotMachine.instance != null) && (SlotMachine.instance._editReelMode))
        {
            _reelEditText.text = "Reel Edit: ON!";
        }
        else
        {
            _reelEditText.text = "Reel Edit: Off";
        }
    }

    void ReelEditDev()
    {
    }

    void RunSimulator()
    {
    }

    void ForceBonusGame()
    {
    }

    void ForceBonusGameFullPath()
    {
    }

    void ForceScatters()
    {
    }

    void AllowDailyBonus()
    {
    }

    void StickFreeSpins()
    {
    }

    void SuperSecretGuidButton()
    {
        _superSecretGuidButtonCounter++;
        // From the 31st press on, each press opens an email composer whose subject carries the
        // saved guid.
        if (_superSecretGuidButtonCounter > 30)
        {
            string toEmails = "support@game-studio.example";
            string subject = "guid: " + DataPersister.instance._data.guid;
            string body = "9876554321.  ALL HAIL MAGIC BONUS CASINO!  EVEN MORE SLOTTIER THAN SLOTS VACATION!";

            SocialNetworkFacebook.SetPortraitEnabled();
            EtceteraAndroid.showEmailComposer(toEmails, subject, body, false);
        }
    }

    void ReplayLatestBoard()
    {
    }

    void ForceBonusSymbolOn3rdReel()
    {
    }

    void PeterPanChests()
    {

    }

    void PeterPanExtraMove()
    {
    }

    void PeterPanWheel()
    {
    }

    void PeterPanPachinko()
    {
    }

    void PeterPanPickX()
    {
    }

    void ZeusMidWin()
    {
    }
    void ZeusBigWin()
    {
    }
    void ZeusHugeWin()
    {
    }

    void AllMidReelWild()
    {
        AllReelIs(2, SymbolValue.Hi_Wild);
    }

    void AllReelWithMid7()
    {
        AllReelIs(-1, SymbolValue.Mid7);
    }

    void AllReelIs(int reelId, SymbolValue symbol)
    {
    }

    void ArthurWinWithArthur()
    {
        WinWithSymbol(SymbolValue.Mid3);
    }

    void ArthurWinWithLady()
    {
        WinWithSymbol(SymbolValue.Mid2);
    }

    void WinWithMid7()
    {
        WinWithSymbol(SymbolValue.Mid7);
    }

    void WinWithMid6()
    {
        WinWithSymbol(SymbolValue.Mid6);
    }

    void WinWithMid5()
    {
        WinWithSymbol(SymbolValue.Mid5);
    }

    void WinWithMid4()
    {
        WinWithSymbol(SymbolValue.Mid4);
    }

    void WinWithMid3()
    {
        WinWithSymbol(SymbolValue.Mid3);
    }

    void WinWithMid2()
    {
        WinWithSymbol(SymbolValue.Mid2);
    }

    void WinWithMid1()
    {
        WinWithSymbol(SymbolValue.Mid1);
    }

    void WinWithLow7()
    {
        WinWithSymbol(SymbolValue.Low7);
    }
    void WinWithLow6()
    {
        WinWithSymbol(SymbolValue.Low6);
    }
    void WinWithLow5()
    {
        WinWithSymbol(SymbolValue.Low5);
    }
    void WinWithLow4()
    {
        WinWithSymbol(SymbolValue.Low4);
    }
    void WinWithLow3()
    {
        WinWithSymbol(SymbolValue.Low3);
    }
    void WinWithLow2()
    {
        WinWithSymbol(SymbolValue.Low2);
    }
    void WinWithLow1()
    {
        WinWithSymbol(SymbolValue.Low1);
    }

    void WinWithSymbol(SymbolValue sym)
    {
    }

    void WinWithScatter2X()
    {
    }

    void WinOver2()
    {
        WinOverX(2);
    }

    void WinOverX(int winWager)
    {
    }

    void WinWithWildsCount1()
    {
        WinWithWildsCount(1);
    }

    void WinWithWildsCount2()
    {
        WinWithWildsCount(2);
    }

    void WinWithWildsCount3()
    {
        WinWithWildsCount(3);
    }

    void WinWithWildsCount(int count)
    {
    }

    void AddKeys()
    {
    }

    void ResetKeys()
    {
    }

    #endregion

    #region Misc callable
    public void FacebookButtonPressed()
    {
        // Does nothing when already logged in. Otherwise it tracks the click, starts the
        // connection from the bottom bar and closes this screen.
        if (SocialNetworkFacebook._loggedIn == false)
        {
            TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.dialog) { sub2 = TrackingEventSub2.options, sub5 = TrackingEventSub5.facebook.ToString(), sub6 = TrackingEventSub6.click.ToString(), cnt = 1 }, true);
            LobbyBottomBar.instance.ConnectToFB("options");
            HideOrHideImmediately(true);
        }
    }

    public void EmailFriendButtonPressed()
    {
        // As in TextFriendButtonPressed, the screen closes before the event upload and the invite
        // flow.
        HideOrHideImmediately(true);
        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.dialog) { sub2 = TrackingEventSub2.options, sub5 = TrackingEventSub5.email.ToString(), cnt = 1 }, true);
        InviteFriends.EmailFriendButtonPressed();
    }

    public void TextFriendButtonPressed()
    {
        HideOrHideImmediately(true);
        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.dialog) { sub2 = TrackingEventSub2.options, sub5 = TrackingEventSub5.sms.ToString(), cnt = 1 }, true);
        InviteFriends.TextFriendButtonPressed();
    }

    void MusicTogglePressed(bool status)
    {
        DataPersister.instance._data.music = status;
        // The change record carries both options and takes the current sounds value, so only music
        // changes.
        PersistedDataChangeManager.instance.AddChange(new PersistedDataChangeInfoModifyOptions { _music = status, _sounds = DataPersister.instance._data.sounds });
        
        MusicController.instance.FadeMusic(0f, 0f);

        AudioPlayer.instance.SetGroupEnabled(AudioPlayer.SoundGroup.Music, status);

        // Music restarts only when it is turned on over an existing slot machine. Its theme music
        // plays if the machine is active and has theme music; otherwise the first music plays.
        // With no slot machine, nothing is started here.
        if (status && SlotMachine.instance != null)
        {
            if (SlotMachine.instance._themeConfig != null && SlotMachine.instance.gameObject.activeSelf && SlotMachine.instance._themeConfig._music != null)
            {
                MusicController.instance.PlayMusic(0f, false);
            }
            else
            {
                UiManager.instance.PlayFirstMusic();
            }
        }
        MusicController.instance.FadeMusic(0f, 1f);
        AudioPlayer.instance.SetSoundStatus(1f, status, true);
        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.settings) { sub2 = TrackingEventSub2.music, sub6 = (status ? TrackingEventSub6.on.ToString() : TrackingEventSub6.off.ToString()), cnt = 1 }, true);
    }

	void SoundTogglePressed(bool status)
	{
        DataPersister.instance._data.sounds = status;
        // Mirrors the music handler: the record keeps the current music value and changes only
        // sounds.
        PersistedDataChangeManager.instance.AddChange(new PersistedDataChangeInfoModifyOptions { _music = DataPersister.instance._data.music, _sounds = status });
        AudioPlayer.instance.SetSoundStatus(1f, status, false);
		if (status)
		{
			AudioPlayer.instance.PlaySoundEffect( AudioPlayer.instance._globalAudio._uiButtonClick );
			if( UiManager.instance.GetCurrentGameState() == GameState.Lobby ) //we need this because turning sound on is the only time we had no lobby music playing
                UiManager.instance.PlayFirstMusic();
		}
        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.settings) { sub2 = TrackingEventSub2.sound, sub6 = (status ? TrackingEventSub6.on.ToString() : TrackingEventSub6.off.ToString()), cnt = 1 }, true);
	}

    void NotificationsTogglePressed(bool status)
    {
        PersistedDataLog log = PersistedDataLog.GetLog();
        // Without a log, the choice is not stored, but the tracking event is still uploaded.
        if (log != null)
        {
            log.notifications = status;
        }

        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.settings) { sub2 = TrackingEventSub2.notification, sub6 = (status ? TrackingEventSub6.on.ToString() : TrackingEventSub6.off.ToString()), cnt = 1 }, true);
    }

	#endregion

}
