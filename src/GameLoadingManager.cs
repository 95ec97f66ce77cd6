using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Loads the game in stages, yielding between them so the progress bar can redraw.
/// </summary>
public class GameLoadingManager : MonoBehaviour 
{
    public GameObject _audioManager;
    public GameObject _importantStuff;
    public GameObject[] _sliders;
    public GameObject[] _slidersPhone;
    public GameObject[] _slidersTablet;
    public GameObject[] _educationSliders;
    public GameObject _congrats;

    public GameObject _vipManagerView;
    public GameObject _vipManagerWidescreen;

    public GameObject _paylines;
    public GameObject _promo;
    public GameObject _spewManager;
    public GameObject _bigWinText;

    public GameObject _uiManager;
    public GameSettings _gameSettings;

    public GameObject _bottomBar;

    public Transform _uiCanvas;

    public GameObject _themeSelector;

    public TreasurePrizeDefinitions _prizeDef;

	public TextAsset _defaultPaylineFile;
	public TextAsset _dynamicTuningFile;
	public TextAsset _expTextData;

	public TextAsset _forceResultsData;

    public Sprite[] _tournamentGuestSprites;

    public static GameLoadingManager instance;

    void Awake()
    {
        instance = this;

        // The loading singleton must exist before any RequestGameObjectLoad call below.
        AsynchronousLoadingManager.ManageSingleton();

        com.adjust.sdk.AdjustConfig adjustConfig = new com.adjust.sdk.AdjustConfig(
            "YOUR_ADJUST_APP_TOKEN",
            com.adjust.sdk.AdjustEnvironment.Production
        );

        adjustConfig.attributionChangedDelegate = FCAttribution.AdjustAttributionCallback;

        com.adjust.sdk.Adjust.start( adjustConfig );        // updates attribution

        StartCoroutine(LoadLobbyAssets());
    }

    /// <summary>
    /// Becomes true once the slot machine has loaded and the non-essential stage begins.
    /// </summary>
    static public bool _loaded;

	// Use this for initialization
	void Start()
    {
        HockeyAppAndroid._instance.StartCrashManager("YOUR_HOCKEYAPP_APP_ID");
	}

    IEnumerator LoadLobbyAssets()
    {
		// The persister is created before settings load, but started only after the Brain gets its
		// settings.
		new DataPersister();

        GameObjectLoadingRequest gameSettingsLoadingRequest = AsynchronousLoadingManager._instance.RequestGameObjectLoad("game-settings");

        // Game settings must finish loading before the Brain is configured and initialised.
        while (!gameSettingsLoadingRequest._resourceRequest.isDone)
        {
            yield return 1;
        }
        GameObject.Instantiate(gameSettingsLoadingRequest._resourceRequest.asset);
        
        var brain = Brain.instance;

        brain._gameSettings = _gameSettings;
        brain._gameConsts = new GameConsts();

		DataPersister.instance.Start();

		GameObject.Instantiate(_importantStuff);
		brain.Init();

        ScriptableObject.CreateInstance<FCWebView>();

        yield return 1;

        if (LoadingBackgroundController._instance != null)
        {
            // Progress values above 1 mark loading stages, rising from 1.1 to 1.5.
            LoadingBackgroundController._instance.SetProgress(1.1f);
        }

        new ServerTimeManager();

		brain._credits = new CreditBalanceModel();

        _prizeDef.LoadPrizes();

        GameObject.Instantiate(_audioManager);
        
        GameObjectLoadingRequest topBarLoadingRequest = AsynchronousLoadingManager._instance.RequestGameObjectLoad("Lobby Top Bar");
        GameObject.Instantiate(_bottomBar);

        yield return 1;

        // The bottom bar is created while the top bar is still loading; the promo and UI manager
        // wait until the top bar is done.
        while(!topBarLoadingRequest._resourceRequest.isDone) 
        {
            yield return 1;
        }
        GameObject.Instantiate(topBarLoadingRequest._resourceRequest.asset);

        if (LoadingBackgroundController._instance != null)
        {
            LoadingBackgroundController._instance.SetProgress(1.2f);
        }

        if (_promo != null) 
        {
            GameObject.Instantiate(_promo);
        }
        else
        {
            FC.Debug.LogError("Promo not set");
        }

        if (_uiManager != null)
        {
            GameObject.Instantiate(_uiManager);
        }
        else
        {
            FC.Debug.LogError("UIManager not set");
        }
        UITools.AddChild(_uiCanvas, _themeSelector);

        yield return 1;

        if (LoadingBackgroundController._instance != null)
        {
            LoadingBackgroundController._instance.SetProgress(1.3f);
        }

		// The slot machine stage is started as its own coroutine, so this coroutine ends here.
		StartCoroutine( LoadSlotMachineAssets() );
    }

	void LoadNonEssentialAssets()
	{
		new Tracking(Brain.instance);

		_loaded = true;

        if (LoadingBackgroundController._instance != null)
        {
            LoadingBackgroundController._instance.SetProgress(1.5f);
            LoadingBackgroundController._instance.FadeBackground();
        }

        StartCoroutine(Brain.instance.CheckFullyLoaded());
	}

	IEnumerator LoadSlotMachineAssets()
    {
        for (int i = 0; i < _sliders.Length; i++)
        {
            GameObject.Instantiate(_sliders[i]);
        }

        yield return 1;

        if (LoadingBackgroundController._instance != null)
        {
            LoadingBackgroundController._instance.SetProgress(1.33f);
        }

        // Widescreen devices get the phone sliders and all others get the tablet sliders.
        GameObject[] moreSliders = Brain._widescreen ? _slidersPhone : _slidersTablet;
        for (int i = 0; i < moreSliders.Length; i++)
        {
            GameObject.Instantiate(moreSliders[i]);
        }

        yield return 1;

        if (LoadingBackgroundController._instance != null)
        {
            LoadingBackgroundController._instance.SetProgress(1.36f);
        }

        GameObject.Instantiate(_congrats);

		// A game's own paylines prefab replaces the default one when it is set.
		if ( GameSettings.instance._customPaylines != null )
		{
			GameObject.Instantiate( GameSettings.instance._customPaylines );
		}
		else
		{
			GameObject.Instantiate(_paylines);
		}

        GameObject.Instantiate(_spewManager);
        GameObject.Instantiate(_bigWinText);
       
        yield return 1;

        if (LoadingBackgroundController._instance != null)
        {
            LoadingBackgroundController._instance.SetProgress(1.4f);
        }

        // The slot machine callback, not the end of this coroutine, runs the final loading stage.
        var slotMachineRequest = AsynchronousLoadingManager._instance.RequestComponentLoad<SlotMachine>(
            "SLOT MACHINE", 
            true,
            SetSlotMachineReference);

        yield return 1;

        while (!slotMachineRequest._resourceRequest.isDone)
        {
            yield return new WaitForEndOfFrame();
        }

        if (LoadingBackgroundController._instance != null)
        {
            LoadingBackgroundController._instance.SetProgress(1.45f);
        }
	}

    public IEnumerator LoadEducationSliders()
    {
        for (int i = 0; i < _educationSliders.Length; i++)
        {
            GameObject.Instantiate(_educationSliders[i]);
            // One education slider is created per frame to spread the cost.
            yield return 1;
        }
    }

	public void SetSlotMachineReference(SlotMachine slotMachineReference)
	{
		Brain.instance._slotMachine = slotMachineReference;
		// The Brain must hold the slot machine before tracking starts and the fully-loaded check
		// runs.
		LoadNonEssentialAssets();
	}
}
