// The boot scene and the prefabs the game loads by name, built in code: what the game's code reads
// at boot, with blank placeholders for art. Data comes from the files in Resources/.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

public static class BootScene
{
	public static void Build()
	{
		// The scene's objects, built inactive and woken in order (Unity fills fields before Awake).
		GameObject loading = Scene("Loading Background", typeof(LoadingBackgroundController));

		GameObject cameras = Scene("Cameras", typeof(CameraLocator));
		CameraLocator locator = cameras.GetComponent<CameraLocator>();
		locator._ui = Child(cameras, "UI Camera", typeof(Camera), typeof(tk2dCamera)).GetComponent<Camera>();
		locator._uiTk2d = locator._ui.GetComponent<tk2dCamera>();
		locator._reels = Child(cameras, "Reels Camera", typeof(Camera), typeof(tk2dCamera)).GetComponent<tk2dCamera>();
		locator._bigText = Child(cameras, "Big Text Camera", typeof(Camera)).GetComponent<Camera>();

		GameObject brainGo = Scene("Brain", typeof(Brain), typeof(BrainPrefab), typeof(BrainForPausing), typeof(ConsoleLog), typeof(HockeyAppAndroid));
		Brain brain = brainGo.GetComponent<Brain>();
		brain._brainPrefab = brainGo.GetComponent<BrainPrefab>();
		brain._offscreenCoinSpewLoc = Child(brainGo, "Offscreen Coin Spew").transform;
		brain._downloadingAndErrorDialog = DownloadingAndErrorDialogPrefab();

		GameObject glmGo = Scene("Game Loading Manager", typeof(GameLoadingManager));
		GameLoadingManager glm = glmGo.GetComponent<GameLoadingManager>();
		glm._importantStuff = Prefab("Important Stuff", typeof(TuningDataManager), typeof(FreeGiftManager), typeof(FCHelpshift), typeof(MusicController), typeof(DownloadManager), typeof(BetAmountsDataProvider));
		TextAsset betAmounts = Resources.Load<TextAsset>("Tuning/bet_amounts");
		glm._importantStuff.GetComponent<BetAmountsDataProvider>()._configs = new[] { 20f, 25f }.Select(lines => new BetAmountsDataProvider.BetAmountsConfig { _data = betAmounts, _numPaylines = lines }).ToArray();
		glm._audioManager = Prefab("Audio Manager", typeof(AudioPlayer));
		glm._bottomBar = BottomBar();
		glm._promo = Prefab("Promo", typeof(PromoWindow));
		glm._promo.GetComponent<PromoWindow>()._showImmediately = false;
		glm._uiManager = UiManagerPrefab();
		glm._themeSelector = ThemeSelector();
		glm._sliders = new GameObject[0];
		glm._slidersPhone = new GameObject[0];
		glm._slidersTablet = new GameObject[0];
		glm._educationSliders = new GameObject[0];
		glm._congrats = Prefab("Congrats", typeof(CongratsScreen));
		glm._paylines = Paylines();
		glm._spewManager = SpewManagerPrefab();
		glm._bigWinText = BigWinTextPrefab();
		glm._prizeDef = Child(glmGo, "Prize Definitions", typeof(TreasurePrizeDefinitions)).GetComponent<TreasurePrizeDefinitions>();
		glm._uiCanvas = Child(glmGo, "UI Canvas", typeof(Canvas)).transform;
		glm._defaultPaylineFile = Resources.Load<TextAsset>("Tuning/default_paylines");
		glm._expTextData = Resources.Load<TextAsset>("Tuning/xp_levels");
		glm._forceResultsData = Resources.Load<TextAsset>("Tuning/force_results");
		glm._dynamicTuningFile = Resources.Load<TextAsset>("Tuning/dynamic_tuning");
		glm._prizeDef._prizes = new TreasurePrize[5];
		for (int i = 0; i < 5; i++)
		{
			glm._prizeDef._prizes[i] = Part<TreasurePrize>(glm._prizeDef.gameObject, "Prize " + (TreasurePrizeType)(i + 1));
			glm._prizeDef._prizes[i]._type = (TreasurePrizeType)(i + 1);
		}

		GameObject settings = Prefab("game-settings", typeof(GameSettings), typeof(AudioPlayerGlobalAudio));
		EngineHost.RegisterResource("LoadableAssets/game-settings", settings);
		settings.GetComponent<GameSettings>()._themes = JsonConvert.DeserializeObject<SlotMachineLobbyConfig[]>(Resources.Load<TextAsset>("Themes/lobby").text);
		EngineHost.RegisterResource("LoadableAssets/Lobby Top Bar", TopBar());
		foreach (SlotMachineLobbyConfig theme in settings.GetComponent<GameSettings>()._themes)
		{
			EngineHost.RegisterResource("ThemeSelectorCards/" + theme._id, Prefab("Card " + theme._id, typeof(ThemeSelectorCard)));
			if (!theme._Download)
				EngineHost.RegisterResource("slot machine - " + theme._id.ToLower(), Machine(theme._id, Resources.Load<TextAsset>("Themes/" + theme._id).text, Resources.Load<TextAsset>("Themes/" + theme._id + "_tuning")));
		}
		foreach (string promo in new[] { "promos", "promos2" })
			EngineHost.RegisterResource("ThemeSelectorCards/" + promo, Prefab("Card " + promo, typeof(ThemeSelectorCard)));
		EngineHost.RegisterResource("LoadableAssets/SLOT MACHINE", SlotMachinePrefab());
		EngineHost.RegisterResource("Level Up Animation", LevelUpAnimation());
		EngineHost.BundleAssetBuilder = MachineFromBundle;

		foreach (GameObject g in new[] { loading, cameras, brainGo, glmGo }) g.SetActive(true);
	}

	// A scene object, inactive until Build wakes it.
	private static GameObject Scene(string name, params Type[] components)
	{
		GameObject g = new GameObject(name);
		g.SetActive(false);
		foreach (Type t in components) g.AddComponent(t);
		return g;
	}

	// A prefab: built inactive (no Awake), registered as an asset (out of the scene); Instantiate clones it active.
	private static GameObject Prefab(string name, params Type[] components)
	{
		GameObject g = Scene(name, components);
		EngineHost.RegisterResource("scene/" + name, g);
		return g;
	}

	private static GameObject Child(GameObject parent, string name, params Type[] components)
	{
		GameObject g = new GameObject(name);
		g.transform.SetParent(parent.transform, false);
		foreach (Type t in components) g.AddComponent(t);
		return g;
	}

	// The lobby's top bar: coins, level bar, back and options buttons.
	private static GameObject TopBar()
	{
		GameObject bar = Prefab("Lobby Top Bar", typeof(LobbyTopBar), typeof(UIComponent), typeof(RelativePosition));
		LobbyTopBar top = bar.GetComponent<LobbyTopBar>();
		top._mainScreenTop = bar.GetComponent<UIComponent>();
		top._bgRP = bar.GetComponent<RelativePosition>();
		top._background = Part<tk2dSlicedSprite>(bar, "Background");
		top._devModeText = Part<tk2dTextMesh>(bar, "Dev Mode Text");
		top._backButton = TkButton(bar, "Back Button", bar, "BackButtonPressed");
		tk2dFcButtonWrapper options = TkButton(bar, "Options Button", bar, "OptionsButtonPressed");
		tk2dFcButtonWrapper addCredits = TkButton(bar, "Add Credits Button", bar, "AddCreditsButton");
		top._optionsButton = options.transform;
		top._addCreditsButton = addCredits.transform;
		top._buttons = new[] { top._backButton, options, addCredits };
		top._coinBankFlyTarget = Child(bar, "Coin Bank Fly Target").transform;
		top._creditBalanceLobbyPos = Child(bar, "Credit Balance Lobby Pos").transform;
		top._creditBalanceGamePos = Child(bar, "Credit Balance Game Pos").transform;
		top._creditBalanceTournamentPos = Child(bar, "Credit Balance Tournament Pos").transform;
		top._coinHitFxPos = Child(bar, "Coin Hit Fx Pos").transform;
		top._creditBalance = Part<CreditBalance>(bar, "Credit Balance");
		top._creditBalance._textBox = Text(top._creditBalance.gameObject, "Text");
		top._creditBalance._coinTarget = top._creditBalance.transform;
		GameObject keys = Child(bar, "Keys", typeof(KeyManager), typeof(KeyManagerUI));
		top._keyManager = keys.GetComponent<KeyManager>();
		top._keyManagerUI = keys.GetComponent<KeyManagerUI>();
		top._keyManagerUI._text = Text(keys, "Key Count");
		top._keyManagerUI._keyLocator = Child(keys, "Key Locator").transform;
		top._keyManagerUI._panelT = keys.transform;
		top._keyManagerUI._posLobby = Child(bar, "Keys Lobby Pos").transform;
		top._keyManagerUI._posGame = Child(bar, "Keys Game Pos").transform;
		ExpManager xp = Part<ExpManager>(bar, "Exp Bar");
		xp._progressBar = Part<ProgressBarControl>(xp.gameObject, "Progress Bar");
		xp._progressBar._fill = Child(xp._progressBar.gameObject, "Fill").transform;
		xp._levelText = Text(xp.gameObject, "Level Text");
		xp._levelStarText = Text(xp.gameObject, "Level Star Text");
		xp._expText = Text(xp.gameObject, "Exp Text");
		xp._expBar = xp._progressBar.gameObject;
		xp._expBarBg = Child(xp.gameObject, "Exp Bar Bg");
		xp._star = Child(xp.gameObject, "Star").transform;
		xp._starT = xp._star;
		xp._starSprite = xp._star.gameObject.AddComponent<tk2dSprite>();
		xp._starRootT = Child(xp.gameObject, "Star Root").transform;
		xp._starSpewOrigin = Child(xp.gameObject, "Star Spew Origin").transform;
		return bar;
	}

	// The dialog for downloads (tuning, the cloud save) and errors: OK, or Get Help and Retry.
	private static DownloadingAndErrorDialog DownloadingAndErrorDialogPrefab()
	{
		GameObject go = Prefab("Downloading And Error Dialog", typeof(DownloadingAndErrorDialog));
		DownloadingAndErrorDialog dialog = go.GetComponent<DownloadingAndErrorDialog>();
		dialog._title = Text(go, "Title");
		dialog._mainText = Text(go, "Main Text");
		dialog._errorText = Text(go, "Error Text");
		dialog._progressBar = Part<UnityEngine.UI.Image>(go, "Progress Bar");
		dialog._allButtons = Child(go, "All Buttons");
		dialog._oneButtons = Child(go, "One Button");
		dialog._oneButtonText = Text(TkButton(dialog._oneButtons, "OK Button", go, "OnPress_Ok").gameObject, "Text");
		dialog._twoButtons = Child(go, "Two Buttons");
		dialog._twoButtonText1 = Text(TkButton(dialog._twoButtons, "Get Help Button", go, "OnPress_GetHelp").gameObject, "Text");
		dialog._twoButtonText2 = Text(TkButton(dialog._twoButtons, "Retry Button", go, "OnPress_Retry").gameObject, "Text");
		return dialog;
	}

	// The UI manager: the black screen behind windows, the middle of the main screen, the windows it opens.
	private static GameObject UiManagerPrefab()
	{
		GameObject go = Prefab("UI Manager", typeof(UiManager));
		UiManager ui = go.GetComponent<UiManager>();
		ui._canvas = Part<Canvas>(go, "Canvas");
		ui._black = Part<UnityEngine.UI.Image>(ui._canvas.gameObject, "Black");
		ui._black.gameObject.AddComponent<UnityEngine.UI.Button>();
		ui._mainScreenMiddle = Part<UIComponent>(go, "Main Screen Middle");
		GameObject dialog = Prefab("Generic Dialog", typeof(GenericDialog));
		GenericDialog generic = ui._genericDialog = dialog.GetComponent<GenericDialog>();
		generic._title1 = Text(dialog, "Title");
		generic._bodyText = Text(dialog, "Body Text");
		generic._yesButton = TkButton(dialog, "Yes Button", dialog, "YesButtonClicked").gameObject;
		generic._noButton = TkButton(dialog, "No Button", dialog, "NoButtonClicked").gameObject;
		generic._yesButtonText = Text(generic._yesButton, "Text");
		generic._noButtonText = Text(generic._noButton, "Text");
		GameObject options = Prefab("Options Screen", typeof(OptionsScreen));
		ui._screenOptions = options.GetComponent<OptionsScreen>();
		ui._screenOptions._musicToggle = Toggle(options, "Music Toggle");
		ui._screenOptions._soundEffectToggle = Toggle(options, "Sound Effect Toggle");
		ui._screenOptions._version = Text(options, "Version");
		ui._screenOptions._pdcvButtonText = Text(options, "PDCV Button Text");
		ui._screenOptions._themeSpecificPanels = new OptionsScreen.ThemeSpecificPanel[0];
		TkButton(options, "Close Button", options, "CloseButtonOnClick");
		return go;
	}

	// The tiled lobby (UILobby): pages of columns of theme tiles, built by the lobby from these prefabs.
	private static GameObject ThemeSelector()
	{
		GameObject go = Prefab("Theme Selector", typeof(RectTransform), typeof(CanvasGroup), typeof(UILobby));
		UILobby lobby = go.GetComponent<UILobby>();
		lobby._content = Child(go, "Content", typeof(RectTransform));
		GameObject scroll = Child(lobby._content, "Scroll View", typeof(RectTransform), typeof(UnityEngine.UI.ScrollRect));
		lobby._pageRoot = Child(scroll, "Page Root", typeof(RectTransform), typeof(UICenterOnChild)).GetComponent<RectTransform>();
		lobby._nextButton = Part<UnityEngine.UI.Button>(go, "Next Button");
		lobby._prevButton = Part<UnityEngine.UI.Button>(go, "Prev Button");
		lobby._preloader = Child(go, "Preloader");
		lobby._enableOnLoad = new GameObject[0];
		lobby._backgroundRectTrasnform = Child(go, "Background", typeof(RectTransform)).GetComponent<RectTransform>();
		lobby._maskPanel = Child(go, "Mask Panel");

		GameObject page = Prefab("Page", typeof(RectTransform), typeof(UIPage));
		page.GetComponent<UIPage>()._columnPrefab = Prefab("Column", typeof(RectTransform), typeof(UIColumn));
		lobby._pagePrefab = page;
		lobby._defaultTile = Tile<UITile>("Tile");
		lobby._promoTile = Tile<UITilePromo>("Promo Tile");
		lobby._emptyTile = Prefab("Empty Tile", typeof(RectTransform));
		return go;
	}

	private static GameObject Tile<T>(string name) where T : UITileBase
	{
		GameObject go = Prefab(name, typeof(RectTransform), typeof(Animator), typeof(T));
		T tile = go.GetComponent<T>();
		tile._backgroundSprite = Part<UnityEngine.UI.Image>(go, "Background");
		tile._titleSprite = Part<UnityEngine.UI.Image>(go, "Title");
		tile._lockObject = Child(go, "Lock");
		return go;
	}

	private static GameObject Paylines()
	{
		GameObject go = Prefab("Paylines", typeof(PaylineController));
		PaylineController pc = go.GetComponent<PaylineController>();
		pc._go = go;
		pc._t = go.transform;
		pc._colorsPrefab = Part<PaylineColors>(go, "Colors");
		pc._colorsPrefab._colors8 = new[] { Color.red, Color.green, Color.blue, Color.yellow, Color.cyan, Color.magenta, Color.white, Color.black };
		pc._colorsPrefab._colors = pc._colorsPrefab._colors8;
		pc._symbolHighlights = new System.Collections.Generic.List<SymbolHighlight>();
		for (int i = 0; i < 25; i++)
		{
			SymbolHighlight highlight = Part<SymbolHighlight>(go, "Symbol Highlight " + i);
			highlight._animSprite = highlight.gameObject.AddComponent<tk2dSpriteAnimator>();
			pc._symbolHighlights.Add(highlight);
		}
		return go;
	}

	// Coins, stars and tournament symbols that fly to the balances.
	private static GameObject SpewManagerPrefab()
	{
		GameObject go = Prefab("Spew Manager", typeof(SpewManager));
		SpewManager spew = go.GetComponent<SpewManager>();
		spew._coinParent = Child(go, "Coins").transform;
		spew._coins = Coins(spew._coinParent.gameObject, "Coin", 12);
		spew._stars = Coins(spew._coinParent.gameObject, "Star", 12);
		spew._tournamentSymbols = Coins(spew._coinParent.gameObject, "Tournament Symbol", 6);
		spew._coinHitFxPrefab = Prefab("Coin Hit Fx", typeof(CoinHitAnimation)).GetComponent<CoinHitAnimation>();
		spew._coinHitFxPrefab._particles = new ParticleSystem[0];
		spew._coinHitFxPrefabTablet = spew._coinHitFxPrefab;
		spew._upRotateCurve = spew._upRotateCurveEarly = spew._upRotateCurveLate = spew._debugRotateCurve = Bump;
		spew._prizeMoveCurve = Linear;
		return go;
	}

	private static TreasureCoin[] Coins(GameObject parent, string name, int count)
	{
		TreasureCoin[] coins = new TreasureCoin[count];
		for (int i = 0; i < count; i++)
		{
			coins[i] = Part<TreasureCoin>(parent, name + " " + i);
			coins[i]._topT = coins[i].transform;
			coins[i]._middleT = Child(coins[i].gameObject, "Middle").transform;
			coins[i].gameObject.SetActive(false);
		}
		return coins;
	}

	// The big win banners, under the big text camera.
	private static GameObject BigWinTextPrefab()
	{
		GameObject go = Prefab("Big Win Text", typeof(BigWinText));
		BigWinText big = go.GetComponent<BigWinText>();
		big._bigTextBigWin = Child(go, "Big Win").transform;
		big._bigWinText = Text(big._bigTextBigWin.gameObject, "Text");
		big._bigText5InARow = Child(go, "5 In A Row").transform;
		big._5InARowText = Text(big._bigText5InARow.gameObject, "Text");
		big._bigTextBonusXp = Child(go, "Bonus Xp").transform;
		big._bigTextBonusXpSprite = big._bigTextBonusXp.gameObject.AddComponent<tk2dSprite>();
		big._bigTextTournamentPoints = Child(go, "Tournament Points").transform;
		big._bigTextTournamentPointsSprite = big._bigTextTournamentPoints.gameObject.AddComponent<tk2dSprite>();
		big._coinsRoot = Child(go, "Coins").transform;
		big._customBigWin = new BigWinText.CustomBigWin { _t = Child(go, "Custom Big Win").transform };
		big._customBigWin._text = Text(big._customBigWin._t.gameObject, "Text");
		big._customBigWin._extraText = Text(big._customBigWin._t.gameObject, "Extra Text");
		big._customBigWin._fader = Part<SpriteRenderer>(big._customBigWin._t.gameObject, "Fader");
		TkButton(big._customBigWin._t.gameObject, "Custom Big Win Button", go, "CustomBigWinOnClick");
		return go;
	}

	// A theme's machine: its config (data from Resources/Themes/<id>.json, reel strips from <id>_tuning).
	// A downloaded machine's bundle holds its theme config ("slot machine - <id>") and its tuning ("<id>_tuning").
	private static UnityEngine.Object MachineFromBundle(string entry, TextAsset data, AssetBundle bundle)
	{
		string name = Path.GetFileNameWithoutExtension(entry);
		if (!name.StartsWith("slot machine - ")) return null;
		string id = name.Substring("slot machine - ".Length);
		return Machine(id, data.text, (TextAsset)bundle.LoadAsset(id + "_tuning", typeof(TextAsset)));
	}

	private static GameObject Machine(string id, string json, TextAsset tuning)
	{
		GameObject go = Prefab("slot machine - " + id.ToLower(), typeof(SlotMachineThemeConfig));
		SlotMachineThemeConfig config = go.GetComponent<SlotMachineThemeConfig>();
		JsonConvert.PopulateObject(json, config);
		config._tuningConfig = tuning;
		// The custom mechanics the theme names, each filled from its serialized fields, in one container.
		if (config._customMechanicsTypes != null)
		{
			config._customMechanicsContainer = Prefab("custom mechanics - " + id.ToLower());
			for (int i = 0; i < config._customMechanicsTypes.Length; i++)
				JsonConvert.PopulateObject(config._customMechanicsSerialized[i], config._customMechanicsContainer.AddComponent(typeof(Brain).Assembly.GetType(config._customMechanicsTypes[i])), new JsonSerializerSettings { Converters = { new TextAssetByPath() } });
		}
		config._config = new SlotMachineThemeConfig.NewConfig();
		// The theme's own UI object: the components its data names (bonus symbols, the free spins start screen).
		string[] uiComponents = Newtonsoft.Json.Linq.JObject.Parse(json)["_themeSpecificUIComponents"]?.ToObject<string[]>();
		if (uiComponents != null)
		{
			config._themeSpecificUIObjectPrefab = Prefab("theme ui - " + id.ToLower(), uiComponents.Select(c => typeof(Brain).Assembly.GetType(c)).ToArray());
			CustomFreeSpinsStartScreen start = config._themeSpecificUIObjectPrefab.GetComponent<CustomFreeSpinsStartScreen>();
			if (start != null) start._pickScreenPrefab = PickScreen();
		}
		config._music = new FCMusicClip();
		config._reelStart = new FCSoundClip();
		config._reelStop = new FCSoundClip();
		config._suspenseSound = new FCSoundClip();
		return go;
	}

	// A mechanic's text data (a TextAsset field) named in the theme data by its path in Resources.
	private class TextAssetByPath : JsonConverter<TextAsset>
	{
		public override TextAsset ReadJson(JsonReader reader, Type type, TextAsset existing, bool hasExisting, JsonSerializer serializer) { return Resources.Load<TextAsset>((string)reader.Value); }
		public override void WriteJson(JsonWriter writer, TextAsset value, JsonSerializer serializer) { throw new NotSupportedException(); }
	}

	// The free spins start screen's choices, one button per multipliers option ("Option x2x3x5"...).
	private static OptionPickScreen PickScreen()
	{
		GameObject go = Prefab("Free Spins Pick Screen", typeof(OptionPickScreen));
		foreach (FreeSpinsWithMultipliers.Multipliers m in Enum.GetValues(typeof(FreeSpinsWithMultipliers.Multipliers)))
		{
			OptionPickScreenButton option = Child(go, "Option " + m, typeof(tk2dButton), typeof(OptionPickScreenButton)).GetComponent<OptionPickScreenButton>();
			option._pickOptionId = m.ToString();
			option._multiplier = m;
		}
		return go.GetComponent<OptionPickScreen>();
	}

	// One reel: the window's mask (taking taps and drags), the scrolling background and the symbol
	// positions for 3 and 4 visible rows (one hidden row above and below).
	private static SlotReelDistance Reel()
	{
		GameObject go = Prefab("Reel", typeof(SlotReelDistance));
		SlotReelDistance reel = go.GetComponent<SlotReelDistance>();
		reel._t = go.transform;
		reel._reelMask = Child(go, "Reel Mask", typeof(ReelMask), typeof(tk2dButton)).GetComponent<ReelMask>();
		reel._bg = Part<ScrollingSprite>(go, "Reel Background");
		reel._symbolsPositions = new System.Collections.Generic.List<SlotReelDistance.SymbolsPosition>();
		foreach (int visible in new[] { 3, 4 })
		{
			float h = visible == 3 ? 160f : 125f, bottom = -(visible + 1) * h / 2f;
			SlotReelDistance.SymbolsPosition sp = new SlotReelDistance.SymbolsPosition { _numberOfSymbols = visible, _positions = new Transform[visible + 2] };
			for (int i = 0; i < sp._positions.Length; i++)
			{
				sp._positions[i] = Child(go, "Position " + visible + "x" + i).transform;
				sp._positions[i].localPosition = new Vector3(0f, bottom + i * h, 0f);
			}
			sp._topSymbolY = -bottom;
			sp._removeSymbolY = bottom - 0.85f * h;
			sp._bounceBackY = -0.2f * h;
			reel._symbolsPositions.Add(sp);
		}
		return reel;
	}

	// The level-up chests (one per prize, LevelUpModel gives 2): pick chests (or Accept to open them all), then a click goes on.
	private static GameObject LevelUpAnimation()
	{
		GameObject go = Prefab("Level Up Animation", typeof(LevelUpAnimationNew));
		LevelUpAnimationNew levelUp = go.GetComponent<LevelUpAnimationNew>();
		levelUp._levelLabel = Text(go, "Level Label");
		levelUp._prizeViewPrefabs = new System.Collections.Generic.List<TreasurePrizeAnimator>();
		for (int i = 1; i <= 5; i++)
		{
			TreasurePrizeAnimator view = Prefab("Prize View " + (TreasurePrizeType)i, typeof(TreasurePrizeAnimator)).GetComponent<TreasurePrizeAnimator>();
			view._type = (TreasurePrizeType)i;
			view._sprite = view.gameObject.AddComponent<tk2dSprite>();
			levelUp._prizeViewPrefabs.Add(view);
		}
		levelUp._chestsRoot = Child(go, "Chests");
		levelUp._chestsArt = Child(levelUp._chestsRoot, "Chests Art").transform;
		levelUp._chests = new TreasureChestButton[2];
		levelUp._chestsPositions = new Transform[2];
		for (int i = 0; i < 2; i++)
		{
			levelUp._chests[i] = Child(levelUp._chestsRoot, "Chest " + (i + 1), typeof(tk2dButton), typeof(TreasureChestButton)).GetComponent<TreasureChestButton>();
			levelUp._chestsPositions[i] = levelUp._chests[i].transform;
		}
		tk2dFcButtonWrapper accept = TkButton(go, "Accept Button", go, "GUIAcceptButtonClicked");
		levelUp._acceptButtonLabel = Text(accept.gameObject, "Label");
		levelUp._enabledGameObjects = new[] { accept.gameObject };
		accept.gameObject.SetActive(false);
		levelUp._userInputListener = TkButton(go, "User Input Listener", go, "GUIUserClicked").gameObject;
		levelUp._userInputListener.SetActive(false);
		return go;
	}

	// The slot machine that every theme skins: reels of pooled symbols, spin and bet buttons.
	private static GameObject SlotMachinePrefab()
	{
		GameObject go = Prefab("SLOT MACHINE", typeof(SlotMachine), typeof(SymbolCollectionManager), typeof(InformationMessages), typeof(SymbolAnimationSkinOverrides));
		SlotMachine sm = go.GetComponent<SlotMachine>();
		sm._t = go.transform;
		sm._go = go;
		sm._symbolCollectionManager = go.GetComponent<SymbolCollectionManager>();
		sm._symbolCollectionManager._starSymbol = new Symbol { _value = SymbolValue.Xp_Star, _name = "Star" };
		sm._genericBigWin = Part<BigWinTextSkin>(go, "Generic Big Win");
		sm._genericBigWin._labels = sm._genericBigWin._freeSpinsLabels = new BigWinTextSkin.RangedLabel[0];
		sm._reelsHolder = Child(go, "Reels").transform;
		sm._baseUiZTransform = Child(go, "Base UI Z").transform;
		// The reels' feel (times in seconds), chosen for the stand-in: a 2 s spin, reels stopping from 1 s.
		sm._REEL_TOTAL_SPIN_TIME = 2f;
		sm._TIME_BEFORE_FIRST_REEL_STOPS = 1f;
		sm._DELAY_BETWEEN_REELS_TO_START_SPIN = 0.05f;
		sm._BOUNCE_BACK_PERCENTAGE_OF_SYMBOL_HEIGHT = 0.2f;
		sm._BOUNCE_BACK_TIME_SECONDS = 0.15f;
		sm._BOUNCE_BACK_TIME_SECONDS_SUDDEN_STOP = 0.1f;
		sm._REEL_SPEED_SUDDEN_STOP_TUNER = 20;
		sm._DISTANCE_ALGO_EASE = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
		sm._DISTANCE_ALGO_EASE_PER_REEL = sm._DISTANCE_ALGO_EASE_PER_REEL_SUSPENSE = new AnimationCurve[0];
		sm._REEL_PADDING = SlotMachine._DEFAULT_REEL_PADDING;
		OffScreenCameras offScreen = Part<OffScreenCameras>(go, "Off Screen Cameras");
		offScreen._cameraPrefab = Prefab("Off Screen Camera", typeof(Camera), typeof(tk2dCamera)).GetComponent<tk2dCamera>();
		offScreen._animationsRoot = offScreen.transform;
		sm._reelPrefab = Reel();
		SlotReelSymbol symbol = sm._symbolPrefab = Prefab("Symbol", typeof(SlotReelSymbol)).GetComponent<SlotReelSymbol>();
		symbol._t = symbol.transform;
		symbol._sprite = Part<tk2dSprite>(symbol.gameObject, "Sprite");
		symbol._spriteMeshRenderer = symbol._sprite.gameObject.AddComponent<MeshRenderer>();
		symbol._spriteArt = Part<SpriteRenderer>(symbol.gameObject, "Sprite Art");
		symbol._text = Part<tk2dTextMesh>(symbol.gameObject, "Text");
		symbol._animationSprite = Part<tk2dSpriteAnimator>(symbol.gameObject, "Animation");
		GameObject ui = Child(go, "Slot Machine UI", typeof(UiManagerSlotMachine));
		UiManagerSlotMachine smUi = ui.GetComponent<UiManagerSlotMachine>();
		sm._uiManagerSlotMachine = smUi;
		smUi._anchors = new tk2dCameraAnchor[0];
		smUi._reels = sm._reelsHolder;
		smUi._spinButton = TkButton(ui, "Spin Button", ui, "ButtonSpinReels");
		smUi._betPlus = TkButton(ui, "Bet Plus", ui, "ButtonBetIncrease");
		smUi._betMinus = TkButton(ui, "Bet Minus", ui, "ButtonBetDecrease");
		smUi._maxBet = TkButton(ui, "Max Bet", ui, "ButtonMaxBet");
		smUi._slotMachineButtons = new[] { smUi._spinButton, smUi._betPlus, smUi._betMinus, smUi._maxBet };
		foreach (CreditBalance.CreditBalanceType type in new[] { CreditBalance.CreditBalanceType.LastWin, CreditBalance.CreditBalanceType.BetAmount })
		{
			CreditBalance balance = Part<CreditBalance>(ui, type.ToString());
			balance._type = type;
			balance._textBox = Text(balance.gameObject, "Text");
		}
		smUi._xPaysY = Text(ui, "X Pays Y");
		smUi._youWonX = Text(ui, "You Won X");
		return go;
	}

	// The lobby's bottom bar (uGUI): the timed bonus.
	private static GameObject BottomBar()
	{
		GameObject bar = Prefab("Lobby Bottom Bar", typeof(RectTransform), typeof(LobbyBottomBar), typeof(uGUICanvasAutoScaler));
		bar.GetComponent<LobbyBottomBar>()._buttons = new tk2dFcButtonWrapper[0];
		Bonus bonus = Part<Bonus>(bar, "Bonus");
		bonus._displayButton = Part<UnityEngine.UI.Button>(bonus.gameObject, "Display Button");
		bonus._offButton = Part<UnityEngine.UI.Button>(bonus.gameObject, "Off Button");
		bonus._offButton.targetGraphic = bonus._offButton.gameObject.AddComponent<UnityEngine.UI.Image>();
		bonus._displayDecoration = Child(bonus.gameObject, "Display Decoration");
		bonus._fbConnectObject = Child(bonus.gameObject, "FB Connect");
		bonus._displayText = Part<TMPro.TextMeshProUGUI>(bonus.gameObject, "Display Text");
		bonus._coinSource = Child(bonus.gameObject, "Coin Source");
		bonus._coinSprite = Child(bonus.gameObject, "Coin Sprite");
		return bar;
	}

	private static AnimationCurve Linear { get { return new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f)); } }
	private static AnimationCurve Bump { get { return new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f)); } }

	private static T Part<T>(GameObject parent, string name) where T : Component
	{
		return Child(parent, name, typeof(T)).GetComponent<T>();
	}

	// A tk2d button that sends message to target when clicked.
	private static tk2dFcButtonWrapper TkButton(GameObject parent, string name, GameObject target, string message)
	{
		GameObject g = Child(parent, name, typeof(tk2dButton), typeof(tk2dFcButtonWrapper));
		tk2dButton b = g.GetComponent<tk2dButton>();
		b.targetObject = target;
		b.messageName = message;
		return g.GetComponent<tk2dFcButtonWrapper>();
	}

	private static SlideToggleControl Toggle(GameObject parent, string name)
	{
		SlideToggleControl toggle = Part<SlideToggleControl>(parent, name);
		toggle._knob = Child(toggle.gameObject, "Knob").transform;
		return toggle;
	}

	private static TextBoxProxy Text(GameObject parent, string name)
	{
		return Child(parent, name, typeof(TMPro.TextMeshPro), typeof(TextBoxProxy)).GetComponent<TextBoxProxy>();
	}
}
