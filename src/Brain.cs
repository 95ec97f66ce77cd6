/*
 * Serves as the scene-wide hub. Awake seeds the general random generator, publishes the static
 * instance and routes Unity and FC.Debug logs plus unhandled exceptions into the static
 * _logCallback and _onUnhandledException events. Init picks a 1x or 2x asset scale and sets up
 * tweening once. Start measures the screen and sets _loaded, which gates Update's Escape and Space
 * handling. The FullyLoaded getter polls other singletons and, the first time all of them are
 * ready, latches and runs post-load hooks. The rest counts memory warnings, filters error dialogs
 * and times out store requests with restartable coroutines.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class Brain : MonoBehaviour
{
    /// <summary>
    /// Aspect ratios (long side over short side) at or above this value count as widescreen in
    /// GetScreenSize; below it, layout is scaled by aspect divided by 1.5.
    /// </summary>
    public const float ASPECT_RATIO_FOR_WIDESCREEN = 1.5f;
    public const float ASPECT_RATIO_FOR_IPHONE5 = 1.775f;

    /// <summary>
    /// Set by Init: true whenever the 1x asset scale is chosen, and false only on the 2x path with
    /// a speed score of 10 or more.
    /// </summary>
    public static bool _slowDevice = false;
    
    public Transform _offscreenCoinSpewLoc;
    public BrainPrefab _brainPrefab;
    public DownloadingAndErrorDialog _downloadingAndErrorDialog;
    
    /// <summary>
    /// 1 or 2, chosen in Init, and turned into the tk2d platform name "1x" or "2x". Init sets
    /// _normalizeFactor as its counterpart: 2 with scale 1, and 1 with scale 2.
    /// </summary>
    public int _scaleFactor;
    public float _normalizeFactor;
    public UnityRandom _rnd;


    /// <summary>
    /// _debugSecureRnd logs every get and set of _secureRnd. _lockSecureRndUsage makes both throw,
    /// so GotTuningData also fails if the lock is on when tuning data arrives.
    /// </summary>
    public bool _debugSecureRnd;
    public bool _lockSecureRndUsage;
    private UnityRandom m_secureRnd;
    /// <summary>
    /// Null until something sets it; GotTuningData sets it from the tuning data's rng value.
    /// </summary>
    public UnityRandom _secureRnd
    {
        get
        {
            if (_debugSecureRnd)
            {
                FC.Debug.Log("_secureRnd: someone gets me");
            }
            if (_lockSecureRndUsage)
            {
                throw new Exception("_secureRnd is locked, but someone tries to get it!");
            }
            return m_secureRnd;
        }
        set
        {
            if (_debugSecureRnd)
            {
                FC.Debug.Log("_secureRnd: someone sets me");
            }
            if (_lockSecureRndUsage)
            {
                throw new Exception("_secureRnd is locked, but someone tries to set it!");
            }
            m_secureRnd = value;
        }
    }

    public event Action<SlotMachineModel> OnCreatedSlotMachineModel;
    /// <summary>
    /// Receives every message routed through HandleLog, which Awake hooks to both Unity's log and
    /// FC.Debug.
    /// </summary>
    public static event Action<string, string, LogType> _logCallback = null;
    public static event Action<object, UnhandledExceptionEventArgs> _onUnhandledException = null;
    public SlotMachineModel _slotMachineModel;
    public SlotMachineSpinResolverModel _slotMachineSpinResolverModel;

    public void CreatedSlotMachineModel(SlotMachineModel obj)
    {
        if (OnCreatedSlotMachineModel != null)
        {
            OnCreatedSlotMachineModel(obj);
        }
    }

    public PersistedData _pd;
    public ExpManagerModel _xp;
    public TuningData _tuningData;
    public CreditBalanceModel _credits;
    public BonusModel _bonusModel;
    public VipManagerModel _vipManagerModel;
    public TournamentDataManager _tdm;
    public DynamicTuningManager _dtm;

    public GameSettings _gameSettings;
    public GameConsts _gameConsts;
    public KeyManager _keyManager;
    public SlotMachine _slotMachine;

    /// <summary>
    /// Static screen metrics filled in by GetScreenSize from the tk2d camera extents. The longer
    /// side is always treated as width, whatever the orientation.
    /// </summary>
    public static bool _widescreen;
    public static float _aspectRatio;
    public static float _screenWidth;
    public static float _aspectRatioMultiplierToWidescreen;
    public static float _realScreenHeight;
    public static float _realScreenWidth;

    /// <summary>
    /// Ratio of a 1024x768 reference layout to the real screen, set in Init. For example, a
    /// 2048x1536 screen gives (0.5, 0.5).
    /// </summary>
    public static Vector2 _normalizePixelFactor;
    public static float _slotMachineMiddle;

    /// <summary>
    /// Static, and set true at the end of Start. Until then Update does nothing and FullyLoaded
    /// stays false. _awake stops Init from repeating its one-time tween setup.
    /// </summary>
    public static bool _loaded;
    private bool _awake;

    public static Brain instance;
    
    /// <summary>
    /// When set, Start skips screen measurement and platform hooks and SetupCUDLR adds no server,
    /// though _loaded is still set.
    /// </summary>
    public bool _fakeBrain;

    public static Shader _blendShader;
    public static Shader _premulShader;
    private static Shader _premulHueShiftShader;
    private static Shader _blendHueShiftShader;

    public static Shader _PremulHueShiftShader { get { return _premulHueShiftShader; } }
    public static Shader _BlendHueShiftShader { get { return _blendHueShiftShader; } }

    public Action<string> _alertButtonClicked = null;
    public Action _alertCancelled = null;

    /// <summary>
    /// _fullyLoaded latches the FullyLoaded getter. _fullyLoadedTime is the Time.time of that
    /// moment and the base for TimeSinceFullyLoaded.
    /// </summary>
    public static bool _fullyLoaded;
    public static float _fullyLoadedTime;
    public static float _gameStartLoadingTime;
    public Action _escapeKeyOverrideCb = null;

    private float[] _startMemory = new float[3];
    private float[] _currentMemory = new float[3];
    private bool _memoryReset;
    /// <summary>
    /// _nextMemoryWarning throttles full warning reports to one per 30 seconds.
    /// _resetMemoryWarningTime is the moment the warning count is cleared, and each warning pushes
    /// it 30 seconds ahead.
    /// </summary>
    private float _nextMemoryWarning;
    private float _resetMemoryWarningTime;
    /// <summary>
    /// Handles of the running IAP timeout coroutines, kept so each Run method can stop the previous
    /// timer before starting a new one.
    /// </summary>
    private Coroutine _iapStoreWaiter;
    private Coroutine _iapQueryInvWaiter;
    private Coroutine _iapFailWaiter;

    private static void FindShaders()
    {
        _blendShader = Shader.Find("tk2d/BlendVertexColor");
        _premulShader = Shader.Find("tk2d/PremulVertexColor");
        _premulHueShiftShader = Shader.Find("tk2d/PremulVertexColorHueShift");
        _blendHueShiftShader = Shader.Find("tk2d/BlendVertexColorHueShift");
    }
    public void SetupCUDLR()
    {
        if (!_fakeBrain && Application.isPlaying && gameObject.GetComponent<CUDLR.Server>() == null)
        {
            gameObject.AddComponent<CUDLR.Server>();            
        }
    }

    void Awake()
    {
        // The seed mixes the device id hash with the low 32 bits of the current UTC ticks (the
        // cast truncates), so runs on the same device differ. The int sum wraps on overflow rather
        // than throwing, as the default context is unchecked.
        int devIdHash = HelperMethods.DeviceId.GetHashCode();
        int timeTicks = (int)System.DateTime.UtcNow.Ticks;
        _rnd = new UnityRandom(devIdHash + timeTicks + 51 + 1);

        // The same static HandleLog is hooked to both FC.Debug and Unity's log, so subscribers to
        // _logCallback see messages from either source.
        FC.Debug._handleLogCallback += Brain.HandleLog;
        instance = this;
        Application.targetFrameRate = 60;
        Screen.autorotateToLandscapeLeft = true;
        Screen.autorotateToLandscapeRight = true;

        System.AppDomain.CurrentDomain.UnhandledException += OnUnresolvedException;
        Application.logMessageReceived += Brain.HandleLog;
    }

    /// <summary>
    /// Sets the asset scale and the tween defaults. Scale selection reruns on every call, but the
    /// tween setup below runs only on the first call made before Start sets _loaded.
    /// </summary>
    public void Init()
    {
        FindShaders();

        CollectMemoryStats(true);

        IAPManager iapManager = new IAPManager();

        VipManagerModel vipManagerModel = new VipManagerModel(this);
        GameObject tournamentsObj = new GameObject("Tournament Manager");
        this._tdm = tournamentsObj.AddComponent<TournamentDataManager>();

        _normalizePixelFactor = new Vector2(1024f / Screen.width, 768f / Screen.height);

        PlatformResolutionPlatform platformResolution = _brainPrefab._platformResolution;
        platformResolution = PlatformResolutionPlatform.AutoDetect;
        FC.Debug.Log("platform resolution setting: " + platformResolution.ToString() + ", " + Screen.width + "x" + Screen.height);
        if (platformResolution == PlatformResolutionPlatform.AutoDetect)
        {
            // Classifies by the screen's shorter side, so orientation doesn't matter: a shorter
            // side of 320 gives OneX, while 640 or 1536 give TwoX.
            float f = Mathf.Min(Screen.height, Screen.width);
            if (f <= 400f)
            {
                platformResolution = PlatformResolutionPlatform.OneX;
            }
            else
            {
                if (f <= 900f)
                {
                    platformResolution = PlatformResolutionPlatform.TwoX;
                }
                else
                {
                    platformResolution = PlatformResolutionPlatform.TwoX; 
                }
            }
            FC.Debug.Log("platform resolution setting changed to: " + platformResolution.ToString());
        }

        // TwoX yields the 2x scale only when GetDeviceSpeedScore reaches 10, that is, when
        // _gameStartLoadingTime is under 30. Otherwise, and for OneX, Init uses scale 1, normalize
        // factor 2 and the slow-device flag.
        if (platformResolution == PlatformResolutionPlatform.TwoX)
        {
            int num = this.GetDeviceSpeedScore();
            if (num >= 10)
            {
                this._scaleFactor = 2;
                this._normalizeFactor = 1f;
                _slowDevice = false;
            }
            else
            {
                this._scaleFactor = 1;
                this._normalizeFactor = 2f;                
                _slowDevice = true;
            }
        }
        else
        {
            this._scaleFactor = 1;
            this._normalizeFactor = 2f;
            _slowDevice = true;
        }

        // Selects the tk2d platform by name, "1x" or "2x".
        tk2dSystem.CurrentPlatform = this._scaleFactor.ToString() + "x";
        if (_awake || _loaded)
        {
            return;
        }
        _awake = true;
        // Eased tweens default to EaseInOutCubic on the Update loop, with the overwrite manager
        // turned on.
        Holoville.HOTween.HOTween.Init(false, false, true);
        Holoville.HOTween.HOTween.defEaseType = Holoville.HOTween.EaseType.EaseInOutCubic;
        Holoville.HOTween.HOTween.defUpdateType = Holoville.HOTween.UpdateType.Update;
        Holoville.HOTween.HOTween.EnableOverwriteManager(true);
    }
    
    /// <summary>
    /// Measures the screen and hooks up the Android alert, the review prompt and Facebook setup,
    /// then marks the brain loaded so Update and FullyLoaded can proceed.
    /// </summary>
    void Start()
    {
        if (!_fakeBrain)
        {
            GetScreenSize();
            EtceteraAndroidManager.askForReviewWillOpenMarketEvent += AskForReviewYes;
            EtceteraAndroidManager.alertButtonClickedEvent += AlertButtonClickedEvent;
            EtceteraAndroidManager.alertCancelledEvent += AlertCancelledEvent;
            SocialNetworkFacebook.FacebookInit();
        }

        _loaded = true;
    }

    /// <summary>
    /// Scores device speed from the recorded start-up loading time: under 30 gives 10, which Init
    /// treats as fast; anything else gives 0.
    /// </summary>
    public int GetDeviceSpeedScore()
    {
        if (Brain._gameStartLoadingTime < 30f)
        {
            return 10;
        }
        return 0;
    }
    public void GetScreenSize()
    {
        // Uses the longer extent as width. For example, a 640x1136 portrait extent gives aspect
        // 1.775 and screen width 1136, and Screen's width and height are swapped into the
        // real-size fields.
        Rect screenExtents = CameraLocator.instance._uiTk2d.ScreenExtents;
        if (screenExtents.width > screenExtents.height)
        {
            _aspectRatio = screenExtents.width / screenExtents.height;
            _screenWidth = screenExtents.width;
            _realScreenHeight = (float)Screen.height;
            _realScreenWidth = (float)Screen.width;
        }
        else
        {
            _aspectRatio = screenExtents.height / screenExtents.width;
            _screenWidth = screenExtents.height;
            _realScreenHeight = (float)Screen.width;
            _realScreenWidth = (float)Screen.height;
        }
        // Worked example: 1136x640 gives 1.775, so widescreen, middle 420 and multiplier 1.
        // 1024x768 gives 1.333, so not widescreen, middle 512 and multiplier 1.333/1.5 ≈ 0.889.
        if (_aspectRatio >= ASPECT_RATIO_FOR_WIDESCREEN)
        {
            _widescreen = true;
            _slotMachineMiddle = 420f;
            _aspectRatioMultiplierToWidescreen = 1f;
        }
        else
        {
            _widescreen = false;
            _slotMachineMiddle = 512f;
            _aspectRatioMultiplierToWidescreen = _aspectRatio / ASPECT_RATIO_FOR_WIDESCREEN;
        }

        FC.Debug.Log("realScreenSize(" + Screen.width + "x" + Screen.height + ") tk2dScreenSize(" + screenExtents.width + "x" + screenExtents.height + ") platform(" + tk2dSystem.CurrentPlatform + ") aspectRatio(" + _aspectRatio + ") widescreen(" + _widescreen + ") tk2dScreenWidth(" + _screenWidth + ")");
    }

    /// <summary>
    /// Forwards the pressed button's text from the Android alert to _alertButtonClicked, if one is
    /// set.
    /// </summary>
    private void AlertButtonClickedEvent(string buttonText)
    {
        FC.Debug.Log("Alert button clicked: " + buttonText);
        if (_alertButtonClicked != null)
        {
            _alertButtonClicked(buttonText);
        }
    }

    private void AlertCancelledEvent()
    {
        FC.Debug.Log("Alert button cancelled");
        if (_alertCancelled != null)
        {
            _alertCancelled();
        }
    }

    /// <summary>
    /// Coroutine that polls FullyLoaded once per frame. The getter does the post-load work on its
    /// first true result, so running this is one way to trigger that work.
    /// </summary>
    public IEnumerator CheckFullyLoaded()
    {
        while (!FullyLoaded)
        {
            yield return 1;
        }
        FC.Debug.Log(string.Format("FULLY LOADED: time({0:N2}) realTime({1:N2}) frame({2:N0})", Time.time, Time.realtimeSinceStartup, Time.frameCount));
    }
    public static float TimeSinceFullyLoaded { get { return Time.time - Brain._fullyLoadedTime; } }
    /// <summary>
    /// Checks each required singleton in turn and returns false at the first one that is missing or
    /// not loaded. The first time every check passes, it latches _fullyLoaded, records the time and
    /// runs the post-load steps below. Those side effects happen inside a property read, and only
    /// on that first pass.
    /// </summary>
    public static bool FullyLoaded
    {
        get
        {
            if (_fullyLoaded)
            {
                return true;
            }
            if (instance == null)
            {
                return false;
            }
            if (UILobby.instance == null || !UILobby.instance._loaded)
            {
                return false;
            }
            if (UiManager.instance == null || !UiManager.instance._loaded)
            {
                return false;
            }
            if (LobbyTopBar.instance == null)
            {
                return false;
            }
            if(!GameLoadingManager._loaded)
            {
                return false;
            }
            if (ConsoleLog.instance == null)
            {
                return false;
            }
            if (DataPersister.instance == null || !DataPersister.instance._loadedData || DataPersister.instance._data == null)
            {
                return false;
            }
            if (Bonus.instance == null)
            {
                return false;
            }
            if (AudioPlayer.instance == null)
            {
                return false;
            }
            if (IAPManager.instance == null)
            {
                return false;
            }
            if (SpewManager.instance == null)
            {
                return false;
            }
            if (FreeGiftManager.instance == null)
            {
                return false;
            }
            if (CreditBalance.instanceTotalCredits == null)
            {
                return false;
            }
            if (instance._xp == null)
            {
                return false;
            }
            if (!_loaded)
            {
                return false;
            }
            _fullyLoaded = true;
            _fullyLoadedTime = Time.time;

            // Registers GotTuningData so the secure generator is seeded when tuning data arrives.
            TuningDataManager.instance.AddOnGotTuningDataCallback(Brain.GotTuningData);

            BrainForPausing.instance.AfterLoaded();

            IAPManager.instance.AfterLoaded();

            PersistedDataChangeManager.instance.AfterLoaded();

            // val carries _gameStartLoadingTime and val2 the Time.time at which loading finished.
            TrackingEvent startupTimeData = new TrackingEvent(TrackingEventCategory.debug) { 
                sub1 = TrackingEventSub1.startup_time, 
                val = Brain._gameStartLoadingTime, 
                val2 = Brain._fullyLoadedTime, 
                cnt = 1d, 
                AdjustDeviceId = AdjustExtension.AdvertisingId,
                AndroidId = AdjustExtension.AndroidId
            };

            TrackingEngine.UploadEvent(startupTimeData, true);

            FlexibleUICamera.ForceUpdateAll();
            if (DataPersister.instance != null)
            {
                DataPersister.instance.SaveData();
            }
            return true;
        }
    }
    /// <summary>
    /// Seeds _secureRnd from the tuning data's rng value through the guarded setter, so it logs or
    /// throws under the debug and lock flags.
    /// </summary>
    private static void GotTuningData(TuningData tuningData)
    {
        instance._secureRnd = new UnityRandom(tuningData.rng);
    }

    /// <summary>
    /// A player counts as a payer when persisted data lists at least one purchased SKU. Missing
    /// data or a missing SKU list returns false.
    /// </summary>
    public bool IsPayer()
    {
        if (_pd == null)
        {
            return false;
        }
        if (_pd.purchasedSkus == null)
        {
            return false;
        }
        return (_pd.purchasedSkus.Count > 0);
    }

    /// <summary>
    /// Lazily creates the key-value collection inside persisted data, so later calls return that
    /// same instance. Returns null only when _pd is null.
    /// </summary>
    public GenericKeyValueCollection GetGenericKeyValueCollection()
    {
        if (_pd == null)
        {
            return null;
        }
        if (_pd.genericKeyValueCollection == null)
        {
            _pd.genericKeyValueCollection = new GenericKeyValueCollection();
        }
        return _pd.genericKeyValueCollection;
    }

    public static Vector3 GetMiddleScreenPosition()
    {
        return new Vector3(512f, 384f, 0f); 
    }

    void LateUpdate()
    {
    }
    /// <summary>
    /// Polls input each frame once loaded: Escape backs out of the UI, and Space spins in the slot
    /// machine.
    /// </summary>
    void Update()
    {
        if (!_loaded)
        {
            return;
        }
        
        // handle global android escape key presses
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            // Escape is ignored while the UI is mid-transition. Otherwise an override callback, if
            // set, replaces UiManager.GoBack.
            if (UiManager.instance != null && UiManager.instance._inStateTransition)
            {
                FC.Debug.Log("Brain.Update: UiManager._inStateTransition");
            }
            else
            {
                if (_escapeKeyOverrideCb != null)
                {
                    FC.Debug.Log("Brain.Update: _escapeKeyOverrideCb");
                    _escapeKeyOverrideCb();
                }
                else if(UiManager.instance != null)
                {
                    FC.Debug.Log("Brain.Update: UiManager.GoBack");
                    UiManager.instance.GoBack();
                }
                else
                {
                    FC.Debug.Log("Brain.Update: UiManager is null");
                }
            }
        }

        // Space spins only in the slot machine state, and only while the slot machine object is
        // active in the hierarchy.
        if(Input.GetKeyUp( KeyCode.Space)
            && UiManager.instance != null
            && UiManager.instance._state == UiState.SlotMachine
            && SlotMachine.instance != null
            && SlotMachine.instance.gameObject != null
            && SlotMachine.instance.gameObject.activeInHierarchy )
        {
            UiManager.instance.SpinReels();
        }
    }

    public void CollectMemoryStats(bool startup = false)
    {
        FC.Debug.Log("Memory startup stats: " + this.GetMemoryDebugMessage());
    }

    /// <summary>
    /// Reports the persisted memory warning count (0 when there is no DataPersister) and the
    /// seconds since start-up, both formatted without decimals.
    /// </summary>
    public string GetMemoryDebugMessage()
    {
        string debugMessage = string.Format("warnings={0:N0}, secondsSinceGameStart={1:N0}", (DataPersister.instance != null ? DataPersister.instance._log.memoryWarnings : 0), Time.realtimeSinceStartup);
        return debugMessage.ToString();
    }

    /// <summary>
    /// Clears the warning count once no warning has arrived for 30 seconds. Each warning moves the
    /// deadline, so the loop waits again for the remaining time. Example: warnings at 100 s and 110
    /// s set the deadline to 130, then 140. The wait ends near 130, the loop waits 10 more, and the
    /// count resets at 140. _memoryReset keeps a single instance of this coroutine running.
    /// </summary>
    IEnumerator ResetMemoryWarning()
    {
        this._memoryReset = true;
        while ((this._resetMemoryWarningTime > 0f) && (this._resetMemoryWarningTime > Time.time))
        {
            yield return new WaitForSeconds(this._resetMemoryWarningTime - Time.time);
        }
        if (Time.time >= this._resetMemoryWarningTime)
        {
            FC.Debug.Log("ResetMemoryWarning: reset.");
            DataPersister.instance._log.memoryWarnings = 0;
        }
        this._memoryReset = false;
    }



    /// <summary>
    /// Ignored until fully loaded. Every warning counts, pushes the reset deadline back and unloads
    /// assets. The logged report, the tracking upload and the console clear happen at most once per
    /// 30 seconds.
    /// </summary>
    public void ReceivedMemoryWarning(string message)
    {
        if (!FullyLoaded)
        {
            return;
        }
        DataPersister.instance._log.memoryWarnings += 1;
        this._resetMemoryWarningTime = Time.time + 30f;
        // A running ResetMemoryWarning picks up the new deadline, so a second coroutine is not
        // started.
        if (!this._memoryReset)
        {
            StartCoroutine(this.ResetMemoryWarning());
        }
        UiManager.instance.UnloadAssets(0f);
        if (Time.time < this._nextMemoryWarning)
        {
            FC.Debug.Log("ReceivedMemoryWarning: need to wait");
            return;
        }
        this._nextMemoryWarning = Time.time + 30f;
        this.CollectMemoryStats(false);
        string debugMessage = null;
        string text2 = this.GetMemoryDebugMessage();
        debugMessage = "ReceivedMemoryWarning !!!!!!!!!!!!!!!: " + text2;
        FC.Debug.LogError(debugMessage);
        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug) { sub1 = TrackingEventSub1.memory_warning, cnt = DataPersister.instance._log.memoryWarnings, txt_val = text2, val = this._currentMemory[1] - this._startMemory[1] }, true);
        ConsoleLog.instance.Clear();
    }

    /// <summary>
    /// Single funnel for log output: forwards to any _logCallback subscribers and drops the message
    /// when there are none.
    /// </summary>
    public static void HandleLog(string logMessage, string stackTrace, LogType type)
    {
        if (_logCallback != null)
        {
            _logCallback(logMessage, stackTrace, type);
        }
    }

    /// <summary>
    /// Subscribers to _onUnhandledException are notified before the null checks, so they may
    /// receive null args. The exception is then logged with its type, message, terminating flag and
    /// stack trace. A non-Exception object is logged by its ToString, and a failure while
    /// formatting is caught and replaced by a fixed message.
    /// </summary>
    public void OnUnresolvedException(System.Object sender, UnhandledExceptionEventArgs args)
    {
        Brain.HandleLog("Brain.OnUnresolvedException", string.Empty, LogType.Log);
        if (Brain._onUnhandledException != null)
        {
            Brain._onUnhandledException(sender, args);
        }
        if (args == null)
        {
            return;
        }
        if(args.ExceptionObject == null)
        {
            return;
        }

        try
        {
            Type t = args.ExceptionObject.GetType();

            // ExceptionObject may be any object, so its type is checked before the cast to
            // Exception.
            if (t.IsSubclassOf(typeof(Exception)) || t == typeof(Exception))
            {
                Exception e = (Exception)args.ExceptionObject;
                string excType = e.ToString();
                string excMess = e.Message;
                string argIsTerminating = args.IsTerminating.ToString();
                string errMessage = "\n" + excType + ": " + excMess + "\nisTerminating(" + argIsTerminating + ")";
                Brain.HandleLog(errMessage, e.StackTrace, LogType.Exception);
            }
            else
            {
                string unknownMessage = "unknown";
                if (args.ExceptionObject != null)
                {
                    unknownMessage = args.ExceptionObject.ToString();
                }
                Brain.HandleLog("Unknown Exception Type: " + unknownMessage, string.Empty, LogType.Exception);
                //  ex is not of type System.Exception, and also it may be null
            }
        }
        catch
        {
            Brain.HandleLog("Failed to resolve exception", string.Empty, LogType.Exception);
        } 
    }

    /// <summary>
    /// Counts an accepted review request in the persisted log and uploads a rate=yes tracking
    /// event.
    /// </summary>
    void AskForReviewYes()
    {
        DataPersister.instance._log.ratedApp += 1;
        TrackingEngine.UploadEvent(
            new TrackingEvent(TrackingEventCategory.channel)
            {
                sub1 = TrackingEventSub1.rate,
                sub6 = TrackingEventSub6.yes.ToString(),
                cnt = 1d,
            },
            true);
    }

    /// <summary>
    /// Suppresses the dialog only when a full-screen window is open and the coin spew or the
    /// congrats screen is showing. In every other case it goes straight to
    /// DownloadingAndErrorDialog.ShowDialog.
    /// </summary>
    public void ShowDownloadingAndErrorDialog(DownloadingAndErrorDialog.DialogState dialogState, string internalError, Action onOneButtonCb = null, string oneButtonText = null, string genericError = null, string customTitle = null, bool stillShowTopBar = false, bool closeFromBlack = false)
    {
        FC.Debug.Log("ShowDownloadingAndErrorDialog: " + dialogState + ", " + internalError);
        if (UiManager.instance != null && UiManager.instance._currentFullScreenWindow != null)
        {
            if (SpewManager.instance != null)
            {
                if (SpewManager.instance.Shown())
                {
                    return;
                }
            }

            if (CongratsScreen.instance != null)
            {
                if (CongratsScreen.instance.Shown())
                {
                    return;
                }
            }
        }
        DownloadingAndErrorDialog.ShowDialog(dialogState, internalError, onOneButtonCb, oneButtonText, genericError, customTitle, stillShowTopBar, closeFromBlack);
    }

    /// <summary>
    /// Shows a generic error whose text serves as both the internal and the displayed message, with
    /// a Retry button by default.
    /// </summary>
    public void ShowGenericErrorMessage(string txt, Action cb = null, string buttonText = "Retry")
    {
        ShowDownloadingAndErrorDialog(DownloadingAndErrorDialog.DialogState.GenericError, txt, cb, buttonText, txt);
    }

    /// <summary>
    /// Info dialog whose text serves as both the internal and the displayed message; closeFromBlack
    /// is always true here.
    /// </summary>
    public void ShowGenericInfoMessage(string txt, Action cb = null, string buttonText = "OK", string customTitle = "Hollywood Casino", bool stillShowTopBar = false)
    {
        ShowDownloadingAndErrorDialog(DownloadingAndErrorDialog.DialogState.Info, txt, cb, buttonText, txt, customTitle, stillShowTopBar, true);
    }

    public void CancelIapFailWaiter()
    {
        if (_iapFailWaiter != null)
        {
            StopCoroutine(_iapFailWaiter);
        }
    }

    /// <summary>
    /// Restarts the 2-second delay before IAPManager.AfterFailWait, so repeated calls report once,
    /// 2 seconds after the last call.
    /// </summary>
    public void RunIapFailWaiter(string error)
    {
        CancelIapFailWaiter();
        _iapFailWaiter = StartCoroutine(IapFailWaiter(error));
    }

    IEnumerator IapFailWaiter(string error)
    {
        yield return new WaitForSeconds(2f);
        IAPManager.instance.AfterFailWait(error);
    }

    public void CancelIapQueryInventoryWaiter()
    {
        if (_iapQueryInvWaiter != null)
        {
            StopCoroutine(_iapQueryInvWaiter);
        }
    }

    /// <summary>
    /// Starts a 30-second query-inventory timeout that reports a failure to IAPManager unless
    /// cancelled first; a new call restarts the timer.
    /// </summary>
    public void RunIapQueryInventoryWaiter()
    {
        CancelIapQueryInventoryWaiter();
        _iapQueryInvWaiter = StartCoroutine(IapQueryInventoryWaiter());
    }

    IEnumerator IapQueryInventoryWaiter()
    {
        yield return new WaitForSeconds(30f);
        IAPManager.instance.QueryInventoryFailedEvent("Query Inventory timeout.");
    }

    public void CancelIapStoreWaiter()
    {
        if (_iapStoreWaiter != null)
        {
            StopCoroutine(_iapStoreWaiter);
        }
    }

    /// <summary>
    /// Starts a 30-second purchase timeout that reports a store failure with code 0 unless
    /// cancelled first; a new call restarts the timer.
    /// </summary>
    public void RunIapStoreWaiter()
    {
        CancelIapStoreWaiter();
        _iapStoreWaiter = StartCoroutine(IapStoreWaiter());
    }

    IEnumerator IapStoreWaiter()
    {
        yield return new WaitForSeconds(30f);
        IAPManager.instance.PurchaseFailedEvent("Store timeout.", 0);
    }

    /// <summary>
    /// Started and stopped by method name, since only coroutines started from a string can be
    /// stopped by that string. A new call replaces any running instance.
    /// </summary>
    public void RunSetPromoWaitForBilling(PromoResponse promo)
    {
        StopCoroutine("SetPromoWaitForBilling");
        StartCoroutine("SetPromoWaitForBilling", promo);
    }

    IEnumerator SetPromoWaitForBilling(PromoResponse promo)
    {
        yield return 0;
    }
}
