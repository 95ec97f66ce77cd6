using System;
using Holoville.HOTween;
using Vectrosity;
using UnityEngine.UI;
using UnityEngine;
using System.Text;
using System.Linq;
using System.Collections;
using JsonFx.Json;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Core.Surrogates;
using DG.Tweening.Plugins.Options;

/// <summary>
/// UIManager
/// 
/// The main UI class.  It handles window moving animation, black screen behind windows, and button active status.
/// </summary>
public class UiManager : MonoBehaviour
{
	private const int MAX_LINES_PLAYED_MESSAGES = 3;

	public Canvas _canvas;
	
	// Windows that are available
	public IAPScreen _coinStore;
	public IAPScreen _screenIap;
	public IAPScreen _screenIapProgressiveSale;
	public IAPScreen _screenIapProgressiveSaleValueAdd;
	
	public CongratsScreen _screenCongrats;
	public OptionsScreen _screenOptions;
	public NewVersionAvailableDialog _screenNewVersionAvailableRequired;
	public DeviceGuidConflictDialog _deviceGuidConflictDialog;
	public AgeGateScreen _ageGateScreen;
	
	public Paytable _paytable;
	public VipMainWindow _vipWindow;
	
	public GiftBoxWindow _giftBoxWindow;
	
	public TournamentBetInterstitial _tournamentBetInterstitial;
	public GenericDialog _genericDialog;
	public CloudSyncDialog _cloudSyncDialog;
	
	public TournamentRankingScreen _tournamentRankingScreen;
	public TournamentFacebookIdentityScreen _tournamentFacebookIdentityScreenPrefab;
	public TournamentResultsScreenFCE _tournamentResultsScreen;
	public TournamentHistoryScreen _tournamentHistoryScreen;
	
	public BonusWheelWindow _bonusWheelWindow;
	public BonusWheelPopupWindow _bonusWheelPopupWindow;

	public PromptBonusChestWindow _bonusChestPromptWindow;

	public ReviewScreen _reviewScreen;

	public IncentivizedPushWindow _incentivizedPushWindow;

	// The camera that is ray-traced to get the mouse coordinates for the
	//	UI Manager
	public Camera _cameraUi;

	public MachineSymbolTutorial _machineSymbolTutorial;

	// Animation curvse
	public AnimationCurve _bounceCurve;
	public AnimationCurve _easeInOutCurve;
	public AnimationCurve _easeInCurve;
	public AnimationCurve _easeOutCurve;
	public AnimationCurve _prizeMoveCurve;
	public AnimationCurve _prizeMoveCurveUp;
	public AnimationCurve _prizeScaleCurve;
	public AnimationCurve _prizeTextScaleCurveIn;
	public AnimationCurve _prizeTextScaleCurveOut;
	public AnimationCurve _textComeInCurve;

	public List<tk2dFcButtonWrapper> _uiButtons;
	
	// Slot machine resources.
	public SlotMachine _slotMachine;
	public SlotMachineModel _slotMachineModel;

	// Dynamic UI Component that lives in UIManager.  It handles all the slot
	//	machine UI elements.
	public UiManagerSlotMachine _slotMachineUi;
	public UIComponent _mainScreenMiddle;
	public UIComponent _topBar;
	public UIComponent _mainScreenBottom;

	public Transform _coinFlyTargetBank;
	
	// Variables used in animating all windows
	
	// `black` screen
	public Image _black;
	public Image _white;

	// Common flags
	public bool _changedBetAmount;

	public Dictionary<string, SlotMachineLobbyConfig> _themeConfigs = new Dictionary<string, SlotMachineLobbyConfig>();
	
	// Dynamic Variables
	public bool _inStateTransition;

	public UiState _state;
	public UiState _lastState;
	public UiState _parentState;
	
	public iWindow _currentFullScreenWindow;
	
	public Action _pendingExpManagerStars;

	public static int _facebookConnectedCloudSync = 0; // 1 = login, 2 = load save

	protected static Vector3 _youWonXSize = new Vector3(35f, 35f, 1f);
	
	public Vector3 _lobbyPositionIn = new Vector3(828f, -670f, 100f);
	public Vector3 _lobbyPositionOut = new Vector3(828f, -1920f, 2000f);

	bool _callAfterTransition = false;

	public bool _slotMachineButtonsEnabled = true;

	float _screenRatio;

	private Action _onSlotMachineButtonEnableCallback;

	public static UiManager instance;

	public bool _loaded;

	[HideInInspector]
	public AudioSource _ambientMusic;
	[HideInInspector]
	public bool _ambientMusicStarted;

	public event Action<SlotMachineThemeConfig> _onSlotMachineChanged;
	
	public bool InSlotMachine
	{
		get
		{
			if(_parentState == UiState.SlotMachine  || _state == UiState.SlotMachine)
				return true;
			return false;
		}
	}

	private void Awake()
	{
		_loaded = false;
		
		FC.Debug.Log("UiManager Awake: " + Time.realtimeSinceStartup);
		
		instance = this;
		
		if(LobbyBottomBarUnified.instance != null)
			_mainScreenBottom = LobbyBottomBarUnified.instance._mainScreenBottom;
		
		_topBar = LobbyTopBar.instance._mainScreenTop;
		
		_coinFlyTargetBank = LobbyTopBar.instance._coinBankFlyTarget;

		_screenRatio = 768f / Brain._realScreenHeight;
		
		Brain.instance.GetScreenSize();
		
		SlotMachineLobbyConfig[] gsThemes = GameSettings.instance._themes;
		int gsThemesLen = gsThemes.Length;
		for(int i = 0; i < gsThemesLen; ++i)
		{
			SlotMachineLobbyConfig theme = gsThemes[i];
			string id = theme._id;
			_themeConfigs.Add(id, theme);
		}

		TuningDataManager.instance.AddOnGotTuningDataCallback(this.GotTuningData);
		
		FullScreenWindow._onOtherWindowClosed += OnOtherUiClosed;
		FullScreenWindow._onOtherWindowOpening += OnOtherUiOpen;

		_cameraUi = CameraLocator.instance._ui;

		if(HelperMethods.IsApplicationPlaying())
		{
			_uiButtons = new List<tk2dFcButtonWrapper>();		
			
			for(int i = 0; i < LobbyTopBar.instance._buttons.Length; i++)
				_uiButtons.Add(LobbyTopBar.instance._buttons[i]);
			
			for(int i = 0; i < LobbyBottomBar.instance._buttons.Length; i++)
				_uiButtons.Add(LobbyBottomBar.instance._buttons[i]);
			
			SetUiButtonStatus(false);
		}
	}
	
	private void Start()
	{
		FC.Debug.Log("UiManager Start: " + Time.realtimeSinceStartup);

		if(HelperMethods.IsApplicationPlaying())
		{
			DataPersister.instance.AddOnDataLoadedCallback(this.OnDataLoaded);
		}
		
		SetBlackStatus(false);
	}
	
	private void GotTuningData(TuningData data)
	{
	}

	public void PlayFirstMusic()
	{
		MusicController.instance.Play(AudioPlayer.instance._globalAudio._lobbyMusic, true);
		
		if(AudioPlayer.instance._globalAudio._lobbyAmbience._audioClip != null)
		{
			if(!_ambientMusicStarted || _ambientMusic == null)
			{
				_ambientMusicStarted = true;
				AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._lobbyAmbience, audioSrcCb:delegate(AudioSource aSrc)
				{
					_ambientMusic = aSrc;
				});
			}
		}
	}

	
	private IEnumerator WaitForLoaded()
	{
		SetUiButtonStatus(false);
		
		ShowLobby(true);
		while(!Brain.FullyLoaded)
		{
			yield return 1;
			yield return 1;
		}

		PlayFirstMusic();			
		
		while(FreeGiftManager.instance == null)
		{
			yield return 1;
			yield return 1;
		}
		
		FreeGiftManager.instance.Init();
		FreeGiftManager.instance.AddGotTournamentGiftsCallback(TournamentDataManager.instance.TournamentGiftsReceived);

		StartCoroutine(CheckAndShowPromoAfterDelay());
		
		if (Brain.instance._dtm == null)
		{
			Brain.instance._dtm = new DynamicTuningManager(Brain.instance);
		}
		
		SetUiButtonsToProperStatus();
	}
	
	public bool CanLeaveLobby()
	{
		return true;
	}

	public bool ShouldLoadSlotMachine()
	{
		if(_isDataResetting)
		{
			FC.Debug.Log("ShouldLoadSlotMachine: not loading slot machine because we're reloading data.");
			return false;
		}
		if(GiftBoxWindow.instance != null && GiftBoxWindow.instance._shown)
		{
			FC.Debug.Log("ShouldLoadSlotMachine: not loading slot machine because we're in the gift box window");
			return false;
		}
		if(_state != UiState.Lobby)
		{
			FC.Debug.Log("ShouldLoadSlotMachine: not loading slot machine because we're not in UiState == Lobby. state(" + _state + ")");
			return false;
		}
		return true;
	}

	private SlotMachineLobbyConfig _themeConfigForLobby;
	private bool _loadSlotMachineImmediately;
	private DownloadRequest _currentAssetBundle;

	public void HideLobbyAndLoadSlotMachine(SlotMachineLobbyConfig theme, bool immediately = false)
	{
		// initial check and bail
		if(!ShouldLoadSlotMachine())
			return;
		
		if(_themeConfigForLobby != null && _themeConfigForLobby._id != theme._id)
		{
			if(_themeConfig != null)
			{
				_themeConfig = null;
			}

			if(_currentAssetBundle != null)
			{
				_currentAssetBundle.DoneWithAssetBundle(DownloadRequestSource.SlotMachine);
				_currentAssetBundle = null;
			}
		
			if(_lastSlotMachineResource != null)
			{
				_lastSlotMachineResource = null;
			}
			
			UnloadAssets(0f);
		}
		
		
		UILobby.instance.SetLockStatus(true);
		
		
		
		FC.Debug.Log("loading slot machine: " + Time.realtimeSinceStartup);

		_inStateTransition = true;

		_state = UiState.SlotMachine;
		_parentState = UiState.SlotMachine;
		
		_themeConfigForLobby = theme;
		
		_loadSlotMachineImmediately = immediately;
		
			LobbyTopBar.instance.SetupForSlots(immediately);
			if(theme._Download)
			{
				var cb = new DownloadRequestCallbackGroup();
				cb._successCb = SlotMachineDownloaded;
				cb._assetBundleLoadedCb = LoadSlotMachineAssetBundle;
				DownloadManager.instance.DownloadTheme(theme._id, DownloadRequestSource.SlotMachine, cb);
			}
			else
			{
				if(_themeConfig == null)
				{
					_lastSlotMachineResource = Resources.Load("slot machine - " + theme._id.ToLower()) as GameObject;
					_themeConfig = _lastSlotMachineResource.GetComponent<SlotMachineThemeConfig>();
				}
				LoadSlotMachineAssetBundle(null);
			}
	}
	
	private GameObject _lastSlotMachineResource;
	public SlotMachineThemeConfig _themeConfig;

	private bool SlotMachineDownloaded(DownloadRequest req)
	{
		LoadSlotMachine(req);
		return true;
	}
	
	private void LoadSlotMachine(DownloadRequest req)
	{
		// this was to stop other spins from going on after You've Won x
		if(SlotMachine.instance != null && SlotMachine.instance.enabled == true)
		{
			FC.Debug.Log("not playing slot machine because we already have one enabled");
			return;
		}
		
		if(_themeConfigForLobby == null)
		{
			FC.Debug.LogError("ThemeConfig is null in UiManager.LoadSlotMachine!");
			return;
		}
		bool alreadyDownloaded = false;
		
		if(req == null)
		{
			FC.Debug.LogError("LoadSlotMachine: DownloadRequest is null. this should not happen.");
			return;
		}
		else
		{
			if(req._theme == _themeConfigForLobby._id)
				alreadyDownloaded = true;
		}
		
		if(!alreadyDownloaded)
		{
			FC.Debug.Log("not playing slot machine because we are trying to play " + _themeConfigForLobby._id + " but it isnt downloaded yet");
			return;
		}
				
		req.LoadAssetBundle(DownloadRequestSource.SlotMachine);
	}

	private void LoadSlotMachineAssetBundle(DownloadRequest req)
	{
		if(_parentState != UiState.SlotMachine || _slotMachineUi == null)
			return;
		
		if(req == null && _themeConfigForLobby._Download)
		{
			FC.Debug.Log("LoadSlotMachineAssetBundle: DownloadRequest is null. this should not happen.");
			return;
		}
		
		if(req != null)
		{
			if(req._theme != _themeConfigForLobby._id)
			{
				req.DoneWithAssetBundle(DownloadRequestSource.SlotMachine);
				return;
			}
			
			// this is a normal slot machine
			AssetBundleManager.addBundle(req._assetBundle);
			UnityEngine.Object[] assets = req._assetBundle.LoadAllAssets();
			_themeConfig = ((GameObject)assets[0]).GetComponent<SlotMachineThemeConfig>();
		}
		
		if(_themeConfig == null)
		{
			FC.Debug.LogError("LoadSlotMachineAssetBundle: _themeConfig is null!");
			return;
		}
		
		_slotMachineModel._themeConfig = _themeConfig;
		
		_slotMachineModel.SetupReelsForConfig(_themeConfig._reelConfigId);
		
		_slotMachine.SetupReels();
		
		_slotMachineUi.LoadTheme(_themeConfig);
		
		if (!_slotMachine.enabled || !_slotMachine.gameObject.activeSelf)
		{
			_slotMachine.enabled = true;
			_slotMachine.gameObject.SetActive(true);
		}
		
		
		if(_ambientMusicStarted)
		{
			AudioPlayer.instance.FadeAudioSource(_ambientMusic);
				
			_ambientMusic = null;
			_ambientMusicStarted = false;
		}
		
		if(DataPersister.instance._log.lastSlotMachine != _themeConfig._id && _onSlotMachineChanged != null)
		{
			_onSlotMachineChanged(_themeConfig);
		}
		
		// to keep track which SM was played last
		DataPersister.instance._log.lastSlotMachine = _themeConfig._id;
		
		_slotMachine.SlotMachineIsEntered();
		
		if(_themeConfig._tuningConfig != null)
		{
			_slotMachine._spinResolver.LoadDataNew(_themeConfig);
		}
		
		
		PromoWindow.instance.PotentiallyUpdateSlotMachineConfig(_slotMachine._spinResolver, _themeConfig._id);
		_slotMachine._symbolCollectionManager._model.LoadSymbols(_themeConfig._symbols);
		if(_themeConfig._helpScreenReels != null && _themeConfig._helpScreenReels.Length > 0)
		{
			SlotReelDistance.REELS_WITH_HELP_SYMBOL = _themeConfig._helpScreenReels;
		}
		else
		{
			SlotReelDistance.REELS_WITH_HELP_SYMBOL = new int[] {0, 2, 4};
		}
		// assign anims to the objects
		if(PaylineController.instance._symbolHighlights.Count > 0)
		{
			var model = PaylineController.instance._symbolHighlights[0];
			foreach(Symbol symbol in _themeConfig._symbols)
			{
				if(symbol._anim != null && model != null)
				{
					model._animSprite.Library = symbol._anim;
					model._animSprite.Play("clip");
				}
			}
		}
		
		SymbolPoolManager.CreatePools(_themeConfig);	
		
		for(int i = 0; i < _slotMachine._model._numReels; i++)
		{
			SlotReelDistance r = _slotMachine._reels[i];
			
			r.CreateBonusSymbolAnimation();
			r.CreateTallSymbol();
			r.SeedReelSymbols();
		}
		
		_slotMachine._model._betAmounts = new double[_themeConfig._betAmounts.Length];
	
		for(int i = 0; i < _themeConfig._betAmounts.Length; i++)
		{
			_slotMachine._model._betAmounts[i] = _themeConfig._betAmounts[i];
		}
		
		PaylineController.instance.gameObject.SetActive(true);
		PaylineController.instance.SetupSymbolHighlightSprites();
		
		if(_slotMachine._reelMask == null)
			PaylineController.instance.SetZ();
		else
			PaylineController.instance.SetZ(194f);
		
		PaylineController.instance.Hide();
		
		CreditBalance.instanceLastWin.Reset();
		
		_slotMachine._music = _themeConfig._music;
		
		MusicController.instance.SetSlotMachineRef(_slotMachine);
		
		if(_themeConfig._music != null)
		{
			MusicController.instance.PlayMusic(0f, false);
		}
		else
		{
			if(AudioPlayer.instance._musicAudioSource != null)
				AudioPlayer.instance._musicAudioSource = null;
		}
		
		
		HideLobby(_loadSlotMachineImmediately);
		
		_slotMachineModel.LoadSlotMachine();
		
		
		_currentAssetBundle = req;
	}
	
	// New slot machine button control
	private Action _onMakeAction;

	public void AddOnSlotMachineButtonEnableCallback(Action cb)
	{
		_onSlotMachineButtonEnableCallback = cb;
	}

	public void AddOnMakeActionCallback(Action cb)
	{
		this._onMakeAction += cb;
	}
	
	public void RemoveOnMakeActionCallback(Action cb)
	{
		this._onMakeAction -= cb;
	}

	private IEnumerator CallAfterTransition(Action toCall)
	{
		_callAfterTransition = true;
		
		while(_inStateTransition)
		{
			yield return 1;
		}

		_callAfterTransition = false;
		
		toCall();
	}
	
	public bool CacheSlotMachineButtonClick(Action cb)
	{
		if(_inStateTransition)
		{
			StartCoroutine(CallAfterTransition(cb));
			return true;
		}

		if(_slotMachine.enabled && _slotMachine._loaded && _state == UiState.SlotMachine && !_slotMachineButtonsEnabled)
		{
			FC.Debug.Log("CacheSlotMachineButtonClick: in slot machine while spinning and no other windows are up, caching click via AddOnSlotMachineButtonEnableCallback");
			AddOnSlotMachineButtonEnableCallback(cb);
			SpinReels();
			return true;
		}

		// in a full screen window, buttons aren't clickable anyway, so the click is cached until the last window hides
		if(_state == UiState.FullScreenWindow)
		{
			FC.Debug.Log("CacheSlotMachineButtonClick: in FSW state, caching click via AddLastWindowHidingCallback");
			FullScreenWindow.AddLastWindowHidingCallback(cb);
			return true;
		}

		return false;
	}
	
	public Coroutine ResetData(bool fromOptionsScreen = true, Action doneCb = null)
	{
		return StartCoroutine(ResetDataCor(fromOptionsScreen, doneCb));
	}

	private bool _isDataResetting;

	private IEnumerator ResetDataCor(bool fromOptionsScreen, Action doneCb)
	{
		_isDataResetting = true;
		
		while(!Brain.FullyLoaded)
		{
			yield return 1;
		}
		
		while(_state != UiState.Lobby)
		{
			if(_state == UiState.FullScreenWindow)
			{
				FullScreenWindow.HideAllWindows();
				yield return new WaitForSeconds(3f);
			}
			else
			{
				ShowLobby();
				yield return 1;
			}
			while(_inStateTransition)
			{
				yield return 1;
			}
		}
		
		RemoteSaves.instance.StopAllCoroutines();
		
		if(GiftBoxWindow.instance != null && GiftBoxWindow.instance._shown)
		{
			GiftBoxWindow.instance.Hide();
		}
		
		UILobby.instance.Reset();
		
		IAPManager.instance._unconsumedPurchases = new HashSet<string>();
		
		SetUiButtonStatus(false);

		if(fromOptionsScreen)
		{
			DownloadManager.instance.DeleteDirectory(string.Empty);
			DownloadManager.instance._queue.Clear();
			DownloadManager.instance._downloads.Clear();
			DownloadManager.instance.StopAllCoroutines();
			DownloadManager.instance._currentDownload = null;
			_loaded = false;
			
			DataPersister.instance.SetupNewData();
			DataPersister.instance.OnDataLoaded();
			
			DataPersister.instance.SaveData(true);

			AssetBundleManager.removeAllBundles();
		}

		_state = UiState.Lobby;
		_parentState = UiState.Lobby;
		SetUiButtonStatus(false);
		
		yield return new WaitForSeconds(0.1f);
		
		if(fromOptionsScreen)
		{
			Caching.CleanCache();
		}
		
		SetUiButtonStatus(true);
		
		_state = UiState.Lobby;
		_parentState = UiState.Lobby;
		
		_isDataResetting = false;

		if(doneCb != null)
			doneCb();
	}

	public void SpinReels()
	{
		if(_onMakeAction != null)
		{
			_onMakeAction();
		}
		_slotMachine.SpinReels(true);
	}
	
	public void BetMax()
	{
		_changedBetAmount = true;
		
		_slotMachine.BetMax();
	}
	public void BetIncrease()
	{
		_changedBetAmount = true;
		
		_slotMachine.BetIncrease();
	}
	
	public void BetDecrease()
	{
		_changedBetAmount = true;
		
		_slotMachine.BetDecrease();
	}
	private int _cachedPk = 0;
	
	public void DisplayDynamicTuningWindowCached()
	{
		DisplayDynamicTuningWindow(_cachedPk);
	}
	
	public void DisplayDynamicTuningWindow(int pk = 0)
	{
		if(CacheSlotMachineButtonClick(DisplayDynamicTuningWindowCached))
		{
			_cachedPk = pk;
			return;
		}
		
		if(TryShowingFullscreenWindow())
			PromoWindow.instance.ShowDynamicTuningPromo(pk.ToString());
	}

	public void AddCreditsButton(Transform windowOpenPosition, bool fromOutOfCoins = false)
	{
		FullScreenWindow._sExpandFromPosition = windowOpenPosition;
		IAPScreen._fromOutOfCoins = fromOutOfCoins;
		AddCreditsButton();
	}

	public void AddCreditsButton()
	{
		if(CacheSlotMachineButtonClick(AddCreditsButton))
		{
			return;
		}

		if(TryShowingFullscreenWindow() && !PromoWindow.instance.ShowCoinStoreBundlePromo(ShowIAPScreenInternal))
		{
			ShowIAPScreenInternal();
		}
	}
	
	public void ShowIAPScreen(Transform windowOpenPosition = null, bool fromOutOfCoins = false)
	{
		FullScreenWindow._sExpandFromPosition = windowOpenPosition;
		IAPScreen._fromOutOfCoins = fromOutOfCoins;
		ShowIAPScreenInternal();
	}
	public void ShowIAPScreenInternal()
	{
		if(TryShowingFullscreenWindow())
		{
			if(IAPScreen.instance == null)
			{
				IAPScreen._refer = "lobby";

				if(TuningDataManager.instance == null || !TuningDataManager.instance._tuningDataDownloaded)
				{
					Brain.instance.ShowDownloadingAndErrorDialog(
						DownloadingAndErrorDialog.DialogState.DownloadingTuningData,
						"trying to open coin store without tuning data",
					    null);
					return;
				}
				
				Promo progressiveSale = PromoWindow.instance.GetProgressiveSalePromo();
				Instantiate(_screenIap);
			}
		}
		
	}
	
	private void SetQuitButtonStatus(bool status, float animationTime = 0f)
	{
		status = false;
    }
	
	public void QuitButtonPressed()
	{
		FC.Debug.Log("UiManager.QuitButtonPressed");

		string text = "Quit Lucky Reels Slots?";
		
		instance.ShowGenericDialog("Quit?", text, QuitResponseReturned, "Quit", "Cancel");
	}
	
	private void QuitResponseReturned(bool response)
	{
		if(response)
		{
            Application.Quit();
		}
	}

	// Used by the back button in slot machines
	public void BackButtonPressed()
	{
		if (GoBack())
		{
			return;
		}
		// this is for when you want the back button action to be cached, btw when a pending win could have trigger the newClub
		// as a result of back button action, it is to guarantee newClubScreen show BEFORE leaving slot machine after bigwin.
		if(CacheSlotMachineButtonClick(BackButtonPressed))
		{
			return;
		}
		
		if(_pendingExpManagerStars != null)
		{
			_pendingExpManagerStars();
		}
		if(UiManager.instance._currentFullScreenWindow != null)
		{
			UiManager.instance._currentFullScreenWindow.Hide();
		}
		else
		{
			ShowLobby(true);
		}
	}
	
	public void OptionsButtonPressed()
	{
		if(CacheSlotMachineButtonClick(OptionsButtonPressed))
		{
			return;
		}
		
		if(TryShowingFullscreenWindow())
			Instantiate(_screenOptions);
	}
	
	public void ShowDeviceGuidConflictScreen()
	{
		if(CacheSlotMachineButtonClick(ShowDeviceGuidConflictScreen))
		{
			return;
		}

		if(TryShowingFullscreenWindow())
		{
			if(DeviceGuidConflictDialog.instance == null)
			{
				if(_deviceGuidConflictDialog != null)
				{
					Instantiate(_deviceGuidConflictDialog);
				}
			}
		}
	}

	public void ShowAgeGateScreen()
	{
		if(AgeGateScreen.instance == null)
		{
			Instantiate(_ageGateScreen);
		}
	}
	
	public void ShowVIPMainWindow()
	{
		if(VipMainWindow.instance == null)
		{
			if(CacheSlotMachineButtonClick(ShowVIPMainWindow))
			{
				return;
			}
		
			if(TryShowingFullscreenWindow())
				Instantiate(_vipWindow);
		}
	}
	
	public void ShowPromoPopup(Promo promo)
	{
		if(promo._fullScreenPromoWindowPrefab != null)
		{
			if(CacheSlotMachineButtonClick(delegate{ShowPromoPopup(promo);}))
			{
				return;
			}
			if(TryShowingFullscreenWindow())
				promo.CreateFullScreenPromo();
		}
	}
	
	public void ShowGiftBoxWindow(Transform fromPos = null)
	{
		if(GiftBoxWindow.instance == null)
		{
			if(TryShowingFullscreenWindow())
			{
				GiftBoxWindow gbw = Instantiate(_giftBoxWindow);
				if(fromPos != null)
					gbw._expandFromPosition = fromPos;
			}
		}
	}

	public void ShowPaytable(PaytablePage.Layout startLayout = PaytablePage.Layout.None, int numPageSkips = 0)
	{
		if(Paytable.instance == null)
		{
			if(CacheSlotMachineButtonClick(delegate{ShowPaytable(startLayout, numPageSkips);}))
			{
				return;
			}

			if(_onMakeAction != null)
			{
				_onMakeAction();
			}
			if(TryShowingFullscreenWindow())
			{
				Paytable page = Instantiate(_paytable);
				
				if(startLayout != PaytablePage.Layout.None)
					page.SetPageToLayout(startLayout, numPageSkips);
			}
		}
	}
	
	public void ShowTournamentBetDialog()
	{
		if(TournamentBetInterstitial.instance == null)
		{
			if(CacheSlotMachineButtonClick(ShowTournamentBetDialog))
			{
				return;
			}
		
			if(TryShowingFullscreenWindow())
				Instantiate(_tournamentBetInterstitial);
		}
	}
	
	public void ShowEnteringHelp()
	{
		if(CacheSlotMachineButtonClick(ShowEnteringHelp))
		{
			return;
		}

		if(TournamentDataManager.instance.InTournament())
			return;
		
		if(TryShowingFullscreenWindow() && _machineSymbolTutorial != null)
			Instantiate(_machineSymbolTutorial);
	}
	
	public bool ShowTournamentUi()
	{
		return false;
	}
	
	public void ShowTournamentRankingScreen()
	{
		ShowTournamentRankingScreen(false);
	}
	
	public void ShowTournamentRankingScreen(bool avoidCache)
	{
		if(!avoidCache)
		{
			if(CacheSlotMachineButtonClick(ShowTournamentRankingScreen))
			{
				return;
			}
		}
		
		if(TryShowingFullscreenWindow())
		{
			Instantiate(_tournamentRankingScreen);
		}
	}
	
	public void ShowTournamentFacebookIdentityScreen()
	{
		if(CacheSlotMachineButtonClick(ShowTournamentFacebookIdentityScreen))
		{
			return;
		}
		if(TryShowingFullscreenWindow() && TournamentDataManager.instance.InTournament() && instance._state != UiState.Lobby)
		{
			_tournamentFacebookIdentityScreen = (TournamentFacebookIdentityScreen) Instantiate(_tournamentFacebookIdentityScreenPrefab);
		}
	}
	
	private bool WaitingOnSlotMachine
	{
		get
		{
			return _inStateTransition || (SlotMachine.instance != null && (SlotMachine.instance._inBonusGame || SlotMachine.instance.IsSpinningOrEndOfSpin));
		}
	}
	
	private TournamentFacebookIdentityScreen _tournamentFacebookIdentityScreen;
	public bool ShowTournamentResultsScreen(TournamentUserScore data = null, TrackingEventSub5 trackingData = TrackingEventSub5.none)
	{
#if !UNITY_EDITOR
		if(TournamentResultsScreenFCE.instance != null)
		{
			return false;
		}
#endif
		if(_tournamentFacebookIdentityScreen != null)
		{
			_tournamentFacebookIdentityScreen.Hide();
		}

		if(CacheSlotMachineButtonClick(delegate{ShowTournamentResultsScreen(data, trackingData);}))
		{
			return false;
		}

		if(TryShowingFullscreenWindow())
		{
			Instantiate(_tournamentResultsScreen).SetData(data);
			return true;
		}
		FC.Debug.LogWarning("TRY SHOWING FULLSCREEN WINDOW FAILED FOR TOURNAMENT RESULTS SCREEN");
		return false;
	}
	
	public bool ShowTournamentsUnlockedScreen()
	{
		DataPersister.instance._log.seenTournamentUnlockedDialog = true;
		return true;
	}
	
	public void ShowTournamentHistoryScreen()
	{
		if(CacheSlotMachineButtonClick(ShowTournamentHistoryScreen))
		{
			return;
		}
		
		if(TryShowingFullscreenWindow())
			Instantiate(_tournamentHistoryScreen);
	}
		
	// Use this to show spin wheel, based on either retry or day number
	public void ShowBonusWheelWindow(int dayNumber = 0, bool bonusSpin = false)
	{
		if(BonusWheelWindow._seenPrizeWheelTime + BonusWheelWindow.PRIZE_WHEEL_DISPLAY_TIME < Time.time)
			if(BonusWheelWindow.instance == null)
				if(TryShowingFullscreenWindow())
						if( _currentFullScreenWindow == null)
			{
				BonusWheelWindow.instance = Instantiate(_bonusWheelWindow);
				BonusWheelWindow.instance.SetDayNumber(dayNumber, bonusSpin);
			
			}
	}
	
	public void BlackClicked()
	{
		if(_currentFullScreenWindow != null)
		{
			if(_currentFullScreenWindow.CanCloseFromBlackClick())
			{
				_blackIsClicked = true;
				_currentFullScreenWindow.Hide();
				_blackIsClicked = false;
			}
		}
	}
	
	public void SaleButtonClicked()
	{
		if(PromoWindow.instance != null && PromoWindow.instance.ShouldShowPromo())
		{
			FC.Debug.Log ("sale button clicked - showing promo window");
			PromoWindow.instance.Show();
		}
	}
	
	public void SetPromoButtonText()
	{
	}
	
	public bool AllowOtherWindows()
	{
		if(IsInLobby() || !ExpManager.instance.IsLevelingUp())
		{
			return true;
		}
		
		return false;
	}
	
	public bool TryShowingFullscreenWindow()
	{
		if(_pendingExpManagerStars != null)
		{
			_pendingExpManagerStars();
		}

		if(!AllowOtherWindows())
			return false;

		return true;
	}

	// all instance.GoBack calls should return
	// true if backbutton pressed/action is done vs monkeys canceling other action
	// so that monkeys release the action, else it resets timer forever in GoBack returned true
	// return false will only reset timer for other non-backbutton actions(black button presses) 
	public bool GoBack()
	{
		// checking transitions to watch out for chances to cancel transitions in the future
		if (_inStateTransition)
		{
			FC.Debug.Log("UiManager.GoBack - _inStateTransition");
			return true;
		}

		switch (_state) 
		{
		case UiState.Lobby:
			FC.Debug.Log("UiManager.GoBack - Lobby");

			// Try calling GoBack() on LBBU (new BottomBar)
			if (LobbyBottomBarUnified.BackButtonPressed())
				return true;
			
			// otherwise, just show quit dialog
			instance.QuitButtonPressed();
			return true;

		case UiState.SlotMachine:
			if (_dragging)
			{
				return true;
			}
			
			if(WaitingOnSlotMachine)
			{
				// if TiltDown sequece caused this, for example, trigger normal spin instead of tilt rdown
				SpinReels();
				return true;
			}
		   
		    ShowLobby();
		    return true;

		    
		case UiState.FullScreenWindow:
			FC.Debug.Log("UiManager.GoBack - FullScreenWindow");

			_currentFullScreenWindow.Hide();
			return true;

			default:
				return false;
		}
	}
	
	public void HideLobby(bool immediately = false)
	{
		if(!immediately)
		{
			SetUiButtonStatus(false);
			SetSlotMachineButtonStatus(false);
			
			_inStateTransition = true;
			
			Action lbbHideComplete = null;
			lbbHideComplete = delegate()
			{
				LobbyBottomBar.instance.gameObject.SetActive(false);
				LobbyBottomBar.instance._onHideComplete -= lbbHideComplete;
			};
			LobbyBottomBar.instance._onHideComplete += lbbHideComplete;
			LobbyBottomBar.instance.Hide();
			
			
			if(UILobby.instance == null)
			{
				var targetPos = _mainScreenMiddle._startPosition;
				HOTween.To(_mainScreenMiddle._t, 0.5f, new TweenParms()
					.Prop("localPosition", targetPos)
					.Ease(EaseType.EaseInCubic)
					.OnComplete(delegate {
		                SetUiButtonStatus(true);
		                SetSlotMachineButtonStatus(true);
		                _mainScreenMiddle._go.SetActive(false);
						
						
						_inStateTransition = false;
		            }));
			}
			else
			{
				UILobby.instance.UnloadPages();
				DOTween.To(() => (Vector2)UILobby.instance.rect.offsetMax,
				spinYSizeTweener => UILobby.instance.rect.offsetMax = spinYSizeTweener,
				new Vector2(0f,-_lobbyPositionOut.y), // From offsetMax.y to (-_lobbyPositionOut.y)
				0.5f)
				.SetEase(Ease.InCubic)
				.OnComplete(delegate {
					SetUiButtonStatus(true);
					SetSlotMachineButtonStatus(true);
					
					UILobby.instance.Hide();
					
					if(_mainScreenMiddle != null)
						_mainScreenMiddle._go.SetActive(false);
					_inStateTransition = false;
				});
			}
			
			tk2dFcButtonWrapper buttonBack = LobbyTopBar.instance._backButton;
			if(buttonBack != null)
			{
				buttonBack.Show(true, 0.5f);
				buttonBack.transform.localPosition = new Vector3(buttonBack.transform.localPosition.x, buttonBack.transform.localPosition.y, -1f);
			}
			
			SetQuitButtonStatus(false, 0.5f);
		}
		else
		{
			SetUiButtonStatus(true);
			SetSlotMachineButtonStatus(true);

			SetQuitButtonStatus(false, 0f);
			
			LobbyTopBar.instance._backButton.Show(true, 0f);

			UILobby.instance.Hide();
			
			_mainScreenBottom._go.SetActive(false);
			
			_mainScreenMiddle._go.SetActive(false);
		}
		
		LobbyTopBar.instance.EnableDebugButtons(false);
		
		UnloadAssets(1f);
	}
	
	
	private float _nextUnloadTime;
	
	// THIS MUST KNOW THAT ALL RESOURCES FROM THE SLOT MACHINE THEME CONFIG SHOULD BE UNLOADED!!!!!!!
	// they must be loaded using resources load, however!!!!!
	public void UnloadAssets(float delay = 0f, bool ignoreTimer = true)
	{
		if(ignoreTimer || Time.time >= _nextUnloadTime)
		{
			_nextUnloadTime = Time.time + 3f;
			StartCoroutine(UnloadAssetsCor(delay));
		}
	}
	
	private IEnumerator UnloadAssetsCor(float delay)
	{
		if(delay > 0f)
		{
			yield return new WaitForSeconds(delay);
		}
		
		FC.Debug.Log("UiManager: unloading assets!");
		yield return Resources.UnloadUnusedAssets();
		yield return 1;
		GC.Collect();
	}

	private IEnumerator LoadSlotMachineAtStartup()
	{
		while(_slotMachineUi == null || !Brain.FullyLoaded)
		{
			yield return 1;
		}
	}
	
	public void ShowLobby()
	{
		ShowLobby(false);
	}
	
	// Show the lobby, called after the user presses the back key in a slot machine
	public void ShowLobby(bool immediately)
	{
		if(_slotMachine != null && _slotMachine._model._themeConfig != null)
		{
			if(_slotMachine._model._isFreeSpinning || _slotMachine._model._numFreeSpins > 0)
			{
				return;
			}
		}
		
		if(ExpManager.instance.IsLevelingUp())
		{
			FC.Debug.LogError("Cannot return to the lobby because we are leveling up!");
			return;
		}

		if(!immediately)
		{
			DataPersister.instance.SaveData(true);
			IAPManager.instance.RefreshPurchaseData(null, false);
			TuningDataManager.instance.DownloadTuningData(false);
		}
		
		LobbyTopBar.instance.EnableDebugButtons(true);
		
		LobbyTopBar.instance.SetupForLobby(immediately);
		
		_state = UiState.Lobby;
		_parentState = UiState.Lobby;
		

		if(SlotMachine.instance != null)
		{
			SlotMachine.instance.BeforeDisable();
		}

		if(PaylineController.instance != null)
		{
			PaylineController.instance.Hide();
		}
		
		if(SliderFreeSpins.instance != null && SliderFreeSpins.instance._go.activeInHierarchy)
		{
			SliderFreeSpins.instance.Hide();
		}

		if(UILobby.instance != null)
		{
			UILobby.instance.Show();
		}
		
		
		SetPromoButtonText();
		
		if(!immediately)
		{
			PromoWindow.instance.CheckForPromos(false);
			
			PromoWindow.instance.TryShowingLobbyPopUps(false);
		}
		
		PlayFirstMusic();

		if(!immediately)
		{
			SetSlotMachineButtonStatus(false);
			SetUiButtonStatus(false);
			
			_inStateTransition = true;

			AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._menuSlideClosedOut);
			if(SpewManager.instance != null)
				SpewManager.instance.StartDisabling();
			
			LobbyBottomBar.instance.gameObject.SetActive(true);
			LobbyBottomBar.instance.Show();
			
			LobbyTopBar.instance.RunCollapseAnimation(0.5f);
			LobbyTopBar.instance.UpdateCustomerSupportBadgeCount();
			
			if(UILobby.instance == null)
			{
				HOTween.To(_mainScreenMiddle._t, 0.5f, new TweenParms()
					.Prop("localPosition", _mainScreenMiddle._startPosition)
					.Ease(EaseType.EaseOutCubic)
					.OnComplete(delegate {
			            if(SlotMachine.instance != null)
			            {
			                SlotMachine.instance.enabled = false;
			                SlotMachine.instance.gameObject.SetActive(false);
			            }
						if(FreeGiftManager.instance != null)
							FreeGiftManager.instance.CheckForGifts(false);
						if(SocialNetworkFacebook._loggedIn)
							SocialNetworkFacebook.GetAllRequests(false);
						
						SetUiButtonsToProperStatus();
						
						_inStateTransition = false;
						if(SpewManager.instance != null)
							SpewManager.instance.DisableGameObject();
			        }));
			}
			else
			{
				HOTween.To(UILobby.instance.rect, 0.7f, new TweenParms()
				    .Prop("offsetMax", new Vector2(0f, 0f))
				    .Ease(EaseType.EaseOutCubic)
				    .OnComplete(delegate {
			            if(SlotMachine.instance != null)
			            {
			                SlotMachine.instance.enabled = false;
			                SlotMachine.instance.gameObject.SetActive(false);
			            }
						if(FreeGiftManager.instance != null)
							FreeGiftManager.instance.CheckForGifts(false);
						if(SocialNetworkFacebook._loggedIn)
							SocialNetworkFacebook.GetAllRequests(false);
						
						SetUiButtonsToProperStatus();
						
						_inStateTransition = false;
						UILobby.instance.SetLockStatus(false);
						
						if(SpewManager.instance != null)
							SpewManager.instance.DisableGameObject();
			        }));
			}
			
			LobbyTopBar.instance._backButton.Show(false, 0.5f);
			
			SetQuitButtonStatus(true, 0.5f);
			
			SliderOutOfBoosts.HideAllSliders(true);
			
			TournamentDataManager.instance.LoadTournaments(false);
		}
		else
		{
			if(LobbyBottomBarUnified.instance != null)
			{
				LobbyBottomBarUnified.instance.ShowLobby(0);
			}

			LobbyTopBar.instance.RunCollapseAnimation(0f);
			
			if(UILobby.instance == null)
			{
				_mainScreenMiddle._t.localPosition = _mainScreenMiddle._startPosition;
			}
			else
			{
				UILobby.instance.rect.offsetMax = new Vector2(0f, 0f);
				UILobby.instance.SetLockStatus(false);
			}
			
			if(SlotMachine.instance != null)
			{
				SlotMachine.instance.enabled = false;
				SlotMachine.instance.gameObject.SetActive(false);
			}
			
			if(FreeGiftManager.instance != null)
				FreeGiftManager.instance.CheckForGifts(false);

			if(SocialNetworkFacebook._loggedIn)
				SocialNetworkFacebook.GetAllRequests(false);
			
			SetUiButtonsToProperStatus();
			
			_inStateTransition = false;
			
			SetSlotMachineButtonStatus(false);
			if(SpewManager.instance != null)
				SpewManager.instance.DisableGameObject();

			LobbyTopBar.instance._backButton.Show(false, 0f);
			
			SetQuitButtonStatus(true, 0f);

			SliderOutOfBoosts.HideAllSliders(true);
			
			TournamentDataManager.instance.LoadTournaments(false);
		}

		TournamentDataManager.instance.EndTournament(false);
		
		if(PaylineController.instance != null)
		{
			PaylineController.instance.StopAfterNextAnimFinishes();
		}
		
		SlotReelSymbol.StopAllAnimations();

		RemoteSaves.instance.CheckConnection(null);
		
		if(PromoWindow.instance != null)
		{
			PromoWindow.instance.InitializePromos();
		}
		
		instance.UnloadAssets(2f);
	}
				
	private IEnumerator LoadTournamentsAfterDelay(float delay)
	{
		yield return new WaitForSeconds(delay);
		TournamentDataManager.instance.LoadTournaments(false);
	}
	
	
	public void ShowNewVersionAvailableDialog(bool required = true)
	{
		if(TryShowingFullscreenWindow())
		{
			if(DeviceGuidConflictDialog.instance != null)
			{
				DeviceGuidConflictDialog.instance.Hide(true);
			}
			
			if(NewVersionAvailableDialog.instance != null && NewVersionAvailableDialog.instance.Shown())
				return;
			
			NewVersionAvailableDialog screen = Instantiate(_screenNewVersionAvailableRequired);
			screen._required = required;
		}
	}
	
	public void ShowCollectChestWindow()
	{
		PromptBonusChestWindow window = Instantiate(_bonusChestPromptWindow);
        window.transform.SetParent(_canvas.transform);
	}

	public void ShowFriendInvitedWindow()
	{
		Brain.instance.ShowGenericInfoMessage("Your friend bonus will be upgraded once your friend accepts your invite.",
		                                      null, "OK", "WELL DONE!");
	}

	public void ShowFreeGiftWindow()
	{
		if(CacheSlotMachineButtonClick(ShowFreeGiftWindow))
		{
			return;
		}

		if(GiftBoxWindow.instance == null)
		{
			Instantiate(LobbyBottomBarUnified.instance._giftBoxWindowPrefab);
			GiftBoxWindow.instance._expandFromPosition = LobbyBottomBarUnified.instance._giftBoxTab._t;
		}
	}

	public void ShowMFSWindow()
	{
		if(CacheSlotMachineButtonClick(ShowMFSWindow))
		{
			return;
		}

		if(!SocialNetworkFacebook.AreAllPermissionsGranted(false))
		{
			SocialNetworkFacebook.FacebookLogin(null, null, false);
			return;
		}

		if(MFSWindow.instance == null)
		{
			Instantiate(LobbyBottomBarUnified.instance._friendSelectWindowPrefab);
		}
	}

	public void ShowIncentivizedPushWindow()
	{
		if(TryShowingFullscreenWindow())
			IncentivizedPush.Show(_incentivizedPushWindow);
	}

	public static bool IsInLobby()
	{
		if(instance == null)
			return false;
		
		if(instance._state != UiState.Lobby)
			return false;
		
		if(instance._inStateTransition)
			return false;
		
		if(FullScreenWindow._lastWindowHidingCallback != null)
			return false;

		if(instance._onSlotMachineButtonEnableCallback != null)
			return false;

		if(instance._callAfterTransition)
			return false;

		return true;
	}

	public void ShowGenericDialog(string title, string bodyText, Action<bool> callback = null, string yesButtonText = "Yes", string noButtonText = "No")
	{
		if(GenericDialog.instance == null)
		{
			GenericDialog dialog = Instantiate(_genericDialog);
			dialog.SetData(title, bodyText, callback, yesButtonText, noButtonText);
		}
	}

	public void ShowCloudSyncDialog(string bodyText1, string bodyText2, Action<CloudSyncDialog.CloudSyncData> callback,
	                                string newSaveJson, string newSaveGuid, int newSaveRID, int newSaveVersion)
	{
		var dlg = DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.DownloadingSave);
		if(dlg != null)
		{
			dlg.HideImmediately();
		}
		
		if(CloudSyncDialog.instance == null)
		{
			var dialog = Instantiate(_cloudSyncDialog);
			dialog.SetData(bodyText1, bodyText2, callback, newSaveJson, newSaveGuid, newSaveRID, newSaveVersion);
		}
	}

	public void OnOtherUiOpen(iWindow window)
	{
		if (_parentState == UiState.SlotMachine)
		{
			SetSlotMachineButtonStatus(false);
		}
		
		_lastState = _parentState;
		_state = UiState.FullScreenWindow;
	}
	
	public void UpdateUIButtonStatusToWindow(iWindow window)
	{
		SetUiButtonStatus(false);
	}
	
	public void OnOtherUiClosed()
	{
		if(_parentState == UiState.SlotMachine)
		{
			_onSlotMachineButtonEnableCallback = null;
			SetSlotMachineButtonStatusForSpin(true);
			SetSlotMachineButtonStatus(true);
		}
		
		SetUiButtonsToProperStatus();
			
		_state = _parentState;
	}
	
	public void SetSlotMachineButtonStatusForSpin(bool status)
	{
		_slotMachineButtonsEnabled = status;
		
		if(status)
		{
			if(_onSlotMachineButtonEnableCallback != null)
			{
				var temp = _onSlotMachineButtonEnableCallback;
				_onSlotMachineButtonEnableCallback = null;

				FC.Debug.Log("running callback 1");
				if(!ExpManager.instance.WillLevelUp())
				{
					FC.Debug.Log("running callback 2");
					temp();
				}
			}
		}
		else
		{
			BigWinText.instance.HideBigWinMessage(false);
		}
	}
	
	public void SetSlotMachineButtonStatus(bool status, bool hideBigWinMessage = true)
	{
		if(_slotMachineUi == null)
		{
			return;
		}
		
		if(_slotMachineUi._slotMachineButtonStatus == status)
			return;
		
		_slotMachineUi._slotMachineButtonStatus = status;
		
		for(int i = 0; i < _slotMachineUi._slotMachineButtons.Length; i++)
		{
			tk2dFcButtonWrapper button = _slotMachineUi._slotMachineButtons[i];
			button.Enabled = status;
		}
		
		for(int i = 0; i < _slotMachineUi._reelBgButtons.Length; i++)
		{
			tk2dButton button = _slotMachineUi._reelBgButtons[i];
			button.enabled = status;
		}
		
		if(!status && hideBigWinMessage && !ExpManager.instance.IsLevelingUp())
		{
			BigWinText.instance.HideBigWinMessage(false);
		}
		
		if(status)
		{
			_slotMachine.SpinAgain();
		}
	}
	

	public bool GetUiButtonStatus()
	{
		return _uiButtons[0].enabled;
	}

	public void SetUiButtonStatus(bool status)
	{
		for(int i = 0; i < _uiButtons.Count; i++)
		{
			if(_uiButtons[i] != null)
			{
				_uiButtons[i].Enabled = status;
			}
		}
	}
	
	public void SetUiButtonsToProperStatus()
	{
		bool status = false;
		
		if(_currentFullScreenWindow == null)
		{
			status = true;
		}
		
		if(UILobby.instance == null || !UILobby.instance._loaded)
			status = false;
		
		SetUiButtonStatus(status);
		
		// slot machine buttons
		if(SlotMachine.instance != null && SlotMachine.instance.enabled)
		{
			SetSlotMachineButtonStatus(status);
		}
	}
	

	

	
	private Holoville.HOTween.Tweener _blackTween;
	public bool _blackIsClicked;
	public bool _blackStatus;
	
	public event Action<bool> _onBlackScreenChanged;
	
	public void SetBlackStatus(bool status, 
		bool animated = false, 
		float duration = 2f, 
		float delay = 0f, 
		float alpha = 0.8f)
	{
		// nothing to do
		if(status == _blackStatus)
			return;
		
		_blackStatus = status;
		
		if(_onBlackScreenChanged != null)
		{
			_onBlackScreenChanged(_blackStatus);
		}
		
		// Ended tweeners and removed the on complete function to disable black screen.
		if(_blackTween != null && !_blackTween.destroyed && !_blackTween.isComplete)
		{
			_blackTween.Kill();
		}
		
		Color color;
		
		if(status)
		{
			// if the black screen should be on
			color = new Color(0, 0, 0, alpha);
		}
		else
		{
			color = new Color(0, 0, 0, 0);
		}
		
		// always show the button so another window can be opened underneath it
		if(animated || status)
			HelperMethods.ChangeLayer(_black.gameObject, "svUI");
		
		_black.GetComponent<Button>().interactable = status;
		
		if(animated) 
		{
			if(status) 
			{
				if(!_black.GetComponent<Button>().interactable || !_black.gameObject.activeSelf)
				{
					_black.enabled = true;
					_black.gameObject.SetActive(true);
				}
			}
			
			FC.Debug.Log(Time.realtimeSinceStartup + ": setting black status: " + status);

			_blackTween = HOTween.To(_black, duration, new TweenParms()
				.Prop("color", color)
				.Delay(delay)
				.Ease(EaseType.Linear)
				.OnComplete(p_callbackData => {
					if(!status)
					{
						_black.enabled = false;
						_black.gameObject.SetActive(false);
						HelperMethods.ChangeLayer(_black.gameObject, "svUI");
					}
				}));
		}
		else {
			_black.GetComponent<Button>().interactable = status;
			_black.gameObject.SetActive(status);
			_black.color = color;
		}
	}
	
	public void FadeFromWhite(float time, float delay)
	{
		if(_white == null)
			return;
		
		HOTween.From(_white, time, new TweenParms()
		             .Prop("color", new Color(1,1,1,1))
		             .Delay(delay)
		             .OnStart(delegate(TweenEvent data) { FC.Debug.Log("on start"); _white.gameObject.SetActive(true);})
		             .OnComplete(delegate(TweenEvent data) {
			_white.gameObject.SetActive(false);
		}));
	}

	public void SetTopBarCanGreyOut(bool status = true)
	{
		LobbyTopBar.instance.MoveAboveBlack(!status, true);
	}
	
	public GameState GetCurrentGameState()
	{
		if(SlotMachine.instance != null && SlotMachine.instance.enabled)
			return GameState.SlotMachine;
		
		return GameState.Lobby;
	}
	
	public string GetCurrentGameStateTheme()
	{
		GameState state = GetCurrentGameState();
		
		if(state == GameState.Blackjack)
			return "blackjack";
		
		if(state == GameState.SlotMachine)
			return SlotMachine.instance._themeConfig._id.ToString();
		
		return "lobby";
	}
	
	public void ShowFreeSpinsRemaining(int cnt)
	{
		_slotMachineUi._xPaysY.text = string.Format("{0} free spins remaining.", cnt);
		_slotMachineUi._xPaysY.gameObject.SetActive(true);
		_slotMachineUi._youWonX.gameObject.SetActive(false);
	}
	
	public void ShowTextJackpotLevel()
	{
		_slotMachineUi._xPaysY.gameObject.SetActive(false);
		_slotMachineUi._youWonX.gameObject.SetActive(true);
	}
	public void ShowTextXPaysY(int cnt, string symbolName, double winAmount, int paylineId)
	{
		_slotMachineUi._xPaysY.text = string.Format("{0} x {1} pays {2:N0}.", cnt, symbolName, winAmount);

		_slotMachineUi._xPaysY.gameObject.SetActive(true);
		_slotMachineUi._youWonX.gameObject.SetActive(false);
	}
	
	public void ShowTextXPaylinesWinsY(int numPaylines, double winAmount)
	{
		if(numPaylines == 1) {
			_slotMachineUi._youWonX.text = string.Format("{0} payline wins {1:N0}!", numPaylines, winAmount);
		}
		else
		{
			_slotMachineUi._youWonX.text = string.Format("{0} paylines wins {1:N0}!", numPaylines, winAmount);
		}
		_slotMachineUi._xPaysY.gameObject.SetActive(false);
		_slotMachineUi._youWonX.gameObject.SetActive(true);
	}
	
	public void ShowTextYouWonX(string win)
	{
		_slotMachineUi._youWonX.text = string.Format("You won {0}!", win);
		
		_slotMachineUi._xPaysY.gameObject.SetActive(false);
		_slotMachineUi._youWonX.gameObject.SetActive(true);
	}
	
	public void ShowOutOfCoins()
	{
		Tracking.CompleteObjective(TrackingObjective.SawOutOfMoneyMessage);
		_slotMachineUi._youWonX.text = "You're out of coins. Get more now!";
		
		_slotMachineUi._xPaysY.gameObject.SetActive(false);
		_slotMachineUi._youWonX.gameObject.SetActive(true);
	}
	
	// New Functionality for dialog_spin_outcome
	private int _messageRotator;
	
	public void ShowMessageRotation()
	{
		int msg = _messageRotator % MAX_LINES_PLAYED_MESSAGES;
		_messageRotator++;
		
		switch(msg){
			case 0:
				ShowLinesPlayed();
				break;
			case 1:
				ShowLinesPlayed("Level up to unlock scene!");
				break;
			case 2:
				ShowLinesPlayed("Bigger bets level up faster!");
				break; 
		}
	}
	
	public void ShowLinesPlayed(string otherMsg = null)
	{
		_slotMachineUi._xPaysY.gameObject.SetActive(false);
		_slotMachineUi._youWonX.gameObject.SetActive(true);
		
		if(otherMsg == null) {
			_slotMachineUi._youWonX.text = "Playing 30 lines - Good Luck!";
		} else {
			_slotMachineUi._youWonX.text = otherMsg;
		}
	}

	public void SetBetPlusGrey(bool isGrey)
	{
		// very weird that "Interactable" caps works, but "interactable" does not
		_slotMachineUi._betPlus.Interactable = !isGrey;
		
		if(_slotMachineUi._betPlusFX != null)
			_slotMachineUi._betPlusFX.SetActive(!isGrey);
		
		if(_slotMachineUi._betMaxFX != null)
			_slotMachineUi._betMaxFX.SetActive(!isGrey);
	}
	
	public void SetBetMinusGrey(bool isGrey)
	{
		_slotMachineUi._betMinus.Interactable = !isGrey;
	}
	
	public void GenericMoveTransformInArc(Transform prize, Vector3 endPos, float totalTime, float arcAmount = 250f, Action onDoneCb = null)
	{
		StartCoroutine(GenericMoveTransformInArcCor(prize, endPos, totalTime, arcAmount, onDoneCb));
	}
	
	private IEnumerator GenericMoveTransformInArcCor(Transform prize, Vector3 endPos, float totalTime, float arcAmount, Action onDoneCb)
	{
		Vector3 startPos = prize.position;
		float time = 0f;
		
		startPos.z = Mathf.Min(endPos.z, startPos.z) - 100f;
		endPos.z = startPos.z;
		
		prize.position = startPos;
		
		Vector3 diff = (endPos - startPos).normalized;
		Vector3 upVec = Vector3.Cross(diff, Vector3.forward) * arcAmount;
		upVec.z = 0f;
		
		while(true)
		{
			yield return 1;
	        time += Time.deltaTime;
	        float t = time / totalTime;
	        
			
			prize.position = Vector3.Lerp(startPos, endPos, _prizeMoveCurve.Evaluate(t)) + Vector3.Lerp(Vector3.zero, upVec, _prizeMoveCurveUp.Evaluate(t));
			
			if(t >= 1.0f)	
				break;
		}
		
		if(onDoneCb != null)
			onDoneCb();
	}
	
	public void ResetDataAndLoadSave(string json, string newGuid, int expectedRandomId)
	{
		StartCoroutine(ResetDataAndLoadSaveCor(json, newGuid, expectedRandomId));
	}
	
	private IEnumerator ResetDataAndLoadSaveCor(string json, string newGuid, int expectedRandomId)
	{
		yield return ResetData(false, delegate(){
			
			SetUiButtonStatus(false);
			
			DataPersister.instance.ReplaceDataWithDownloadedSave(json, newGuid, expectedRandomId,
			      delegate(){
					var dlg = DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.DownloadingSave);
					if(dlg != null)
					{
						dlg.HideImmediately();
					}
					
					ShowLobby(true);
					
					_getNewestSave = false;
				});
		});
	}

	public bool _getNewestSave;

	private IEnumerator WaitForLobbyToReloadSaveCor(string guid)
	{
		FC.Debug.Log("WaitForLobbyToReloadSaveCor start");
		while(_state != UiState.Lobby || _inStateTransition)
		{
			var dialogInst = DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.DownloadingSave);
			if(_state == UiState.FullScreenWindow && dialogInst != null)
			{
				FC.Debug.Log("WaitForLobbyToReloadSaveCor breaking out because we're looking at the downloading stuff dialog");
				break;
			}
			
			yield return 1;
		}
		
		FC.Debug.Log("WaitForLobbyToReloadSaveCor reloading save now");

		SetUiButtonStatus(false);
		
		yield return new WaitForSeconds(0.25f);
		
		GotExistingGuidSoShowDialogAndDownloadExistingSave(guid, false);
	}
	
	public void GotExistingGuidSoShowDialogAndDownloadExistingSave(string guid, bool autoLoadSave)
	{
		_getNewestSave = true;
		
		if(!autoLoadSave)
		{
			var dialogInst = DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.DownloadingSave);

			if(_state == UiState.FullScreenWindow && dialogInst != null)
			{
				FC.Debug.Log("GotExistingGuid but Downloading save dialog already exists.  Returning!");
				return;
			}

			if(_state != UiState.Lobby || _inStateTransition)
			{
				_getNewestSave = true;
				StartCoroutine(WaitForLobbyToReloadSaveCor(guid));
				return;
			}
		}
		
		Action<int> progressCb = null;
		
		if(CloudSyncDialog.instance == null)
			Brain.instance.ShowDownloadingAndErrorDialog(DownloadingAndErrorDialog.DialogState.DownloadingSave, "downloading save");
				
		FC.Debug.Log("@@@@@@@@@@@@@@@@@@@@@@@@@ downloading our existing save");
		RemoteSaves.instance.GetSave(guid, progressCb,
			delegate(string json, int expectedRandomId)
			{
				FC.Debug.Log("@@@@@@@@@@@@@@@@@@@@@@@@@@@@@@ download save done: " + autoLoadSave);
				
				// immediately load it and use it
				if(autoLoadSave)
				{
					DataPersister.instance.ReplaceDataWithDownloadedSave(json, guid, expectedRandomId,
					  delegate(){
						var dlg = DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.DownloadingSave);
						if(dlg != null)
						{
							dlg.HideImmediately();
						}
						
						ShowLobby(true);
						_getNewestSave = false;
						
					});
					return;
				}
				else
				{
					if(_facebookConnectedCloudSync == 2)
					{
						PersistedData remoteData = null;
						try
						{
							remoteData = JsonReader.Deserialize<PersistedData>(json);
						}
						catch(Exception e)
						{
							remoteData = null;
							FC.Debug.LogError("LoadNewData fail! failed parsing json: JsonFx exception: " + e.Message + ", " + json);
						}
						
						if(remoteData != null)
						{
							var ourData = string.Format("Last Played: {0}\nLevel: {1}\nCoins: {2}", DataPersister.instance._data.updateDate.ToString("MMMM dd, yyyy"), DataPersister.instance._data.xpLevel,
								DataPersister.instance._data.numCoins.ToString("N0"));
							var theirData = string.Format("Last Played: {0}\nLevel: {1}\nCoins: {2}", remoteData.updateDate.ToString("MMMM dd, yyyy"), remoteData.xpLevel,
								remoteData.numCoins.ToString("N0"));
							
							instance.ShowCloudSyncDialog(ourData, theirData, LoadSaveCallback, json, guid, expectedRandomId, remoteData.versionNumber);
						}
						var dlg = DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.DownloadingSave);
						if(dlg != null)
						{
							dlg.HideImmediately();
						}
					}
					else
					{
						Brain.instance.ShowDownloadingAndErrorDialog(DownloadingAndErrorDialog.DialogState.DownloadedSaveReadyToLoad,
						                                             GetCloudSyncSaveInfoString("loading save"),
						                                             delegate() {
							ResetDataAndLoadSave(json, guid, expectedRandomId);
						});
					}
				}
				
				_facebookConnectedCloudSync = 0;
			});
	}
	
	private void LoadSaveCallback(CloudSyncDialog.CloudSyncData data)
	{
		if(data.p1)
		{
			StartCoroutine(ResetDataAndLoadSaveCor(data.newSaveJson, data.newSaveGuid, data.newSaveRid));
		}
		else
		{
			_getNewestSave = false;
			DataPersister.instance._data.versionNumber = data.newSaveVersion;
			DataPersister.instance.WriteData(true, true);
		}
	}
		
	public string GetCloudSyncSaveInfoString(string txt)
	{
		var sb = new StringBuilder();
		if(sb == null)
		{
			FC.Debug.LogError("SB is null in GetCloudSyncSaveInfoString!");
			return("Bad info");
		}
		sb.Append(txt + ": ");
		var data = Brain.instance._pd;
		sb.AppendFormat(" daysPlayedInARow({0})", data.daysPlayedInARow);
		
		return (sb.ToString());
	}
	
	private void OnDataLoaded(PersistedData d)
	{
		FC.Debug.Log("UiManager.OnDataLoaded is called; _loaded = " + _loaded);
		if(_loaded)
			return;
		
		_themeConfig = null;
		
		if(d.xpLevel <= 3 && SliderOutOfBoosts.instanceMatchTutorial == null)
		{
			StartCoroutine(GameLoadingManager.instance.LoadEducationSliders());
		}
		
		AudioPlayer.instance.SetSoundStatus(1f, d.sounds, false);
		AudioPlayer.instance.SetSoundStatus(1f, d.music, true);
		
		if(string.IsNullOrEmpty(d.guid))
		{
			FC.Debug.Log("guid is null so fetching a new one");
			RemoteSaves.instance.GetNewGuid(delegate(GuidResponse obj) {
				d.guid = obj.guid;
				FC.Debug.Log("got new guid(" + d.guid + ")");
				HelperMethods.LaunchedGameAndGuidHasBeenSet(d.guid);
			});
		}
		else
		{
			HelperMethods.LaunchedGameAndGuidHasBeenSet(d.guid);
		}
		
		_loaded = true;
		
		StartCoroutine(WaitForLoaded());
	}
	private IEnumerator CheckAndShowPromoAfterDelay()
	{
		PromoWindow.instance.CheckForPromos(false);
		yield return new WaitForSeconds(2f);
		PromoWindow.instance.TryShowingLobbyPopUps(false);
	}
	
#region Reel Dragging
	public void SetupReelDragHandler()
	{
		foreach(tk2dButton t in _slotMachine._uiManagerSlotMachine._reelBgButtons)
		{
			t.ButtonAutoFireEvent += DraggedReel;
			t.ButtonUpEvent += StoppedDrag;
			t.ButtonDownEvent += StartedDrag;
		}
	}
	
	public void RemoveDragHandler()
	{
		foreach(tk2dButton t in _slotMachine._uiManagerSlotMachine._reelBgButtons)
		{
			t.ButtonAutoFireEvent -= DraggedReel;
			t.ButtonUpEvent -= StoppedDrag;
			t.ButtonDownEvent -= StartedDrag;
		}
	}
	
	private float _reelDragDistance;
	private float _maxReelDragDistance = 300f;
	private float _startTime;
	private bool _dragging = false;
	private void StartedDrag(tk2dButton source)
	{
		if(_slotMachineButtonsEnabled && !_dragging)
		{			
			_dragging = true;
			_reelDragDistance = 0;
			_startTime = Time.time;
			_slotMachine.ResetSymbolsAndPaylineForSpin();
			_slotMachine._spinLockout += _slotMachine._reels.Count;
		}
	}
	
	private void StoppedDrag(tk2dButton source)
	{
		if(_dragging)
		{
			_dragging = false;
			float time = Time.time - _startTime;
			float dragVelocity = _reelDragDistance / time;
					
			if(Mathf.Abs(_reelDragDistance) >= 30f && Mathf.Abs(dragVelocity) >= 0f && _slotMachineButtonsEnabled)
			{
				_slotMachine._spinLockout -= _slotMachine._reels.Count;
				_slotMachine.SetAutoSpin(false);
				SpinReels();
			}			
			else if(!_slotMachine._isWaitingToSpinFromLockout)
			{
				foreach(SlotReelDistance reel in _slotMachine._reels)
					reel.DragReelStop();
			}
			else
			{
				_slotMachine._spinLockout -= _slotMachine._reels.Count;
			}
		}
	}
	
	private void DraggedReel(tk2dButton source)
	{
		if(_dragging)
		{
			float deltaY = Mathf.Abs(source._touch.deltaPosition.y * _screenRatio);
			
			_reelDragDistance += deltaY;
			
			if(_reelDragDistance <= _maxReelDragDistance)
			{
				foreach(SlotReelDistance reel in _slotMachine._reels)
				{
					reel.DragReel(deltaY);
				}
			}
		}
	}
#endregion
	
	public void ShowReview()
	{
		string title = "Like Lucky Reels Slots?";
		string message = "Leave us a 5-star review!";
		bool showThankYouIfGreaterThanThreeStars = false;
		EtceteraAndroid.askForReviewNow (title, message, showThankYouIfGreaterThanThreeStars);
	}

	private IEnumerator AskForReviewIncentCor(float delay)
	{
		yield return new WaitForSeconds(delay);
		AskForReviewImmediately();
	}
	
	private void AskForReviewImmediately()
	{
		if(!ReviewScreen.ShouldShowReviewScreen())
			return;

		if(_reviewScreen != null)
		{
			if(TryShowingFullscreenWindow() && ReviewScreen.ShouldShowReviewScreen())
				Instantiate(_reviewScreen);
		}
		else
		{
			FC.Debug.LogError("Review screen prefab not linked.");
		}
	}
	
	public void AskForReview(float delay = 0f)
	{
		if(delay == 0f)
		{
			AskForReviewImmediately();
		}
		else
		{
			StartCoroutine(AskForReviewIncentCor(delay));
		}
	}
	
	public System.Collections.IEnumerator RunAfterDelay(Action cb, float secondsDelay)
	{
		yield return new WaitForSeconds(secondsDelay);
		
		if(cb != null)
			cb();
		else
			FC.Debug.LogError("UiManager.RunAfterDelay: you are trying to run null action");
	}
	
    public static string GetFirstTheme()
	{
		// in case we want to start introductory tutorial dependent on tournament, this is where we want to be
		return GameSettings.instance._themes[0]._id;
	}

	public static SlotMachineLobbyConfig GetThemeLobbyConfig(string themeId)
	{
		SlotMachineLobbyConfig ret = null;
		if(instance._themeConfigs.TryGetValue(themeId, out ret))
		{
			return ret;
		}

		return null;
	}
}
