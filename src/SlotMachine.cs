using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using Prime31;
using tk2dRuntime.TileMap;
using System.Diagnostics;

public class SlotMachine : MonoBehaviour {

	// page animations default time (Current Reveal time to show a line on Payout)
	public const float DEFAULT_PAYLINE_ANIM_TIME = 1.25f;
	public const float _DEFAULT_REEL_PADDING = 11f;
	/// <summary>
	/// Delay before an automatic re-spin after a spin that paid nothing, and the delay used by
	/// SpinAgain.
	/// </summary>
	public const float _noWinAutoSpinDelay = 0.5f;
	public const float _defaultSpinDelay = 0.5f;
	public const float _winAutoSpinDelay = 2.5f;
	public const float _bigWinSpinDelay = 2.5f;
	/// <summary>
	/// Static, so it is shared by every machine; ReelsHaveStoppedCor multiplies it by the payline
	/// pulse count to get the wait before re-spinning after a win, e.g. 3 pulses × 1.25 s = 3.75 s.
	/// </summary>
	public static float _PAYLINE_ANIM_TIME = 1.25f;

	public SlotReelDistance _reelPrefab;
	public SlotReelSymbol _symbolPrefab;

	public List<ReelsPosition> _reelPositions;
	/// <summary>
	/// When positive, SpinReelsRoutine waits this many seconds after launching each reel, so the
	/// reels start one after another instead of in the same frame.
	/// </summary>
	public float _DELAY_BETWEEN_REELS_TO_START_SPIN;
	public float _BOUNCE_BACK_PERCENTAGE_OF_SYMBOL_HEIGHT;
	public float _BOUNCE_BACK_TIME_SECONDS;
	public float _BOUNCE_BACK_TIME_SECONDS_SUDDEN_STOP;

	/// <summary>
	/// The first reel spins for _TIME_BEFORE_FIRST_REEL_STOPS, and the rest of this total is split
	/// into five equal steps, one per later reel. For example, total 3 and first 1 give a step of
	/// 0.4, so reels stop at 1, 1.4, 1.8, 2.2 and 2.6 s. The divisor stays 5 whatever the reel
	/// count.
	/// </summary>
	public float _REEL_TOTAL_SPIN_TIME;
	public float _TIME_BEFORE_FIRST_REEL_STOPS;
	public float _TIME_FOR_SUDDEN_STOP = 0.5f;
	public int _REEL_SPEED_SUDDEN_STOP_TUNER;
	public bool _DO_SUSPENSE_EVERY_TIME = false;
	public AnimationCurve _DISTANCE_ALGO_EASE;
	public AnimationCurve[] _DISTANCE_ALGO_EASE_PER_REEL;
	public AnimationCurve[] _DISTANCE_ALGO_EASE_PER_REEL_SUSPENSE;
	public float[] _SUSPENSE_REEL_MULTIPLIER = { 1f, 1f, 1.5f, 2f, 3f };
	/// <summary>
	/// Divided by _REEL_TOTAL_SPIN_TIME to get symbols per second; each reel passes spin time ×
	/// that many symbols. For example, 50 / 2.5 = 20 per second, so a reel spinning 1.5 s passes 30
	/// symbols.
	/// </summary>
	public int _DISTANCE_ALGO_REEL_SPEED_TUNER = 50;

	public float _REEL_PADDING;
	public float _REEL_SYMBOL_PADDING;

	public GameObject _themeSpecificUIObject;

	public MiniGameBase _pachinkoGamePrefab;

	public FCMusicClip _music;
	public AudioSource _reelSpinSound;

	[HideInInspector]
	public float _expandingAnimationDelay = 0f;
	[HideInInspector]
	public float _processingDelay = 0f;

	public bool _shouldUseScrollingReelBg;
	public ScrollingSprite _reelBgPrefab;

	public ReelMask _reelMask;

	public Transform _reelsHolder;

	public Transform _t;
	public float _symbolWidth = 170;
	public float _symbolHeight = 160;

	public GameObject _go;

	public UiManagerSlotMachine _uiManagerSlotMachine;
	public tk2dTextMesh _debugText;

	public bool _createReels;

	public bool _doThousandSpinSimulations = false;
	public int _numberOfSimulations;
	public bool _debugSpinCurve;

	/// <summary>
	/// Reset when the machine is entered, and sent then reset when the machine is disabled or the
	/// game pauses.
	/// </summary>
	public SpinTracking _spinTracking = new SpinTracking();
	/// <summary>
	/// While _active is set, the bet buttons only show the no-bet-change slider, free-spin handling
	/// leaves the bet buttons as they are, and HideExpandedAnimations keeps the last reel's
	/// animations once _spinsDone is nonzero.
	/// </summary>
	public FrenzyModeState _frenzyModeState = new FrenzyModeState();
	[HideInInspector]
	public List<SlotReelDistance> _reels = new List<SlotReelDistance>();
	/// <summary>
	/// All five reel views made in CreateReelsAndSymbols; inactive ones stay pooled, and stop
	/// callbacks are attached to every pooled reel, not only the active ones.
	/// </summary>
	List<SlotReelDistance> _reelsPool = new List<SlotReelDistance>();
	[HideInInspector]
	public SlotMachineSpinResolverModel _spinResolver; // for 1000 spinner debug infos
	public static int _numSymbols = 0;
	/// <summary>
	/// Captured from reel 0, row 0 on the first LoadSlotMachine and reapplied to recorded positions
	/// on later loads; static, so shared across instances.
	/// </summary>
	public static float _symbolZ1;
	public static float _symbolZ2;

	public SymbolCollectionManager _symbolCollectionManager;

	public event Action<int> OnBonusFreeSpinsGiven;
	public event Action OnBonusFreeSpinsExit;

	public event Action<List<PaylineResult>> OnBeforeSpinResultCalculation;
	public event Action<List<PaylineResult>, SpinResultSummary> OnPostProcessSpinResults;
	public event Action<List<PaylineResult>, SpinResultSummary> OnAfterSpinResultCalculation;

	/// <summary>
	/// Lets a theme veto a mini-game; with several subscribers only the last one's return value
	/// counts.
	/// </summary>
	public event Func<bool> ShouldStartMinigame;
	public event Action<int> OnStartFreeSpins;
	/// <summary>
	/// Awaited as a coroutine when free spins are first awarded; with several subscribers only the
	/// last returned enumerator is run.
	/// </summary>
	public event Func<int,IEnumerator> OnStartFreeSpinsBlocking;
	public event Action<double> OnEndFreeSpins;
	public event Action<double> OnAfterFreeSpinsSummary;
	
	public event Action OnResetForSpin;
	public event Action OnSpinStart;
	public event Action<int> OnReelBounceBack;
	public event Action<int> OnReelStop;
	public event Action<int> OnReelStopLate;
	public event Action OnReelsStopped;
	/// <summary>
	/// Awaited right after OnReelsStopped, before any results are processed; with several
	/// subscribers only the last returned enumerator runs.
	/// </summary>
	public event Func<IEnumerator> OnReelsStopBlocking;
	public event Action OnPayout;
	/// <summary>
	/// Idle outside a spin, HandlingResults during end-of-spin work, MinigGame while a bonus game
	/// runs, FreeSpinsSummary while the free-spin total is shown.
	/// </summary>
	public State _state { get; private set; }
	public event Action OnBeforeDisable;
	public event Action OnEarlyLoad;
	public event Action OnLoad;

	/// <summary>
	/// True while SpinReelsRoutine waits for _spinLockout to fall to zero; SpinReels refuses new
	/// spin presses meanwhile.
	/// </summary>
	public bool _isWaitingToSpinFromLockout = false;
	
	// this one is needed for anywhere with a custom control scheme
	public bool _isSpinning = false,_isHandlingEndOfSpin = false;
	/// <summary>
	/// Guards StopReels so a second stop request is ignored; cleared when the next spin starts.
	/// </summary>
	public bool _isStopping = false;
	/// <summary>
	/// True while SpinReelsRoutine is launching reels. A stop requested in that window only sets
	/// _shouldStopAfterStart, and the routine performs the stop once every reel is launched.
	/// </summary>
	public bool _isStarting = false;
	public bool _shouldStopAfterStart = false;
	
	public int _numReelsSpinning = 0; // these are reels that aren't bounced
	public bool _isAutoSpinning = false;
	/// <summary>
	/// A player quick stop blocks automatic re-spins in ShouldSpinAgain unless _forcedQuickStop is
	/// also set; both are cleared at each spin start.
	/// </summary>
	public bool _didQuickStop = false;
	public bool _forcedQuickStop = false;
	public bool _editReelMode = false; // for editing the reel positions

	public SlotMachineThemeConfig _themeConfig {
		get { return _model._themeConfig; }
	}
	
	public string _id {
		get { return _model._id; }
	}
	public SlotMachineModel _model {
		get; set;
	}

	#region === Symbol Tallying
	public int _scatterWinCount { get { return _model._scatterWinCount; } }
	#endregion
	/// <summary>
	/// Set during reel launch once enough scatters or bonus symbols have landed on earlier reels;
	/// later reels then get much longer spin times.
	/// </summary>
	public bool _addSuspense { get; private set; }
	
	// === Free spins data ===
	public int _bonusGameNumFreeSpins = 0;
	/// <summary>
	/// Free-spin state: _bonusGameFreeSpinsDone counts spins that were not paid for, and
	/// _totalFreeSpins counts spins made while the model is free spinning, reset in
	/// ActivateFreeSpinMode.
	/// </summary>
	public int _bonusGameFreeSpins;
	public int _bonusGameFreeSpinsDone = 0;
	/// <summary>
	/// Set when free spins are first awarded and cleared by ActivateFreeSpinMode. While set,
	/// regular win messages and credit payouts are held back and ShouldSpinAgain always allows the
	/// next spin.
	/// </summary>
	private bool _startFreeSpinning = false;
	public int _totalFreeSpins = 0;
	/// <summary>
	/// Auto-spin setting saved when free spins start, because ActivateFreeSpinMode forces auto spin
	/// on; OnFreeSpinningDone puts it back.
	/// </summary>
	public bool _wasAutoSpinning;
	public SymbolValue _suspenseSymbol;
	public bool _suspenseWin = false;
	/// <summary>
	/// Index of the first reel at which the scatter or bonus count reached its win threshold during
	/// launch, or -1 when neither did.
	/// </summary>
	public int _finalSuspenseSymbolReel;
	public float _spinStartTime;
	
	public double _lastFreeSpinPayout = 0;
	public int _prevNumFreeSpins; // num free spins at the start of the turn
	// =========================
	
	// === Free spins effect === 
	public Transform _freeSpinEffectPrefab;
	/// <summary>
	/// At most one free-spin effect exists; TryCreateFreeSpinsEffect only creates it when none
	/// exists and OnFreeSpinningDone destroys it.
	/// </summary>
	private Transform _currentFreeSpinEffect;
	// =========================
	
	// === Spin results ===
	public SpinResultSummary _lastSpinResultSummary;
	/// <summary>
	/// Unlike _lastSpinResultSummary, this is only replaced by spins whose total payout is above
	/// zero, so it holds the most recent winning spin.
	/// </summary>
	public SpinResultSummary _lastWinResultSummary;
	public List<PaylineResult> _lastPaylineResults;
	public double _bonusGameWinnings = 0;
	// ====================
	
	public GameObject _noBetCollider;

	// === DELEGATES ===
	public System.Func<bool> ShouldPlayWinAccents;
	public System.Func<bool> ShouldPlayFreeSpinsWinAccent;
	public System.Func<bool> ShouldPlayBonusGameWinAccent;
	public System.Func<bool> ShouldPlayDefaultSymbolStopSounds;
	public System.Func<bool> ShouldPlayWinLineWhooshSound;
	public System.Func<bool> ShouldUseDefaultFreeSpinsEffect;
	public Action<MiniGameBase,TreasurePrize> OnEndMinigame;
	public Action<int> OnReelSuspense;

	// ===============

	[HideInInspector]
	public bool _stoppedAnimatingSymbols = false;
	public SliderOutOfBoosts _sliderFreeSpin;
	public SliderOutOfBoosts _sliderNoBetChange;
	
	public bool _doneFreeSpinning = false;
	private int _symbolLayer;
	/// <summary>
	/// Counter, not a flag: any positive value holds a started spin in SpinReelsRoutine after the
	/// bet is paid and before the board is generated. LoadSlotMachine resets it to zero.
	/// </summary>
	public int _spinLockout = 0;
	/// <summary>
	/// Indexed [reel, row]. This one holds world positions of the visible symbols;
	/// _allSymbolPositions holds local positions of every symbol holder on the reel.
	/// </summary>
	public Vector3[,] _symbolPositions;
	public Vector3[,] _allSymbolPositions;

	public Transform _baseUiZTransform;
	public float _baseUiZ;
	
	public bool _loaded = false;
	/// <summary>
	/// True while ReelsHaveStoppedCor waits for the coin loop to end; a spin press in that window
	/// clears it, which ends the wait without starting a spin.
	/// </summary>
	bool _waitingForUserInput = false;
	public AudioSource _suspenseAudioSource;
	Transform _spewCoinsTransform;

	public TextBoxProxy _autospinLabel;
	
	[HideInInspector]
	public TripleJackpotSymbolEffect _tripleJackpotEffect;

	int _bonusSymbolNumber;
	
	public static SlotMachine instance;
	public RegularWinMessages _regularWinMessagesPrefab;
	RegularWinMessages _regularWinMessages;

	bool _isBigWinSoundActive = false;

	/// <summary>
	/// Set when winning symbols were moved to another layer or depth. ResetSymbolsAndPaylineForSpin
	/// and BeforeDisable undo that only when it is set, then clear it.
	/// </summary>
	bool _symbolTagChanged = false;
	int _symbolHighlightCounter;
	public BigWinTextSkin _genericBigWin;
	
	/// <summary>
	/// Starts as "Lobby", so the first machine entered always differs from it and sends a
	/// change_machine event.
	/// </summary>
	string _lastThemeId = "Lobby";
	/// <summary>
	/// Set by ShowBigWin or ShowBigWin5InARow and cleared at the start of the next end-of-spin;
	/// while set, ShouldSpinAgain refuses to re-spin.
	/// </summary>
	public bool _gotBigWin;

	/// <summary>
	/// Removing before adding stops repeated calls with the same callback from subscribing it
	/// twice. If free spins are already pending, the callback also runs at once with their count,
	/// so a late subscriber still sees them.
	/// </summary>
	public void AddStartFreeSpinsCallback(Action<int> callback) {
		if(callback != null) {
			OnStartFreeSpins -= callback;
			OnStartFreeSpins += callback;
			if(_model._numFreeSpins > 0) {
				callback(_model._numFreeSpins);
			}
		}
	}

	/// <summary>
	/// Runs once per instance. It sets the static instance, registers this machine with Brain and
	/// UiManager, and creates the model. The model must exist before CreateReelsAndSymbols, because
	/// each reel binds to an entry of the model's reel pool.
	/// </summary>
	void Awake(){
		instance = this;
		
		_go = this.gameObject;

		Brain.instance._slotMachine = this;
		_model = new SlotMachineModel(Brain.instance, this);
		_symbolCollectionManager._model._slotMachineModel = _model;
		_spinResolver = _model._spinResolver;
		
		_loaded = false;
		_isHandlingEndOfSpin = false;
		_isSpinning = false;
		_state = State.Idle;

		if(_debugText != null)
		{
			_debugText.gameObject.SetActive(false);
		}

		_symbolLayer = Layers.symbolsLayer;
		_sliderFreeSpin = SliderOutOfBoosts.instanceFreeSpin;
		_sliderNoBetChange = SliderOutOfBoosts.instanceNoBetChange;
		UiManager.instance._slotMachine = this;
		UiManager.instance._slotMachineModel = _model;
		UiManager.instance._slotMachineUi = _uiManagerSlotMachine;

		CreateReelsAndSymbols();
		
		// Big-win sound callbacks feed _isBigWinSoundActive; the finish callback can start the
		// next automatic spin.
		BigWinText.instance.OnBigWinSoundStarted += EvtBigWinSoundStarted;
		BigWinText.instance.OnBigWinSoundFinished += EvtBigWinSoundFinished;
	}

	/// <summary>
	/// Hides the machine right after setup, so it stays inactive until other code enables it. The
	/// spin button transform is cached as the source point for coin spews.
	/// </summary>
	void Start(){
		enabled = false;
		gameObject.SetActive(false);
		_spewCoinsTransform = _uiManagerSlotMachine._spinButton.transform;

		CreateRegularWinMessages();
	}
	
	// Create reels and symbols prefabs
	void CreateReelsAndSymbols() {
		FC.Debug.Log("Creating reels & Symbols");
		for(int j=0;j<5;j++){
			if(_reelPrefab != null){
				SlotReelDistance reel_ = Instantiate(_reelPrefab) as SlotReelDistance;
				_reelsPool.Add(reel_);
				reel_._t.parent = _reelsHolder;
				reel_.gameObject.layer = LayerMask.NameToLayer(Layers.symbols);
				reel_._machine = this;
				reel_._symbolCollection = _symbolCollectionManager;
				reel_._symbolCollectionModel = _symbolCollectionManager._model;
				reel_._model = _model._reelsPool[j];
				reel_._model._view = reel_;
				reel_.CreateSymbols(_symbolPrefab);
			} else {
				FC.Debug.LogError("Reel prefab is not set");
			}
		}
	}

	// Setup reels and symbols
	public void SetupReels() {
		FC.Debug.Log("Positioning reels and symbols: "+_themeConfig._name);
		if(!_themeConfig._useCustomIconsSize){
			if(_model._reelConfigId == SlotReelModel.ReelConfigId.Config3x5) {
				_symbolWidth = 170f;
				_symbolHeight = 160f;
			} else if(_model._reelConfigId == SlotReelModel.ReelConfigId.Config4x5) {
				_symbolWidth = 170f;
				_symbolHeight = 125f;
			}
		} else {
			_symbolWidth = _themeConfig._customIconSize.x;
			_symbolHeight = _themeConfig._customIconSize.y;
		}

		_uiManagerSlotMachine._reelBgButtons = new tk2dButton[_model._numReels];
		
		_reels.Clear();
		for (int i = 0; i < _reelsPool.Count; ++i) {
			SlotReelDistance reel_ = _reelsPool[i];
			if (i < _model._numReels) {
				SlotReelModel reelModel_ = _model._reels[i];
				_reels.Add(reel_);
				reel_.gameObject.SetActive(true);
				reel_.PositionReelAndSymbols(reelModel_);
			} else {
				reel_.gameObject.SetActive(false);
			}	
		}
		
		// Both arrays are sized from reel 0's counts, so every active reel is expected to have the
		// same visible and total symbol counts.
		_symbolPositions = new Vector3[_model._numReels,_reels[0]._model._numSymbolsVisible];
		_allSymbolPositions = new Vector3[_model._numReels,_reels[0]._model._numSymbols];
		
		CreateReelMasks();
	}

	void CreateRegularWinMessages() {
		if(_regularWinMessagesPrefab != null) {
			_regularWinMessages = Instantiate(_regularWinMessagesPrefab);
		}
	}

	public void LoadSlotMachine() {
		float windowWidth = Brain._screenWidth;
		float reelsVisibleWidth = GetReelWidth() * 4 + GetReelWidthNoPadding() + (float)4;

		// Records each visible symbol's world position and each holder's local position. On
		// reloads the recorded depths are replaced with the values captured on the first load.
		for (int i = 0; i < _reels.Count; ++i) {
			SlotReelDistance reel_ = _reels[i];
			SlotReelSymbol[] visibleSymbols = reel_.GetVisibleSymbolHolders();
			for (int j = 0; j < visibleSymbols.Length; ++j) {
				if(visibleSymbols[j] == null) {
					FC.Debug.LogError("Symbol is null "+j+" reel "+i);
				}
				_symbolPositions[i, j] = visibleSymbols[j]._t.position;
				if(_loaded) {
					_symbolPositions[i, j].z = _symbolZ1;
				}
			}
			for (int j = 0; j < reel_._symbolsList.Length; ++j) {
				_allSymbolPositions[i, j] = reel_._symbolsList[j]._t.localPosition;
				if(_loaded) {
					_allSymbolPositions[i, j].z = _symbolZ2;
				}
				_allSymbolPositions[i, j].z = 0;
			}
		}

		// The depth capture and the reel callback subscriptions happen only on the first load, so
		// reloading does not attach ReelHasStopped twice to the same pooled reel.
		if(!_loaded) {
			_symbolZ1 = _symbolPositions[0, 0].z;
			_symbolZ2 = _allSymbolPositions[0, 0].z;
			for (int i = 0; i < _reelsPool.Count; ++i) {
				SlotReelDistance reel_ = _reelsPool[i];
				reel_._reelHasStopped+= ReelHasStopped;
				reel_._reelBounceBack+= ReelBounceBack;
			}
		}
		// Clears any lockout left from a previous session, then marks the machine loaded so
		// OnDisable and SaveData will act.
		_spinLockout = 0;
		_loaded = true;

		if(OnEarlyLoad != null) {
			OnEarlyLoad();
		}

		if(_themeConfig._themeSpecificUIObjectPrefab != null) {
			_themeSpecificUIObject = Instantiate(_themeConfig._themeSpecificUIObjectPrefab) as GameObject;
			_themeSpecificUIObject.transform.parent = transform;
		}

		UiManagerSlotMachine uiManagerSlotMachine = UiManager.instance._slotMachineUi;
		
		// fixes spin button visibility
		if(uiManagerSlotMachine._spinButton != null) {
			uiManagerSlotMachine._spinButton.gameObject.SetActive(false);
			uiManagerSlotMachine._spinButton.gameObject.SetActive(true);
		}

		// Forces the spin button canvas to its own sorting order on the default layer, so it draws
		// above the other default-layer canvas content.
		if(uiManagerSlotMachine._spinButtonCanvas != null) {
			uiManagerSlotMachine._spinButtonCanvas.overrideSorting = true;
			uiManagerSlotMachine._spinButtonCanvas.sortingLayerName = "Default";
			uiManagerSlotMachine._spinButtonCanvas.sortingOrder = 1;
		}

		// WaitForLoaded runs synchronously only up to its first yield, so its body executes at the
		// end of the frame, after OnLoad has been raised and the state set to Idle.
		StartCoroutine(WaitForLoaded());
		
		if(OnLoad != null) {
			OnLoad();
		}
		
		_state = State.Idle;
	}

	public void ShowNoBetSlider(){
		SliderOutOfBoosts.instanceNoBetChange.Show();
	}
	
	
	/// <summary>
	/// Reads the UI base depth and registers the payline and data-loaded callbacks after one frame.
	/// Removing the data-loaded callback before adding it keeps a single registration across
	/// reloads.
	/// </summary>
	IEnumerator WaitForLoaded() {
		// need to wait for blur textures to be created
		yield return new WaitForEndOfFrame();
		_baseUiZ = _baseUiZTransform.position.z;
		UiManager.instance.SetSlotMachineButtonStatus(false,true);

		PaylineController.instance.AddDoneShowingResultsCallback(PaylineResultsDone);

		DataPersister.instance.RemoveOnDataLoadedCallback(DataPersisterOnDataLoaded);
		DataPersister.instance.AddOnDataLoadedCallback(DataPersisterOnDataLoaded);
		if(!_editReelMode) {
			UiManager.instance.SetupReelDragHandler();
		}
	}

	/// <summary>
	/// Makes sure the saved bet-index map exists and has an entry for this theme, seeding it with
	/// the suggested index, then loads that index into the model.
	/// </summary>
	void DataPersisterOnDataLoaded(PersistedData data) {
		
		// A missing map is created with one "0" entry before this theme's entry is checked.
		if(DataPersister.instance._log.betAmounts == null) {
			DataPersister.instance._log.betAmounts = new Dictionary<string, int>();
			DataPersister.instance._log.betAmounts.Add("0",2);
		}

		if(!DataPersister.instance._log.betAmounts.ContainsKey(_id)) {
			DataPersister.instance._log.betAmounts.Add(_id, BetAmountManager.GetSuggestedBetIndex());
		}

		// Writes the model's __currentBetAmountIndex field directly; the bet display is only
		// resynced by the ChangeBetIndex(0) below while the machine is active.
		_model.__currentBetAmountIndex = DataPersister.instance._log.betAmounts[_id];

		if(gameObject.activeInHierarchy) { // need this check because this call is made when the player hits collection button
						// and if we set bet change here, we will set balance for all machines which will result in dramatic change
						// to the balance.
			ChangeBetIndex(0);
		}
	}
	
	/// <summary>
	/// Each enable makes this the static instance again and clears spin state, including auto spin,
	/// so a machine re-entered mid-flow starts idle.
	/// </summary>
	void OnEnable(){
		instance = this;
		_t = transform;
		_isHandlingEndOfSpin = false;
		_isSpinning = false;
		SetAutoSpin(false);
	}

	/// <summary>
	/// Resets tracking for the new visit and sends a change_machine event only when this theme
	/// differs from the last one entered; the help screen opens if the theme defines help symbols.
	/// </summary>
	public void SlotMachineIsEntered() {
		
		// reset tracking
		_spinTracking.Reset();
		
		if(_id != _lastThemeId) {
			TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.play, TrackingEventType.change_machine) {
				previous_machine = _lastThemeId
			},true);
		}
		
		_lastThemeId = _id;

		if(_themeConfig._helpScreenSymbols.Length > 0) {
			UiManager.instance.ShowEnteringHelp();
		}
	}
	
	/// <summary>
	/// Does nothing before the first load. The bet index is saved only while ConsoleLog.instance
	/// exists; symbol pools are destroyed and the model unloaded every time.
	/// </summary>
	void OnDisable() {
		if(_loaded) {
			
			if(ConsoleLog.instance != null) {
				HideExpandedAnimations();
				
				FC.Debug.Log("OnDisable: "+_id+" => "+_model._currentBetAmountIndex);
				SaveData();
			}
			
			if(PaylineController.instance != null) {
				PaylineController.instance.RemoveDoneShowingResultsCallback(PaylineResultsDone);
			}
			
			if(_tripleJackpotEffect != null) {
				Destroy(_tripleJackpotEffect.gameObject);
				_tripleJackpotEffect = null;
			}

			SymbolPoolManager.DestroyPools();
			_model.UnloadSlotMachine();
		}
	}
	
	/// <summary>
	/// Writes the model's current bet index under this theme's id, adding the key first if needed;
	/// if any link in the persisted-data chain is null, nothing is saved.
	/// </summary>
	public void SaveData() {
		if(_loaded && 
			DataPersister.instance != null && 
			DataPersister.instance._log != null && 
			DataPersister.instance._log.betAmounts != null) {
			if(!DataPersister.instance._log.betAmounts.ContainsKey(_id)) {
				DataPersister.instance._log.betAmounts.Add(_id, 0);
			}
			DataPersister.instance._log.betAmounts[_id] = _model.__currentBetAmountIndex;
		} else {
			FC.Debug.Log("SlotMachine: not saving because something is null");
		}
	}
	
	/// <summary>
	/// Returns at once when the machine is already inactive. Otherwise it restores moved symbols,
	/// flushes tracking, stops coin spews and off-screen animations, then raises OnBeforeDisable.
	/// </summary>
	public void BeforeDisable() {
		if(!gameObject.activeInHierarchy) {
			return;
		}
		if(_symbolTagChanged) {
			_symbolTagChanged = false;
			SetSymbolsTagAndZ(_symbolLayer, 0f);
		}

		_spinTracking.SendAndReset("slot machine disabled");
		SpewManager.instance.StopCoinsLoop();
		
		if(OffScreenCameras.instance != null) {
			OffScreenCameras.instance.CleanAnimations();
		}
		
		if(OnBeforeDisable != null) {
			OnBeforeDisable();
		}
	}

	public void OnPause() {
		if(_spinTracking != null) {
			_spinTracking.SendAndReset("game paused");
		}
	}
	
	public void CreateReelMasks() {
		for (int i = 0; i < _reels.Count; ++i) {
			_reels[i].CreateReelMask();
		}
	}
	
	void Update () {
	}
	
	/// <summary>
	/// Symbol width plus padding, e.g. 170 + 11 = 181.
	/// </summary>
	public float GetReelWidth() {
		return _symbolWidth + GetReelPadding();
	}
	
	/// <summary>
	/// Uses reel 0's visible count; e.g. symbol height 160, symbol padding 0 and 3 visible rows
	/// give 480.
	/// </summary>
	public float GetReelHeight() {
		return (_symbolHeight + _REEL_SYMBOL_PADDING) * _reels[0]._model._numSymbolsVisible;
	}
	
	public float GetReelWidthNoPadding() {
		return _symbolWidth;
	}

	/// <summary>
	/// A theme's custom padding wins over the inspector value whenever a theme config is available.
	/// </summary>
	public float GetReelPadding() {
		if(_themeConfig != null && _themeConfig._useCustomReelPadding) {
			return _themeConfig._customReelPadding;
		} else {
			return _REEL_PADDING;
		}
	}
	
	/// <summary>
	/// Logs only when the value actually changes, and updates the optional label to match.
	/// </summary>
	public void SetAutoSpin(bool status) {
		if(_isAutoSpinning != status) {
			FC.Debug.Log("auto spin: "+status);
		}
		
		_isAutoSpinning = status;

		if(_autospinLabel != null) {
			_autospinLabel.text = _isAutoSpinning ? "Push to Stop" : "Hold for Auto Spin";
		}
	}
	
	/// <summary>
	/// Checks run in a fixed priority: missing tuning data shows a dialog, a lockout wait or
	/// end-of-spin blocks, a pending newer save sends the player to the lobby, an idle machine
	/// starts a spin, and a spinning machine quick-stops. Automatic re-spins pass false, so they
	/// can never turn into a quick stop.
	/// </summary>
	public void SpinReels(bool alsoStopReels = true){
		bool tuningDataNeeded = !TuningDataManager.instance._tuningDataDownloaded;
		if(tuningDataNeeded) {
			FC.Debug.Log("not spinning: waiting for tuning data");
			Brain.instance.ShowDownloadingAndErrorDialog(DownloadingAndErrorDialog.DialogState.DownloadingTuningData, "trying to spin without tuning data", null);
		} else if(_isWaitingToSpinFromLockout || _isHandlingEndOfSpin) {
			// During end-of-spin, a spin press only ends the coin-spew wait in ReelsHaveStoppedCor
			// and stops the coin loop; it does not start a new spin.
			if(_waitingForUserInput) {
				// really hacky
				_waitingForUserInput = false;
				if(SpewManager.instance._coinsLoopRunning) {
					SpewManager.instance.StopCoinsLoop();
				}
			}
			FC.Debug.Log("not spinning: _isWaitingToSpinFromLockout("+_isWaitingToSpinFromLockout+") _isHandlingEndOfSpin("+_isHandlingEndOfSpin+")");
		} else if(UiManager.instance._getNewestSave) {
			FC.Debug.Log("not spinning: get newest save");
			UiManager.instance.ShowLobby();
		} else if(!_isSpinning) {
			StartCoroutine(SpinReelsRoutine());
			AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._spinButtonClick);
		} else {
			if(alsoStopReels) {
				FC.Debug.Log("not spinning: stopping reels instead because we're already spinning.");
				StopReels(true);
				AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._uiButtonClick);
			} else {
				FC.Debug.Log("not spinning: everything failed");
			}
		}
	}
	
	/// <summary>
	/// Like BetIncrease and BetDecrease, this refuses bet changes while frenzy mode is active and
	/// shows the no-bet-change slider instead; otherwise it moves the index through ChangeBetIndex.
	/// </summary>
	public void BetMax() {
		if(!_frenzyModeState._active) {
			ChangeBetIndex(9001);
		} else {
			if(_sliderNoBetChange != null){
				_sliderNoBetChange.Show();
			} else {
				FC.Debug.LogError("Slider bet change not allowed not created");
			}
		}
	}
	
	public void BetIncrease() {
		if(!_frenzyModeState._active) {
			ChangeBetIndex(1);
		} else {
			if(_sliderNoBetChange != null){
				_sliderNoBetChange.Show();
			} else {
				FC.Debug.LogError("Slider bet change not allowed not created");
			}
		}
	}
	
	public void BetDecrease() {
		if(!_frenzyModeState._active) {
			ChangeBetIndex(-1);
		} else {
			if(_sliderNoBetChange != null){
				_sliderNoBetChange.Show();
			} else {
				FC.Debug.LogError("Slider bet change not allowed not created");
			}
		}
	}
	
	public static void SetSlotMachineDebugText(string text) {
		if(instance != null) {
		}
	}
	
	/// <summary>
	/// Toggles edit mode and adds or removes each active reel's button events. Entering edit mode
	/// removes the reel drag handler; leaving it does not set the handler up again here.
	/// </summary>
	public bool SetReelEditMode() {
		_editReelMode = !_editReelMode;
		foreach(SlotReelDistance reel_ in _reels) {
			if(_editReelMode){
				reel_.AddButtonEvents();
			} else {
				reel_.RemoveButtonEvents();
			}
		}
		if(_editReelMode) {
			UiManager.instance.RemoveDragHandler();
		}
		return _editReelMode;
	}

	/// <summary>
	/// Resets both bet buttons, then greys plus at the highest index and minus at index 0.
	/// </summary>
	void SetBetButtonsNormal() {
		UiManager.instance.SetBetPlusGrey(false);
		UiManager.instance.SetBetMinusGrey(false);
		if(_model.IsMaxBetIndex()) {
			UiManager.instance.SetBetPlusGrey(true);
		}
		
		if(_model._currentBetAmountIndex == 0) {
			UiManager.instance.SetBetMinusGrey(true);
		}
	}
	
	/// <summary>
	/// Moves the model's index by amt, then adds the gap between the new bet amount and the
	/// displayed bet credits, so the display lands on the new bet. For example, shown 100 and new
	/// bet 250 adds 150. With amt 0 it only resyncs the display.
	/// </summary>
	public void ChangeBetIndex(int amt) {
		double tempBetAmount = CreditBalance.instanceBetAmount.GetCredits();
		
		_model._currentBetAmountIndex += amt;
		
		double diff = (_model.GetBetAmount()) - tempBetAmount;
		CreditBalance.instanceBetAmount.AddCredits(diff,true,false,CreditBalanceModel.Giver.Normal);

		CheckForOutOfCoins();
		SetBetButtonsNormal();
	}
	
	/// <summary>
	/// Only acts when a tenth of the balance is above the current bet. It then picks the last index
	/// whose amount is below that tenth, or the top index when every amount is below it. For
	/// example, balance 5000 gives 500; with amounts 100, 250, 500, 1000 the scan stops at 500 and
	/// picks index 1. If the first amount is already not below it, amt stays -1 and only a resync
	/// happens.
	/// </summary>
	public void AdjustCurrentBetIndex() {
		double betAmount = _model.GetBetAmount();
		double testAmount = CreditBalance.instanceTotalCredits.GetCredits()/10;

		// if your balance sets you at index max, don't step down
		if(testAmount > betAmount) {
			int amt = -1;
			for (int i = 0; i < _model._betAmounts.Length; ++i) {
				if(testAmount > _model._betAmounts[i]) {
					if(i == _model._betAmounts.Length-1) {
						amt = i;
					}
				} else {
					amt = i-1;
					break;
				}
			}

			if(amt != -1) {
				int changeAmt = amt - _model._currentBetAmountIndex;
				ChangeBetIndex(changeAmt);
			} else {
				ChangeBetIndex(0);
			}
		} else {
			ChangeBetIndex(0);
		}
	}
	
	/// <summary>
	/// A stop during reel launch is deferred through _shouldStopAfterStart. StopAllCoroutines
	/// cancels every coroutine on this component, including pending reel-stop waits and delayed
	/// re-spins, before the new stop routine starts; the spin sound fades over half a second.
	/// </summary>
	private void StopReels(bool isSuddenStop){
		
		if(_isStopping) {
			return;
		}

		if(_isStarting) {
			_shouldStopAfterStart = true;
			return;
		}
		
		_isStopping = true;
		FC.Debug.Log("stopping all slot machine coroutines");

		StopAllCoroutines(); // to stop all WaitForSeconds

		StartCoroutine(StopReelsRoutine(isSuddenStop));
		
		if(_reelSpinSound != null) {
			AudioPlayer.instance.FadeAudioSource(_reelSpinSound,0.5f,0,0,false);
		}
	}
	
	/// <summary>
	/// A sudden stop halts every reel at once and marks the spin as quick-stopped. Otherwise the
	/// reels stop on the same schedule as the spin timing: after _TIME_BEFORE_FIRST_REEL_STOPS,
	/// then one reel per fifth of the remaining time, with no wait after the last.
	/// </summary>
	private IEnumerator StopReelsRoutine(bool isSuddenStop) {
		if(isSuddenStop) {
			_didQuickStop = true;
			foreach(SlotReelDistance reel in _reels) {
				reel.StopSpin(isSuddenStop);
			}
		} else {
			float reelStopDelay = (_REEL_TOTAL_SPIN_TIME - _TIME_BEFORE_FIRST_REEL_STOPS) / 5f;
			yield return new WaitForSeconds(_TIME_BEFORE_FIRST_REEL_STOPS);
			for(int i=0;i<_reels.Count;++i) {
				SlotReelDistance reel = _reels[i];
				reel.StopSpin(isSuddenStop);
				if(i < _reels.Count - 1) {
					yield return new WaitForSeconds(reelStopDelay);
				}
			}
		}
	}

	/// <summary>
	/// Holder rows are one higher than board rows (see GetSymbolForPosition), so visible row j uses
	/// holder j+1. Translate moves by z relative to the current depth, so repeated calls add up
	/// until ResetSymbolsZ restores them.
	/// </summary>
	public void SetSymbolsTagAndZ(int layer, float z) {
		for (int i = 0; i < _model._numReels; ++i) {
			int visibleSymbolsCount = _reels[i]._model._numSymbolsVisible;
			for (int j = 0; j < visibleSymbolsCount; ++j) {
				SlotReelSymbol symbol = GetSymbolForPosition(i, j + 1);
				SetSymbolLayerAndZ(symbol, layer, z);
			}
		}
	}
		
	public void SetSymbolLayerAndZ(SlotReelSymbol symbol, int layer, float z) {
		symbol._sprite.gameObject.layer = layer;
		symbol._text.gameObject.layer = layer;
		symbol._t.Translate(0f, 0f, z, Space.Self);
		symbol._symbolTagChanged = true;

		symbol._animationSprite.gameObject.layer = layer;
	}
	
	/// <summary>
	/// Covers every holder on each active reel, not only the visible ones, and re-enables symbol
	/// animations for the next spin.
	/// </summary>
	void ResetSymbolsZ(int layer) {
		
		for (int i = 0; i < _model._numReels; ++i) {
			SlotReelDistance reel = _reels[i];
			int numSymbols = reel._model._numSymbols;
			for (int j = 0; j < numSymbols; ++j) {
				SlotReelSymbol symbol = reel._symbolsList[j];
				ResetSymbolLayerAndZ(symbol, layer);
				symbol._playSymbolAnimations = true;
			}
		}
	}
	
	/// <summary>
	/// Depth comes back from the symbol's _finalPos rather than being reversed, and the sprite's
	/// own local depth returns to zero.
	/// </summary>
	public void ResetSymbolLayerAndZ(SlotReelSymbol symbol, int layer) {
		symbol._sprite.gameObject.layer = layer;
		symbol._text.gameObject.layer = layer;
		symbol._symbolTagChanged = false;
		Vector3 pos = symbol._t.localPosition;
		pos.z = symbol._finalPos.z;
		symbol._t.localPosition = pos;

		pos = symbol._sprite.transform.localPosition;
		pos.z = 0;
		symbol._sprite.transform.localPosition = pos;

		symbol._animationSprite.gameObject.layer = layer;
	}
	
	/// <summary>
	/// Hides custom animations and shows the plain symbol on every holder. In frenzy mode after the
	/// first frenzy spin, the last reel is skipped so its animation stays.
	/// </summary>
	public void HideExpandedAnimations() {
		for (int i = 0; i < _model._numReels; ++i) {
			SlotReelDistance reel = _reels[i];
			int numSymbols = reel._model._numSymbols;
			for (int j = 0; j < numSymbols; ++j) {
				if(_frenzyModeState._active && i == _reels.Count - 1 && _frenzyModeState._spinsDone != 0) {
					// on the last reel we have to leave this animation on
					continue;
				}
				
				SlotReelSymbol symbol = reel._symbolsList[j];
				if(symbol == null) {
					FC.Debug.LogError("Null reference in reel symbols list");
					continue;
				}
				symbol.HideCustomAnim();
				symbol.ShowSymbol();
			}
		}
		OffScreenCameras.instance.ResetForSpin();
	}
	
	void ReelBounceBack(int reelId){
		if(OnReelBounceBack != null) {
			OnReelBounceBack(reelId);
		}
		PlayBounceBackSounds(reelId);
	}
	
	/// <summary>
	/// Called by each reel as it stops. OnReelStop runs before OnReelStopLate so late handlers see
	/// early handlers' effects, and a playing suspense sound restarts from its beginning. When the
	/// last spinning reel reports in, end-of-spin handling starts.
	/// </summary>
	void ReelHasStopped(int reelId) {
		_numReelsSpinning--;
		PlayStopAnimations(reelId);

		if(OnReelStop != null) {
			OnReelStop(reelId);
		}

		if(OnReelStopLate != null) {
			OnReelStopLate(reelId);
		}

		if(_suspenseAudioSource != null && _suspenseAudioSource.isPlaying) {
			_suspenseAudioSource.time = 0;
		}
		if(_numReelsSpinning == 0) {
			_symbolHighlightCounter = 0;
			StartCoroutine(ReelsHaveStoppedCor());
		}
	}

	void PlayBounceBackSounds(int reelId) {
		
	}
	
	/// <summary>
	/// The first pass looks for expanding scatter or wild symbols on this reel; if any is found,
	/// bonus symbol animations are skipped for the whole reel. Board row i is matched with holder
	/// i+1.
	/// </summary>
	void PlayStopAnimations(int reelId) {
		SlotReelDistance reel = _reels[reelId];

		bool specialCheck = false;
		for (int i = 0; i < reel._model._numSymbolsVisible; ++i) {
			SymbolValue symbolType = GetFinalBoardSymbolData(reelId, i)._symbolValue;
			if(symbolType == SymbolValue.Hi_Expanding_Scatter || symbolType == SymbolValue.Hi_Expanding_Wild) {
				FC.Debug.LogError("Expanding symbols of this type are not supported.");
				specialCheck = true;
				break;
			}
		}
		
		for (int i = 0; i < reel._model._numSymbolsVisible; ++i) {
			SlotReelSymbol symbol = reel._symbolsFromTopToBottom[i+1];
			
			if(GetFinalBoardSymbolData(reelId, i)._symbolValue == SymbolValue.Hi_Bonus) {
				if(!specialCheck ) {
					reel.AnimateBonusSymbol(symbol._t);
					reel.AnimateBonusSymbolIdle();
				}
			}
		}
	}

	public bool _inBonusGame {
		get {
			return _state == State.MinigGame;
		}
	}
	
	/// <summary>
	/// End-of-spin pipeline. _isHandlingEndOfSpin is raised first, so SpinReels and ShouldSpinAgain
	/// refuse until it is lowered near the end; _gotBigWin is cleared here for the new results.
	/// </summary>
	IEnumerator ReelsHaveStoppedCor() {
		_isHandlingEndOfSpin = true;

		_isSpinning = false;
		_gotBigWin = false;
		#region reels have stopped, calling events
		if(OnReelsStopped != null) {
			OnReelsStopped();
		}
		
		if(OnReelsStopBlocking != null) {
			yield return StartCoroutine(OnReelsStopBlocking());
		}
		
		if(_reelSpinSound != null) {
			AudioPlayer.instance.FadeAudioSource(_reelSpinSound,0,0,0,true);
		}

		#endregion
		
		#region all the blocking animations done, applying game logic
		if(UiManager.instance._pendingExpManagerStars != null) {
			UiManager.instance._pendingExpManagerStars();
		}

		StopSuspenseSound(0.25f);
		
		_state = State.HandlingResults;
		_lastPaylineResults = null;
		_lastSpinResultSummary = null;
		
		// Any payline result means symbols may be moved for highlighting, so they get restored
		// before the next spin.
		if(_model._currentPaylineResults.Count > 0) {
			_symbolTagChanged = true;
		}
		
		if(OnBeforeSpinResultCalculation != null) {
			OnBeforeSpinResultCalculation(_model._currentPaylineResults);
		}
		
		_lastPaylineResults = _model._currentPaylineResults;
		_lastSpinResultSummary = _model._currentSpinResultSummary;
		if(_lastSpinResultSummary != null && _lastSpinResultSummary._totalPayout > 0) {
			_lastWinResultSummary = _lastSpinResultSummary;
		}

		// The spin goes into the change log with its bet, theme and board.
		PersistedDataChangeInfoSpin spinChange = new PersistedDataChangeInfoSpin { _betAmountIdx = _model._currentBetAmountIndex, _theme = _id, _updateTime = ServerTimeManager.instance.GetServerTimeUtcNow(false), _freeSpinPayout = _model._freeSpinPayout, _timeSinceSessionStart = Time.time };
		// Each final-board cell is matched to the theme symbol with the same value; cells with no
		// match are dropped, so the stored list can be shorter than the board.
		spinChange.AddSymbols(_symbolCollectionManager._model._finalBoard.Cast<SymbolSpriteData>().Select(c => _themeConfig._symbols.FirstOrDefault(s => s._value == c._symbolValue)).Where(s => s != null).ToArray());
		PersistedDataChangeManager.instance.AddChange(spinChange);

		if(_expandingAnimationDelay > 0) {
			yield return new WaitForSeconds(_expandingAnimationDelay);
			_expandingAnimationDelay = 0;
		}

		if(_processingDelay > 0) {
			yield return new WaitForSeconds(_processingDelay);
			_processingDelay = 0;
		}
		
		if(OnPostProcessSpinResults != null) {
			OnPostProcessSpinResults(_model._currentPaylineResults, _model._currentSpinResultSummary);
		}
		
		if(OnAfterSpinResultCalculation != null) {
			OnAfterSpinResultCalculation(_model._currentPaylineResults, _model._currentSpinResultSummary);
		}
		
		AddBonusExperience(_model._currentSpinResultSummary, _spinTracking);
		
		#endregion 
		
		// Mini-game and free-spin handling run one after the other and each is awaited before
		// payout display.
		yield return StartCoroutine(MiniGameLoop(_model._currentSpinResultSummary));
		yield return StartCoroutine(HandleFreeSpins(_model._currentSpinResultSummary));

		// Payout
		if(OnPayout != null){
			OnPayout();
		}

		// The last argument is true only when this spin awarded no free spins.
		PaylineController.instance.ShowPaylineResults(_model._currentPaylineResults, false, true, _model._currentSpinResultSummary._freeSpins == 0);

		#region win messages and spew stuff
		// Waits out any blocking big-win text before deciding how to show this spin's win.
		while(BigWinText.instance._isBlockingFlow) {
			yield return 1;
		}
		
		if(_model._currentSpinResultSummary._totalPayout > 0 || _bonusGameWinnings > 0) {
			
			#region regular win messages
			// Regular win messages, and tournament points, are skipped while free spinning or when
			// free spins were just awarded.
			if(_regularWinMessages != null && !_model._isFreeSpinning && !_startFreeSpinning) {
				_regularWinMessages.ShowWinAmount(_model._currentSpinResultSummary._totalPayout + _bonusGameWinnings);

				#region changes player score and points
				string tourneyKey = _model._currentSpinResultSummary._tournamentKey;
				
				if(string.IsNullOrEmpty(tourneyKey) == false && TournamentDataManager.instance.IsTournamentKeyStillValid(tourneyKey)) {
					// Payout measured in tenfold bets, e.g. payout 5000 on a 100 bet gives 5000 /
					// 1000 = 5; points add bonus-game winnings scaled by the tournament point
					// ratio.
					float amount = (float)(_model._currentSpinResultSummary._totalPayout / (_model._lastBetAmount * 10));
					double betPoints = _model._currentSpinResultSummary._tournamentPoints;
					double points = betPoints + _bonusGameWinnings * TournamentDataManager.instance.GetTournamentPointRatio();
					Action cb = null;

					if(points > 0 && TournamentDataManager.instance.IsTournamentKeyStillValid(tourneyKey)) {
						SpewManager.instance.SpewTournamentPoints(points, amount, CreditBalance.instanceTotalCredits._coinTarget, null, null, null, 0.4f);
					}
				}
				#endregion
			}
			#endregion
			
			#region regular big win
			// A five-in-a-row big win takes precedence over a regular big win; either one sets
			// _gotBigWin, which picks the win statistic below and suppresses the regular message
			// and coin spew.
			if(_model._gotBigWin5InARow) {
				ShowBigWin5InARow();
			}else if(_model._gotBigWin) {
				ShowBigWin();
			}
			#endregion
			
			if(_gotBigWin) {
				_model.OnSlotMachineWinBig(DataPersister.instance._data.bigWins);
			} else {
				_model.OnSlotMachineWinRegular(DataPersister.instance._data.wins);
			}
			
			#region spew stuff
			if(!_gotBigWin && _themeConfig._showRegularMessages && _regularWinMessages != null) {
				_regularWinMessages.ShowRandom();
			}

			if(!_model._isFreeSpinning) {
				CreditBalance.instanceLastWin.Reset();
			}

			double winAmount = _model._currentSpinResultSummary._totalPayout;
			
			bool playCoinSounds = !_model._isFreeSpinning && CreditBalance.PlayCoinsLoopSoundForWinAmount(winAmount);

			bool addCreditsImmidiately = false;
			// Shows the last-win amount instantly when this is the final free spin.
			if(_model._isFreeSpinning && _model._numFreeSpins <= 0) {
				// force the last result on free spins to refresh display
				addCreditsImmidiately = true;
			}
			CreditBalance.instanceLastWin.AddCredits(_model._currentSpinResultSummary._totalPayout, addCreditsImmidiately, false, CreditBalanceModel.Giver.Normal);
			// Total credits only grow here for normal spins. Free-spin winnings are held in the
			// model's _freeSpinPayout and paid in one step when free spinning ends.
			if(!_model._isFreeSpinning && !_startFreeSpinning) {
				float animationTime = CreditBalance.AnimationTimeForWinAmount(winAmount);
				CreditBalance.instanceTotalCredits.AddCredits(winAmount, false, false, CreditBalanceModel.Giver.Normal);
				
				// a preliminary while loop will check if we have a big win, effectively blocking the spew coins
				if(!_gotBigWin) {
					SpewManager.instance.SpewCoinsLoop(animationTime, _spewCoinsTransform, Vector3.zero, CreditBalance.instanceTotalCredits, playCoinSounds);
				}
			}
			#endregion
			
			// Keeps waiting while big-win text blocks; if the player interrupts it, the coin spew
			// stops early.
			while(BigWinText.instance._isBlockingFlow) {
				if(BigWinText.instance._interrupted) {
					SpewManager.instance.StopCoinsLoop();
				}
				yield return 1;
			}
		} else if(_model._currentSpinResultSummary._freeSpins <= 0 && _bonusGameWinnings > 0) {
			// special case: none of the paylines are winners but we still want to show bonus winnings.
			CreditBalance.instanceLastWin.Reset();
			CreditBalance.instanceLastWin.AddCredits(_bonusGameWinnings, false,false,CreditBalanceModel.Giver.Normal);
		}
		#endregion
		
		// _doneFreeSpinning is set by OnFreeSpinningDone, which the model's free-spin processing
		// can lead to.
		_model.ProcessFreeSpins();
			
		if(_doneFreeSpinning) {
			if(OnEndFreeSpins != null) {
				OnEndFreeSpins(_model._freeSpinPayout);
			}
			
			_spinTracking.AddFeatureWin(new TrackingEvent(TrackingEventCategory.play, TrackingEventType.feature_win) {
				feature = TrackingEventType.free_spins,
				val = _model._freeSpinCnt,
				val2 = _model._freeSpinReTriggers,
				coin_source = (ulong)_model._freeSpinPayout, 
				exp_source = (ulong)_model._freeSpinXp
			});
			
			// The whole free-spin total moves from the last-win display to total credits, and a
			// summary is shown when a custom big-win skin exists.
			if(_model._freeSpinPayout > 0) {
				_state = State.FreeSpinsSummary;
				CreditBalance.instanceTotalCredits.AddCredits(_model._freeSpinPayout, false, false, CreditBalanceModel.Giver.Normal);
				CreditBalance.instanceLastWin.AddCredits(-1f * _model._freeSpinPayout, false, false, CreditBalanceModel.Giver.Normal);
				SpewManager.instance.SpewCoinsLoop(CreditBalance.AnimationTimeForWinAmount(_model._freeSpinPayout), _uiManagerSlotMachine._spinButton.transform, Vector3.zero, CreditBalance.instanceTotalCredits,true);

				SpinResultSummary summary = new SpinResultSummary(_model._freeSpinPayout);
				if(BigWinText.instance._customBigWinSkin != null) {
					BigWinText.instance.ShowFreeSpinsSummary(summary);
					while(BigWinText.instance._isBlockingFlow) {
						if(BigWinText.instance._interrupted) {
							SpewManager.instance.StopCoinsLoop();
						}
						yield return 1;
					}
				}
			}
			
			if(OnAfterFreeSpinsSummary != null) {
				OnAfterFreeSpinsSummary(_model._freeSpinPayout);
			}
		}
		
		_state = State.HandlingResults;
		bool gotLevelUp = false;
		if(!_model._isFreeSpinning) {
			// The player's exit from the while loop below is through the OnTapScreen event handler, which has a IsHandlingTap check.
			// Glitch: this gets us stuck in the loop below. A different set of rules needs to be implemented at this point.
			_waitingForUserInput = true;
			while(SpewManager.instance._coinsLoopRunning && _waitingForUserInput) {
				yield return 1;
			}
			_waitingForUserInput = false;

			// When a level-up is due, the loop checks it every second frame until the level-up
			// goes through; the save after a short delay only happens when there is no level-up.
			_model._readyForLevelUp = true;
			if(_model._xp.WillLevelUp()) {
				gotLevelUp = true;
				while(!_model._xp.CheckForLevelUp()) {
					yield return 1;
					yield return 1;
				}
			} else {
				StartCoroutine(SaveAfterDelay(0.25f));
			}
		}
		_isHandlingEndOfSpin = false;

		// After a level-up the spin and UI buttons stay disabled here.
		if(!gotLevelUp) {
			UiManager.instance.SetSlotMachineButtonStatusForSpin(true);
			UiManager.instance.SetUiButtonStatus(true);
		}

		CheckForOutOfCoins();

		// No payout gives 0.5 s; a win waits pulses × _PAYLINE_ANIM_TIME; any free spins awarded
		// make it zero. For example, a 300-coin win with 3 pulses waits 3.75 s.
		float spinDelay = _model._currentSpinResultSummary._totalPayout <= 0 ? _noWinAutoSpinDelay : PaylineController.instance._NUM_PULSES * _PAYLINE_ANIM_TIME;
		if(_model._currentSpinResultSummary._freeSpins > 0) {
			spinDelay = 0f;
		}
		
		StartCoroutine(SpinAgainWithDelayCor(spinDelay));
		
		if(UiManager.instance._getNewestSave) {
			FC.Debug.Log("end of spin: we need to fetch a newer save");
			UiManager.instance.ShowLobby();
		}
	}

	/// <summary>
	/// Sets _gotBigWin even without a custom skin, so automatic re-spins stay blocked until the
	/// next end-of-spin clears it.
	/// </summary>
	void ShowBigWin() {
		if(BigWinText.instance._customBigWinSkin != null) {
			BigWinText.instance.ShowBigWinBigWinCustom(_model._currentSpinResultSummary);
		}

		_gotBigWin = true;
	}

	void ShowBigWin5InARow() {
		BigWinText.instance.ShowBigWin5InARow(Math.Round(_model._currentSpinResultSummary._totalPayout));
		
		_gotBigWin = true;
	}
	
	/// <summary>
	/// For each reel/row pair in the bonus experience data, stars spew from that symbol's holder;
	/// rows are shifted by one as in GetSymbolForPosition.
	/// </summary>
	void AddBonusExperience(SpinResultSummary summary, SpinTracking spinTracking) {
		
		if(summary._bonusXp != null) {
			
			for (int i = 0, l = summary._bonusXp._symbolPositions.Length; i < l; i++)
			{
				SlotReelSymbol symbol = GetSymbolForPosition(summary._bonusXp._reelPositions[i], summary._bonusXp._symbolPositions[i] + 1);
				Transform t = symbol._t;
				// spew stars out of bonus symbols
				_model._xp._view.AddFakeExperienceWithSpewingStars(_model._lastBetAmountXp, t, _model.GetExpStarAmount(), false, 1, false, 70, 250, false, 0f, 0f);
			}
		}
	}

	/// <summary>
	/// Drops the reference after starting the fade, so later calls do nothing until another
	/// suspense source is assigned.
	/// </summary>
	public void StopSuspenseSound(float fadeTime) {
		if(_suspenseAudioSource != null && _suspenseAudioSource.isPlaying) {
			AudioPlayer.instance.FadeAudioSource(_suspenseAudioSource, fadeTime, 0, 0, false);
			_suspenseAudioSource = null;
		}
	}
	
	/// <summary>
	/// A mid-reel bar check can turn a spin with no mini-game plays into one play, without the
	/// bonus payline animation. The loop waits for the bar, decides whether to start, pauses about
	/// two seconds, then waits for the bonus game.
	/// </summary>
	IEnumerator MiniGameLoop(SpinResultSummary summary) {
		bool showBonusPaylineAnimation = true;
		#region check for midreel bonus
		if(MidReelAnimation.instance != null) {
			yield return StartCoroutine(MidReelAnimation.instance.CheckBoard(this));
			if(_model._currentSpinResultSummary._minigamePlays == 0 &&
					MidReelAnimation.instance._barFilled) {
				_model._currentSpinResultSummary._minigamePlays = 1; // custom bonus win
				showBonusPaylineAnimation = false;
			}
			
			// wait for the bar to finish. this could be in the middle of a midreel bonus game
			while(MidReelAnimation.instance._blockFlow) {
				yield return 1;
			}
		}
		#endregion

		#region just check some variables, and set up the bonus board
		// A mini-game needs both plays from the summary and a generic mini-game prefab on the
		// theme; ShouldStartMinigame can still veto it.
		bool minigameCheckResult = summary._minigamePlays > 0 && _themeConfig._genericMiniGamePrefab != null;
		
		bool startBonusGame = false;
		if(minigameCheckResult) {
			startBonusGame = true;
			if(ShouldStartMinigame != null) {
				startBonusGame = ShouldStartMinigame();
			}
		}
		
		if(!startBonusGame) {
			// stop the winning symbol animations because the bonus board won't do this.
			for(int i=0;i<_reels.Count;++i) {
				_reels[i].StopBonusIdleAnimations();
			}
			yield break;
		}
		#endregion
		
		UiManager.instance.SetUiButtonStatus(false);
		UiManager.instance.SetSlotMachineButtonStatus(false,true);

		#region paylines and slowdown
		if(showBonusPaylineAnimation) {
			if(summary._minigamePaylines.Count > 0) {
				PaylineController.instance.ShowPaylineResults(summary._minigamePaylines, false, false, false);
			}
		}
		
		float timer = 0;
		
		// The bonus accent sound plays once at 0.85 s into the pause; a touch after 0.3 s ends the
		// two-second pause early.
		bool shouldPlaySound = instance.ShouldPlayBonusGameWinAccent != null ? instance.ShouldPlayBonusGameWinAccent() : true;
		// slow down time between sweetspot hit and board for user to see.
		while(timer < 2f) {
			yield return 1;
			timer += Time.deltaTime;
			
			if(timer >= 0.85f && shouldPlaySound) {
				shouldPlaySound = false;
				
				if(AudioPlayer.instance._globalAudio._defaultToBonusSound._audioClip != null) {
					AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._defaultToBonusSound);
				}
			}
			
			if(Input.touchCount > 0 && timer >= 0.3f) { // let player hit screen to break out of this
				break;
			}
		}
		#endregion
		
		
		_state = State.MinigGame;
		if(startBonusGame) {
			FC.Debug.Log("Starting bonus game "+_themeConfig._bonusGameType);
			MiniGameBase bonusGameInstance = null;
			if(_themeConfig._genericMiniGamePrefab != null) {
				GameObject gameGO = Instantiate(_themeConfig._genericMiniGamePrefab);
				bonusGameInstance = gameGO.GetComponent<MiniGameBase>();
				if(bonusGameInstance == null) {
					FC.Debug.LogError("Bonus game component not found in Bonus Game "+_themeConfig._genericMiniGamePrefab);
				}
			} else {
				FC.Debug.LogError("Bonus game not assigned for theme");
			}
			
			// return the game after it's been triggered through selecting begin
			while(bonusGameInstance != null) {
				yield return 1;
			}
		}
		
		UiManager.instance.SetUiButtonStatus(true);
		UiManager.instance.SetSlotMachineButtonStatus(true,true);
		_state = State.HandlingResults;
		
		FC.Debug.Log("Showing bonus game done");
		
		if(SliderFreeSpins.instance != null) {
			SliderFreeSpins.instance.Hide();
		}
	}

	#region free spins

	/// <summary>
	/// Runs its body only when free spins are freshly awarded: not already free spinning, none at
	/// the start of this turn, and some now.
	/// </summary>
	IEnumerator HandleFreeSpins(SpinResultSummary summary) {
		#region Free spins logic
		if(!_model._isFreeSpinning && _prevNumFreeSpins == 0 && _model._numFreeSpins != 0) {
			#region callbacks, sounds, spew
			if(OnStartFreeSpins != null) {
				OnStartFreeSpins(_model._numFreeSpins);
			}

			bool shouldPlaySound = instance.ShouldPlayFreeSpinsWinAccent != null ? instance.ShouldPlayFreeSpinsWinAccent() : true;
			if(shouldPlaySound) {
				AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._defaultToScatterSound);
			}
			bool shouldMakeFreeSpinsEffect = instance.ShouldUseDefaultFreeSpinsEffect != null ? instance.ShouldUseDefaultFreeSpinsEffect() : true;
			if(shouldMakeFreeSpinsEffect) {
				TryCreateFreeSpinsEffect();
			}

			if(OnStartFreeSpinsBlocking != null) {
				yield return StartCoroutine(OnStartFreeSpinsBlocking(_model._numFreeSpins));
			}
			
			#endregion
			
			_startFreeSpinning = true;
			_model.OnSlotMachineWinScatter(DataPersister.instance._data.scatterMatches);
			
			// Bet buttons are greyed for the free-spin run; with none left and no frenzy mode they
			// return to normal.
			if(_model._numFreeSpins > 0) {
				UiManager.instance.SetBetMinusGrey(true);
				UiManager.instance.SetBetPlusGrey(true);
			}else if(!_frenzyModeState._active) {
				SetBetButtonsNormal();
			}
		}
		#endregion
	}
	
	void TryCreateFreeSpinsEffect() {
		if(_freeSpinEffectPrefab != null && _currentFreeSpinEffect == null) {
			_currentFreeSpinEffect = Instantiate(_freeSpinEffectPrefab);
			_currentFreeSpinEffect.parent = transform;
			_currentFreeSpinEffect.position = _uiManagerSlotMachine._reels.position;
		}
	}
	
	void CoinHitCallback(double amount) {
	}
	
	IEnumerator SaveAfterDelay(float delay) {
		yield return new WaitForSeconds(delay);
		DataPersister.instance.SaveData();
	}
	
	/// <summary>
	/// Returns whether the model reports the player out of coins, showing the out-of-coins message
	/// unless showDialog is false.
	/// </summary>
	public bool CheckForOutOfCoins(bool showDialog = true) {
		if(_model.CheckForOutOfCoins()) {			
			if(showDialog) {
				InformationMessages.instance.ShowOutOfCoins();
			}

			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Restores the auto-spin setting saved when free spins began, marks free spinning done for
	/// ReelsHaveStoppedCor, and removes the free-spin slider and effect.
	/// </summary>
	public void OnFreeSpinningDone() {
		_isAutoSpinning = _wasAutoSpinning;
		_doneFreeSpinning = true;
		
		if(SliderFreeSpins.instance != null) {
			SliderFreeSpins.instance.Hide();
		}
		
		if(_currentFreeSpinEffect != null) {
			Destroy(_currentFreeSpinEffect.gameObject);
			_currentFreeSpinEffect = null;
		}
	}

	public string GetFreeSpinsText(int cnt) {
		return string.Format("{0} free spins", cnt);
	}
	
	public string GetFreeSpinResultsText(int numFreeSpins, double payout) {
		return string.Format("{0:N0}] with [{1}] free spins[",payout, numFreeSpins);
	}

	/// <summary>
	/// One play gets singular wording; any other count, zero included, uses the numbered form.
	/// </summary>
	public string GetMinigamePlaysText(int cnt) {
		if(cnt == 1) {
			return "a free mini-game play";
		} else {
			return string.Format("{0} free mini-game plays", cnt);
		}
	}

	#endregion

	
	/// <summary>
	/// Called when the payline display finishes; updates free-spin state and, if allowed, spins
	/// again after 0.1 s.
	/// </summary>
	void PaylineResultsDone() {
		_model.ProcessFreeSpins();
		if(ShouldSpinAgain()) {
			StartCoroutine(SpinAgainWithDelayCor(0.1f));
		}
	}
	public void SpinAgain() {
		if(!gameObject.activeInHierarchy) {
			return;
		}
		StartCoroutine(SpinAgainWithDelayCor(_noWinAutoSpinDelay));
	}

	public void EvtBigWinSoundStarted() {
		_isBigWinSoundActive = true;
	}

	/// <summary>
	/// The sound ending may be the last thing holding an automatic re-spin, so the re-spin is
	/// retried here.
	/// </summary>
	public void EvtBigWinSoundFinished() {
		_isBigWinSoundActive = false;

		if(ShouldSpinAgain()) {
			TrySpinAgain();
		}
	}
	
	/// <summary>
	/// Delays are re-checked through TrySpinAgain when they end, so state that changed during the
	/// wait still blocks the spin.
	/// </summary>
	IEnumerator SpinAgainWithDelayCor(float delay) {
		if(delay > 0) {
			yield return new WaitForSeconds(delay);
		}
		TrySpinAgain();
	}

	public void TrySpinAgain() {
		if(ShouldSpinAgain()) {
			SpinReels(false);
		}
	}
	
	/// <summary>
	/// Blocking conditions are checked first: disabled, in a UI transition, handling end of spin,
	/// or a big win. Pending or active free spins then allow a re-spin even after a quick stop. A
	/// quick stop that was not forced blocks it; otherwise auto spin decides.
	/// </summary>
	bool ShouldSpinAgain() {
		if(!enabled || !gameObject.activeInHierarchy) {
			return false;
		}
		
		if(UiManager.instance._inStateTransition) {
			return false;
		}

		if(_isHandlingEndOfSpin) {
			return false;
		}

		if(_gotBigWin || _isBigWinSoundActive) {
			return false;
		}
		
		if(_model._isFreeSpinning) {
			return true;
		}

		if(_startFreeSpinning) {
			return true;
		}
		
		if(_didQuickStop && !_forcedQuickStop) {
			return false;
		}
		
		if(_isAutoSpinning) {
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Restores moved symbols only when the flag says they were moved, hides paylines, lets theme
	/// code reset, and stops credit animations and coin spews so the new spin starts from a still
	/// board.
	/// </summary>
	public void ResetSymbolsAndPaylineForSpin() {
		if(_symbolTagChanged) {
			_symbolTagChanged = false;
			ResetSymbolsZ(_symbolLayer);
		}
		PaylineController.instance.Hide();
		
		if(OnResetForSpin != null) {
			OnResetForSpin();
		}
		
		CreditBalance.instanceLastWin.StopCreditsAnimation();
		CreditBalance.instanceTotalCredits.StopCreditsAnimation();
		SpewManager.instance.StopCoinsLoop();
		
		HideExpandedAnimations();
	}

	/// <summary>
	/// Each early exit happens before any spin state changes, so a refused spin leaves the flags
	/// untouched.
	/// </summary>
	IEnumerator SpinReelsRoutine() {
		if(!_uiManagerSlotMachine._spinButton.enabled) {
			FC.Debug.Log("not spinning: spin button is not enabled");
			yield break;
		}
		
		if(ExpManager.instance.IsLevelingUp()) {
			FC.Debug.Log("not spinning: we are leveling up");
			yield break;
		}
		
		if(_tripleJackpotEffect != null) {
			_tripleJackpotEffect.StopAnimation();
		}
		
		_stoppedAnimatingSymbols = false;
		
		// When the model says the player cannot spin, auto spin stops and the credits purchase
		// flow opens, expanding from the spin button.
		if(!_model.CanSpin()) {
			CheckForOutOfCoins();
			SetAutoSpin(false);
			UiManager.instance.AddCreditsButton(null);
			
			if(IAPScreen.instance != null) {
				IAPScreen.instance._expandFromPosition = _uiManagerSlotMachine._spinButton.transform;
			}
			FC.Debug.Log("not spinning: out of coins");
			yield break;
		}

		_model.InitSpin();
		if(_model._numFreeSpins > 0) {
			UiManager.instance.SetBetMinusGrey(true);
			UiManager.instance.SetBetPlusGrey(true);
		}else if(!_frenzyModeState._active) {
			SetBetButtonsNormal();
		}
		
		_model.ProcessFreeSpins();
		_doneFreeSpinning = false;

		// moved this here for the case you lose while in Autospin, then hit AutoSpin which will immediately call spin reels.
		ResetSymbolsAndPaylineForSpin();
		
		if(_model.ActivateFreeSpinMode()) {
			ActivateFreeSpinMode();
		}

		// this has to come after reset symbols
		UiManager.instance.SetSlotMachineButtonStatusForSpin(false);
				
		if(_model._isFreeSpinning) {
			_totalFreeSpins ++;
		}

		// A spin the model does not charge for is counted as a free spin.
		if(_model.PayCreditsToSpin()) {
			FC.Debug.Log(string.Format("SpinReelsRoutine: Spinning slot machine for {0}. Current balance before spin: {1} Autospin: {2} Theme: {3} ", _model._lastBetAmount.ToString("N0"), DataPersister.instance._data.numCoins.ToString("N0"), _isAutoSpinning.ToString(), _themeConfig == null ? "null" : _themeConfig._id.ToString() ));
		} else {
			_bonusGameFreeSpinsDone++;
			FC.Debug.Log(string.Format("SpinReelsRoutine: FREE Spinning slot machine for {0}. Free spins remaining: {1} Theme: {2} ", _model._lastBetAmount.ToString("N0"), _model._numFreeSpins.ToString(), _themeConfig == null ? "null" : _themeConfig._id.ToString() ));
		}
		
		_model.IncrementSpinCounter();

		_model.TryForceWins();
		
		_spinStartTime = Time.time;
		// Spin flags are set before the lockout wait, so stop requests during the wait are
		// deferred and new spin presses are refused.
		_isSpinning = true;
		_isStopping = false;
		_isStarting = true;
		_didQuickStop = false;
		_forcedQuickStop = false;
		_shouldStopAfterStart = false;
		_bonusGameWinnings = 0;

		while(_spinLockout > 0) {
			FC.Debug.Log("spin lockout: "+_spinLockout);
			_isWaitingToSpinFromLockout = true;
			yield return 1;
		}
		_isWaitingToSpinFromLockout = false;
		// The final board is only generated once the lockout clears; the tracking below reads the
		// summary produced here.
		_model.GenerateAndApplyFinalBoard();

		if(!_model._isFreeSpinning) {
			_spinTracking.AddSpinResult((float)_model._lastBetAmount,_model._currentSpinResultSummary._totalPayout,_model._currentSpinResultSummary._totalXp);
		} else {
			_spinTracking.AddWinFrequency((float)_model._lastBetAmount,_model._currentSpinResultSummary._totalPayout);
		}

		_numReelsSpinning = _model._numReels; // these are reels that aren't bounced
		float firstReelSpinTime = _TIME_BEFORE_FIRST_REEL_STOPS;
		float reelSpinTimeDelta = (_REEL_TOTAL_SPIN_TIME - _TIME_BEFORE_FIRST_REEL_STOPS) / 5f;
		float rps = (float)_DISTANCE_ALGO_REEL_SPEED_TUNER / _REEL_TOTAL_SPIN_TIME;
		_addSuspense = false;
		_suspenseWin = false;
		int bonusWinCount = 3;
		int reelsCount = _reels.Count;
		int numberOfScatters = 0;
		int numberOfBonus = 0;
		float lastSpinTime = 0f;
		_finalSuspenseSymbolReel = -1;
		// The scatter threshold is the theme's count but never below 3; bonus symbols always need
		// 3.
		int scatterCount = Mathf.Max(_scatterWinCount, 3);
		// Suspense for a reel is decided by symbols on the earlier reels, because each reel's
		// column is counted after it is launched. Without suspense, reel k spins first + k × step.
		// Once suspense is on, each later reel spins 5 s longer than the previous one until a
		// threshold is reached, then only 0.2 s longer. For example, with threshold 3 and scatters
		// on reels 0 and 1, reel 2 spins 5 s more than reel 1.
		for (int reelId = 0; reelId < reelsCount; ++reelId) {
			SlotReelDistance reel = _reels[reelId];
			
			reel._isSuspense = false;
			float thisReelSpinTime = 0;
			if(_addSuspense) {
				if(numberOfScatters < (scatterCount) && numberOfBonus < bonusWinCount) {
					thisReelSpinTime = lastSpinTime + 5f;
				} else if(numberOfScatters >= scatterCount || numberOfBonus >= bonusWinCount) {
					// take it easy once you finish your sequence
					thisReelSpinTime = lastSpinTime + 0.2f;
				}
			} else {
				thisReelSpinTime = firstReelSpinTime + (reelId * reelSpinTimeDelta);
			}
			
			// Truncated toward zero, e.g. 1.45 s at 20 per second passes 29 symbols.
			int symbolsToPass = (int)(thisReelSpinTime * rps);
			reel.SpinReel(thisReelSpinTime,symbolsToPass);
			lastSpinTime = thisReelSpinTime;
			
			if(_DELAY_BETWEEN_REELS_TO_START_SPIN > 0) {
				yield return new WaitForSeconds(_DELAY_BETWEEN_REELS_TO_START_SPIN);
			}
			
			#region check the columns for scatter or bonus
			bool prevAddSuspense = _addSuspense;
			for (int i = 0; i < reel._model._numSymbolsVisible; ++i) {
				if(GetFinalBoardSymbolData(reelId, i)._symbolValue == SymbolValue.Hi_Scatter) {
					numberOfScatters++;
				} else if(GetFinalBoardSymbolData(reelId, i)._symbolValue == SymbolValue.Hi_Bonus) {
					numberOfBonus++;
				}
			}
			
			if(numberOfScatters >= scatterCount || numberOfBonus >= bonusWinCount) {
				if(_finalSuspenseSymbolReel == -1) {
					_finalSuspenseSymbolReel = reelId;
				}
			}
			
			if(_DO_SUSPENSE_EVERY_TIME && reelId == 2) {
				_addSuspense = true;
			}
			// this tests out for 5-x-3 reel scatter bonus thing.
			if(numberOfScatters == scatterCount-1 || numberOfBonus == bonusWinCount-1) {
				// No suspense is started after the last reel, since no reel is left to slow.
				if(reelId != _model._numReels-1) {
					_addSuspense = true;
					_suspenseSymbol = numberOfScatters == scatterCount-1 ? SymbolValue.Hi_Scatter : SymbolValue.Hi_Bonus;
				}
			}
			
			// _firstSuspense marks the reel whose symbols turned suspense on; the reels launched
			// after it get _isSuspense.
			reel._firstSuspense = prevAddSuspense != _addSuspense ? true : false;
			if(_addSuspense && prevAddSuspense == _addSuspense) {
				reel._isSuspense = true;
			}
			#endregion
			
			if(_themeConfig._useSlotDesignerTuning) {
				_symbolCollectionManager._model.SetOrderedReelPos(reelId, reel._model.symbolsToPass-reel._endingDummySymbolsToPass);
			}
			
			if(OnSpinStart != null) {
				OnSpinStart();
			}
		}

		// _suspenseWin records whether the suspense ends with enough scatters or bonus symbols on
		// the final board.
		if(_addSuspense) {
			if(_symbolCollectionManager._model._boardSymbols.ContainsKey(SymbolValue.Hi_Scatter) &&
					_symbolCollectionManager._model._boardSymbols[SymbolValue.Hi_Scatter] >= scatterCount) {
				_suspenseWin = true;
			}
			
			if(_symbolCollectionManager._model._boardSymbols.ContainsKey(SymbolValue.Hi_Bonus) &&
					_symbolCollectionManager._model._boardSymbols[SymbolValue.Hi_Bonus] >= bonusWinCount) {
				_suspenseWin = true;
			}
		}
		_isStarting = false;

		// Performs a quick stop that was requested while reels were still launching.
		if(_shouldStopAfterStart) {
			StopReels(true);
		}
	}
	
	/// <summary>
	/// Moves the triggering spin's payout into the model's free-spin total and zeroes it, so that
	/// win is paid with the free-spin total. It then saves the auto-spin setting and forces auto
	/// spin on for the run.
	/// </summary>
	public void ActivateFreeSpinMode() {
		// store this for after the free spins are over.
		if(_model._currentSpinResultSummary != null) {
			_model._freeSpinPayout = _model._currentSpinResultSummary._totalPayout;
			_model._currentSpinResultSummary._totalPayout = 0;
			_lastFreeSpinPayout = _model._freeSpinPayout;
		}
		
		_startFreeSpinning = false;
		_totalFreeSpins = 0;
		_wasAutoSpinning = _isAutoSpinning;
		SetAutoSpin(true);
	}

	public bool IsSpinningOrEndOfSpin {
		get {
			return _isSpinning || _isHandlingEndOfSpin;
		}
	}
	
	/// <summary>
	/// Row is a holder index with one extra holder above the board, so board row = row - 1. The
	/// holder's value and tall height are overwritten from the final board before returning.
	/// </summary>
	public SlotReelSymbol GetSymbolForPosition(int col, int row){
		SlotReelSymbol symbol = _reels[col]._symbolsFromTopToBottom[row];
		SymbolSpriteData spriteData = _symbolCollectionManager._model._finalBoard[col, row-1];
		symbol._symbolValue = spriteData._symbolValue;
		symbol._tallSymbolHeight = spriteData._tallSymbolHeight;
		return symbol;
	}

	public SymbolSpriteData GetFinalBoardSymbolData(int reelId, int index) {
		return _symbolCollectionManager._model._finalBoard[reelId, index];
	}
	
	IEnumerator DoSpinSimulations() {
		
		yield return new WaitForSeconds(1);
		FC.Debug.Log("Doing "+_numberOfSimulations+" 1000 spin simulations.");
		for (int i = 0; i < _numberOfSimulations; i++) {
			for (int ii = 0; ii < 1000; ii++) {
				_model._spinResolver.ProcessSpinResult(_symbolCollectionManager._model._finalBoard);
			} 
		}
	}
	
	void ShowPaytable(){
		FullScreenWindow._sExpandFromPosition = null;
		UiManager.instance.ShowPaytable(PaytablePage.Layout.None,0);
	}

	/// <summary>
	/// Runs once until the next spin clears _stoppedAnimatingSymbols; it resets symbols and
	/// paylines and cancels every coroutine on this component.
	/// </summary>
	public void StopTest() {
		if(!_stoppedAnimatingSymbols)
		{
			_stoppedAnimatingSymbols = true;
			HideExpandedAnimations();
			ResetSymbolsAndPaylineForSpin();
			
			StopAllCoroutines();
		}
	}
	
	/// <summary>
	/// Button handlers route through UiManager rather than calling this machine directly.
	/// </summary>
	void ButtonSpinReels(){ 
		UiManager.instance.SpinReels();
	}
	void ButtonBetDecrease(){
		UiManager.instance.BetDecrease();
	}
	void ButtonBetIncrease(){
		UiManager.instance.BetIncrease();
	}
	
	internal void UnloadSlotMachine() {
		if(_themeSpecificUIObject != null) {
			Destroy(_themeSpecificUIObject);
			_themeSpecificUIObject = null;
		}
	}

	[Serializable]
	public class ReelsPosition{
		public SlotReelModel.ReelConfigId _reelConfigId;
		public Transform[] _positions;
	}

	public enum State {
		Idle,HandlingResults,MinigGame,FreeSpinsSummary
	}

	/// <summary>
	/// Plain holder read by the bet buttons, free-spin handling and HideExpandedAnimations.
	/// </summary>
	public class FrenzyModeState {
		public bool _active = false;
		public int _spinsDone = 0;
	}

}
