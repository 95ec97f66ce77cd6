// The boot scene and the prefabs the game loads by name, built in code: what the game's code reads
// at boot, with blank placeholders for art. Data comes from the files in Resources/.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Builds every object the game reads at boot and registers the loadable ones with EngineHost.
/// Build is the only public entry; the other methods are helpers it calls, directly or through each
/// other. The only state they share is PrizeTypes. Every object is assembled while inactive, so no
/// component's Awake runs before its fields are wired. The four scene roots are switched on only at
/// the end of Build.
/// </summary>
public static class BootScene
{
	/// <summary>
	/// Read by index in two places: Build's prize loop (i from 0 to 4) and LevelUpAnimation (i from
	/// 1 to 5, as i - 1). Both loops hard-code five, so this array must keep at least five entries
	/// or they throw IndexOutOfRangeException.
	/// </summary>
	private static readonly TreasurePrizeType[] PrizeTypes = { TreasurePrizeType.CoinVariableAmount, TreasurePrizeType.ExperienceVariableAmount, TreasurePrizeType.Key, TreasurePrizeType.VIPPoints, TreasurePrizeType.MaxBet };

	/// <summary>
	/// Three steps run in order: the scene roots are wired, the loadable assets are registered, and
	/// EngineHost.BundleAssetBuilder is set. Activation comes last, so any Awake that looks up a
	/// registered resource or the bundle builder finds it already in place.
	/// </summary>
	public static void Build()
	{
		// The scene's objects, built inactive and woken in order (Unity fills fields before Awake).
		GameObject loading = Scene("Loading Background", typeof(LoadingBackgroundController));

		// Built with Scene, not Prefab, so this object is part of the scene and is not registered
		// as a resource.
		GameObject cameras = Scene("Cameras", typeof(CameraLocator));
		CameraLocator locator = cameras.GetComponent<CameraLocator>();
		// The UI camera child carries both a Camera and a tk2dCamera. _ui and _uiTk2d (next line)
		// therefore refer to components on the same object.
		locator._ui = Child(cameras, "UI Camera", typeof(Camera), typeof(tk2dCamera)).GetComponent<Camera>();
		locator._uiTk2d = locator._ui.GetComponent<tk2dCamera>();
		// For the reels camera only the tk2dCamera is stored; its Camera component is added but
		// not referenced here.
		locator._reels = Child(cameras, "Reels Camera", typeof(Camera), typeof(tk2dCamera)).GetComponent<tk2dCamera>();
		locator._bigText = Child(cameras, "Big Text Camera", typeof(Camera)).GetComponent<Camera>();

		// All five components share one object and wake together when Build activates brainGo.
		GameObject brainGo = Scene("Brain", typeof(Brain), typeof(BrainPrefab), typeof(BrainForPausing), typeof(ConsoleLog), typeof(HockeyAppAndroid));
		Brain brain = brainGo.GetComponent<Brain>();
		brain._brainPrefab = brainGo.GetComponent<BrainPrefab>();
		brain._offscreenCoinSpewLoc = Child(brainGo, "Offscreen Coin Spew").transform;
		// The dialog is a separate, inactive prefab and not a child of Brain, so Brain holds a
		// template rather than a live window.
		brain._downloadingAndErrorDialog = DownloadingAndErrorDialogPrefab();

		GameObject glmGo = Scene("Game Loading Manager", typeof(GameLoadingManager));
		GameLoadingManager glm = glmGo.GetComponent<GameLoadingManager>();
		// Prefab keeps these components asleep, so GameLoadingManager receives a template holding
		// the managers, not running instances.
		glm._importantStuff = Prefab("Important Stuff", typeof(TuningDataManager), typeof(FreeGiftManager), typeof(FCHelpshift), typeof(MusicController), typeof(DownloadManager), typeof(BetAmountsDataProvider));
		glm._importantStuff.AddComponent<FCDownloadManagerSimple>();
		// Loaded once and shared: both bet configs below point at this same TextAsset.
		// Resources.Load gives null if Tuning/bet_amounts is missing, and both configs then carry
		// null data.
		TextAsset betAmounts = Resources.Load<TextAsset>("Tuning/bet_amounts");
		// One config per payline count. Traced through: _configs[0] gets 20 lines and _configs[1]
		// gets 25, both with the same betAmounts data.
		glm._importantStuff.GetComponent<BetAmountsDataProvider>()._configs = new[] { 20f, 25f }.Select(lines => new BetAmountsDataProvider.BetAmountsConfig { _data = betAmounts, _numPaylines = lines }).ToArray();
		glm._audioManager = Prefab("Audio Manager", typeof(AudioPlayer));
		glm._bottomBar = BottomBar();
		// One prefab serves both the standard and the widescreen field.
		glm._vipManagerView = glm._vipManagerWidescreen = VipManagerViewPrefab();
		glm._promo = Prefab("Promo", typeof(PromoWindow));
		glm._promo.GetComponent<PromoWindow>()._showImmediately = false;
		glm._promo.GetComponent<PromoWindow>()._readyForBonusWheel = true;
		glm._uiManager = UiManagerPrefab();
		glm._bottomBar.GetComponentInChildren<LobbyBottomBarUnified>(true)._giftBoxWindowPrefab = glm._uiManager.GetComponent<UiManager>()._giftBoxWindow.gameObject;
		glm._themeSelector = ThemeSelector();
		// Empty arrays rather than null, so code that loops over the slider lists finds zero
		// entries.
		glm._sliders = new GameObject[0];
		glm._slidersPhone = new GameObject[0];
		glm._slidersTablet = new GameObject[0];
		glm._educationSliders = new GameObject[0];
		glm._congrats = Prefab("Congrats", typeof(CongratsScreen));
		// The Congrats prefab's parts are children of the prefab itself, so they are cloned with
		// it.
		glm._congrats.GetComponent<CongratsScreen>()._customDialogBg = Part<tk2dSprite>(glm._congrats, "Custom Dialog Bg");
		glm._congrats.GetComponent<CongratsScreen>()._amountText = Text(glm._congrats, "Amount");
		// The Collect button sends "CollectClicked" to the Congrats root, where CongratsScreen is.
		TkButton(glm._congrats, "Collect Button", glm._congrats, "CollectClicked");
		glm._paylines = Paylines();
		glm._spewManager = SpewManagerPrefab();
		glm._bigWinText = BigWinTextPrefab();
		// This and the UI Canvas are children of the scene object, not prefabs, so they wake with
		// glmGo at the end of Build.
		glm._prizeDef = Child(glmGo, "Prize Definitions", typeof(TreasurePrizeDefinitions)).GetComponent<TreasurePrizeDefinitions>();
		glm._uiCanvas = Child(glmGo, "UI Canvas", typeof(Canvas)).transform;
		// Each of these four loads gives null if its file is missing from Resources/Tuning.
		glm._defaultPaylineFile = Resources.Load<TextAsset>("Tuning/default_paylines");
		glm._expTextData = Resources.Load<TextAsset>("Tuning/xp_levels");
		glm._forceResultsData = Resources.Load<TextAsset>("Tuning/force_results");
		glm._dynamicTuningFile = Resources.Load<TextAsset>("Tuning/dynamic_tuning");
		// One TreasurePrize per PrizeTypes entry, each on its own child. Traced for i = 2: the
		// child is "Prize Key" and its _type is TreasurePrizeType.Key.
		glm._prizeDef._prizes = new TreasurePrize[5];
		for (int i = 0; i < 5; i++)
		{
			glm._prizeDef._prizes[i] = Part<TreasurePrize>(glm._prizeDef.gameObject, "Prize " + PrizeTypes[i]);
			glm._prizeDef._prizes[i]._type = PrizeTypes[i];
		}

		// Registered twice: once by Prefab as "scene/game-settings", and once below under the key
		// the game loads.
		GameObject settings = Prefab("game-settings", typeof(GameSettings), typeof(AudioPlayerGlobalAudio));
		EngineHost.RegisterResource("LoadableAssets/game-settings", settings);
		// The lobby theme list comes from JSON in Resources/Themes/lobby. A missing file leaves
		// Resources.Load null, and .text then throws NullReferenceException. The foreach below
		// also needs the array that DeserializeObject returns to be non-null.
		settings.GetComponent<GameSettings>()._themes = JsonConvert.DeserializeObject<SlotMachineLobbyConfig[]>(Resources.Load<TextAsset>("Themes/lobby").text);
		// TopBar also registers itself as "scene/Lobby Top Bar", so the same object sits under two
		// keys.
		EngineHost.RegisterResource("LoadableAssets/Lobby Top Bar", TopBar());
		// Every theme gets a selector card. Only themes not marked _Download get their machine
		// built here from Resources. For example, an id "Gems" is read from "Themes/Gems" and
		// "Themes/Gems_tuning" and registered as "slot machine - gems". Downloaded themes get
		// their machine later, through AssetFromBundle.
		foreach (SlotMachineLobbyConfig theme in settings.GetComponent<GameSettings>()._themes)
		{
			EngineHost.RegisterResource("ThemeSelectorCards/" + theme._id, Prefab("Card " + theme._id, typeof(ThemeSelectorCard)));
			if (!theme._Download)
				EngineHost.RegisterResource("slot machine - " + theme._id.ToLower(), Machine(theme._id, Resources.Load<TextAsset>("Themes/" + theme._id).text, Resources.Load<TextAsset>("Themes/" + theme._id + "_tuning")));
		}
		// The two promo cards use fixed keys and are not driven by the lobby data.
		foreach (string promo in new[] { "promos", "promos2" })
			EngineHost.RegisterResource("ThemeSelectorCards/" + promo, Prefab("Card " + promo, typeof(ThemeSelectorCard)));
		EngineHost.RegisterResource("LoadableAssets/SLOT MACHINE", SlotMachinePrefab());
		EngineHost.RegisterResource("Level Up Animation", LevelUpAnimation());
		// From here on, entries of downloaded bundles are turned into objects by AssetFromBundle,
		// which builds machines and promos on demand with the same helpers.
		EngineHost.BundleAssetBuilder = AssetFromBundle;

		// Activation runs Awake in this order: loading background, cameras, Brain, then the
		// loading manager. An Awake in a later object can therefore rely on the earlier ones
		// already being awake.
		foreach (GameObject g in new[] { loading, cameras, brainGo, glmGo }) g.SetActive(true);
	}

	// A scene object, inactive until Build wakes it.
	private static GameObject Scene(string name, params Type[] components)
	{
		// Deactivated before any AddComponent. Components added to an inactive object do not get
		// Awake until it is activated, so fields set after this call are seen by Awake.
		GameObject g = new GameObject(name);
		g.SetActive(false);
		foreach (Type t in components) g.AddComponent(t);
		return g;
	}

	// A prefab: built inactive (no Awake), registered as an asset (out of the scene); Instantiate clones it active.
	private static GameObject Prefab(string name, params Type[] components)
	{
		// Reuses Scene, so the prefab stays inactive. The key is "scene/" plus the name, for
		// example "scene/Paytable".
		GameObject g = Scene(name, components);
		EngineHost.RegisterResource("scene/" + name, g);
		return g;
	}

	/// <summary>
	/// A plain child: it is not deactivated itself, but under an inactive prefab or scene root it
	/// counts as inactive until the root wakes.
	/// </summary>
	private static GameObject Child(GameObject parent, string name, params Type[] components)
	{
		GameObject g = new GameObject(name);
		// worldPositionStays is false, so the child keeps its default local position, rotation and
		// scale under the parent.
		g.transform.SetParent(parent.transform, false);
		foreach (Type t in components) g.AddComponent(t);
		return g;
	}

	// The lobby's top bar: coins, level bar, back and options buttons.
	private static GameObject TopBar()
	{
		// Built as a prefab here; Build also registers the returned object under
		// "LoadableAssets/Lobby Top Bar".
		GameObject bar = Prefab("Lobby Top Bar", typeof(LobbyTopBar), typeof(UIComponent), typeof(RelativePosition));
		LobbyTopBar top = bar.GetComponent<LobbyTopBar>();
		top._mainScreenTop = bar.GetComponent<UIComponent>();
		top._bgRP = bar.GetComponent<RelativePosition>();
		top._background = Part<tk2dSlicedSprite>(bar, "Background");
		top._devModeText = Part<tk2dTextMesh>(bar, "Dev Mode Text");
		// All three buttons send their message to the bar root, where LobbyTopBar is. _buttons
		// below lists them in the order back, options, add credits.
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
		// The coin fly target is the balance's own transform, not a separate child.
		top._creditBalance._coinTarget = top._creditBalance.transform;
		GameObject keys = Child(bar, "Keys", typeof(KeyManager), typeof(KeyManagerUI));
		top._keyManager = keys.GetComponent<KeyManager>();
		top._keyManagerUI = keys.GetComponent<KeyManagerUI>();
		top._keyManagerUI._text = Text(keys, "Key Count");
		top._keyManagerUI._keyLocator = Child(keys, "Key Locator").transform;
		top._keyManagerUI._panelT = keys.transform;
		top._keyManagerUI._posLobby = Child(bar, "Keys Lobby Pos").transform;
		top._keyManagerUI._posGame = Child(bar, "Keys Game Pos").transform;
		// The key window is its own prefab (registered as "scene/Key Manager Window"); its parts
		// and buttons are children of that prefab, not of the bar.
		KeyManagerWindow keyWindow = top._keyManagerUI._keyManagerWindowPrefab = Prefab("Key Manager Window", typeof(KeyManagerWindow)).GetComponent<KeyManagerWindow>();
		keyWindow._themeIconRoot = Child(keyWindow.gameObject, "Theme Icon").transform;
		keyWindow._debugObjects = new GameObject[0];
		keyWindow._unlockedPanel = Child(keyWindow.gameObject, "Unlocked Panel").transform;
		keyWindow._keyCountText = Text(keyWindow._unlockedPanel.gameObject, "Key Count");
		keyWindow._smallKeyT = Child(keyWindow._unlockedPanel.gameObject, "Small Key Target").transform;
		TkButton(keyWindow._unlockedPanel.gameObject, "Buy Button", keyWindow.gameObject, "BuyOnClick");
		keyWindow._lockedPanel = Child(keyWindow.gameObject, "Locked Panel").transform;
		keyWindow._lockedTitle = Text(keyWindow._lockedPanel.gameObject, "Title");
		// A prefab with only a Transform; the key UI holds its transform as the template.
		top._keyManagerUI._smallKeyPreafab = Prefab("Small Key").transform;
		TkButton(keyWindow.gameObject, "Close Button", keyWindow.gameObject, "CloseButtonOnClick");
		// The experience bar and its parts are children of the top bar, so they are cloned with
		// it.
		ExpManager xp = Part<ExpManager>(bar, "Exp Bar");
		xp._progressBar = Part<ProgressBarControl>(xp.gameObject, "Progress Bar");
		xp._progressBar._fill = Child(xp._progressBar.gameObject, "Fill").transform;
		xp._levelText = Text(xp.gameObject, "Level Text");
		xp._levelStarText = Text(xp.gameObject, "Level Star Text");
		xp._expText = Text(xp.gameObject, "Exp Text");
		// _expBar is the progress bar's own object, not a separate child.
		xp._expBar = xp._progressBar.gameObject;
		xp._expBarBg = Child(xp.gameObject, "Exp Bar Bg");
		xp._star = Child(xp.gameObject, "Star").transform;
		// _star and _starT hold the same transform.
		xp._starT = xp._star;
		xp._starSprite = xp._star.gameObject.AddComponent<tk2dSprite>();
		xp._starRootT = Child(xp.gameObject, "Star Root").transform;
		xp._starSpewOrigin = Child(xp.gameObject, "Star Spew Origin").transform;
		return bar;
	}

	// The dialog for downloads (tuning, the cloud save) and errors: OK, or Get Help and Retry.
	private static DownloadingAndErrorDialog DownloadingAndErrorDialogPrefab()
	{
		// The dialog's buttons all send their messages to this root object, where
		// DownloadingAndErrorDialog is. Each label is a Text child of its button.
		GameObject go = Prefab("Downloading And Error Dialog", typeof(DownloadingAndErrorDialog));
		DownloadingAndErrorDialog dialog = go.GetComponent<DownloadingAndErrorDialog>();
		dialog._title = Text(go, "Title");
		dialog._mainText = Text(go, "Main Text");
		dialog._errorText = Text(go, "Error Text");
		dialog._progressBar = Part<UnityEngine.UI.Image>(go, "Progress Bar");
		dialog._allButtons = Child(go, "All Buttons");
		dialog._oneButtons = Child(go, "One Button");
		// The OK button is nested under the "One Button" group and the other two under "Two
		// Buttons", so the dialog can switch between them by group.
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
		// The coin store is a separate prefab (see CoinStore); the UI manager holds its IAPScreen
		// component.
		ui._screenIap = CoinStore();
		ui._canvas = Part<Canvas>(go, "Canvas");
		ui._black = Part<UnityEngine.UI.Image>(ui._canvas.gameObject, "Black");
		// The black backdrop also carries a uGUI Button, with no listener added here.
		ui._black.gameObject.AddComponent<UnityEngine.UI.Button>();
		ui._mainScreenMiddle = Part<UIComponent>(go, "Main Screen Middle");
		// Fills the five tournament window fields of ui (see TournamentScreens).
		TournamentScreens(ui);
		GameObject dialog = Prefab("Generic Dialog", typeof(GenericDialog));
		GenericDialog generic = ui._genericDialog = dialog.GetComponent<GenericDialog>();
		generic._title1 = Text(dialog, "Title");
		generic._bodyText = Text(dialog, "Body Text");
		generic._yesButton = TkButton(dialog, "Yes Button", dialog, "YesButtonClicked").gameObject;
		generic._noButton = TkButton(dialog, "No Button", dialog, "NoButtonClicked").gameObject;
		generic._yesButtonText = Text(generic._yesButton, "Text");
		generic._noButtonText = Text(generic._noButton, "Text");
		GameObject conflict = Prefab("Device Guid Conflict Dialog", typeof(DeviceGuidConflictDialog));
		ui._deviceGuidConflictDialog = conflict.GetComponent<DeviceGuidConflictDialog>();
		// The "Use This Device" button sends "Retry" to the conflict dialog.
		TkButton(conflict, "Use This Device Button", conflict, "Retry");
		GameObject version = Prefab("New Version Available Dialog", typeof(NewVersionAvailableDialog));
		NewVersionAvailableDialog upgrade = ui._screenNewVersionAvailableRequired = version.GetComponent<NewVersionAvailableDialog>();
		upgrade._hiddenSectionIos = Child(version, "Hidden Section iOS");
		upgrade._hiddenSectionAndroid = Child(version, "Hidden Section Android");
		upgrade._bottomSection = Child(version, "Bottom Section");
		upgrade._topText = Child(version, "Top Text").transform;
		upgrade._upgradeButton = TkButton(version, "Upgrade Button", version, "UpgradeClicked").transform;
		upgrade._noThanksButton = TkButton(version, "No Thanks Button", version, "NoThanksButtonClicked").gameObject;
		// The close button and the No Thanks button send the same message, so both act alike.
		upgrade._closeButton = TkButton(version, "Close Version Button", version, "NoThanksButtonClicked").gameObject;
		GameObject options = Prefab("Options Screen", typeof(OptionsScreen));
		ui._screenOptions = options.GetComponent<OptionsScreen>();
		ui._screenOptions._musicToggle = Toggle(options, "Music Toggle");
		ui._screenOptions._soundEffectToggle = Toggle(options, "Sound Effect Toggle");
		ui._screenOptions._version = Text(options, "Version");
		ui._screenOptions._pdcvButtonText = Text(options, "PDCV Button Text");
		// Empty, so no theme-specific option panels are configured.
		ui._screenOptions._themeSpecificPanels = new OptionsScreen.ThemeSpecificPanel[0];
		TkButton(options, "Close Button", options, "CloseButtonOnClick");
		// Its buttons: support, FAQ, restore purchases, review, Facebook and invites, the paytable; the admin's debug buttons.
		ui._screenOptions._feedbackButton = TkButton(options, "Feedback Button", options, "FeedbackButtonPressed").transform;
		// The FAQ button's label is a CCText part, unlike the other labels, which are built with
		// Text.
		ui._screenOptions._contactUsButtonText = Part<CCText>(TkButton(options, "FAQ Button", options, "FaqButtonPressed").gameObject, "Text");
		ui._screenOptions._restorePurchasesButton = TkButton(options, "Restore Purchases Button", options, "RestorePurchasesButtonPressed").gameObject;
		ui._screenOptions._reviewGameButton = TkButton(options, "Review Button", options, "ReviewButtonPressed").gameObject;
		TkButton(options, "Facebook Button", options, "FacebookButtonPressed");
		TkButton(options, "Email Friend Button", options, "EmailFriendButtonPressed");
		TkButton(options, "Text Friend Button", options, "TextFriendButtonPressed");
		ui._screenOptions._paytableButton = TkButton(options, "Paytable Button", options, "ShowPaytable").gameObject;
		ui._screenOptions._supportBadge = Part<NotificationBadge>(options, "Support Badge");
		ui._screenOptions._supportBadge.badgeSprite = ui._screenOptions._supportBadge.gameObject.AddComponent<tk2dSprite>();
		// Built with a null target, then pointed at its own object on the next line.
		// "ButtonPressed" is then delivered to the ToggleButton added there.
		tk2dFcButtonWrapper notifications = TkButton(options, "Notifications Toggle", null, "ButtonPressed");
		notifications.GetComponent<tk2dButton>().targetObject = notifications.gameObject;
		ui._screenOptions._notificationsToggle = notifications.gameObject.AddComponent<ToggleButton>();
		ui._screenOptions._debugButtons = Child(options, "Debug Buttons");
		// The debug button sits under the "Debug Buttons" group but sends "SetupCUDLR" to the
		// options root.
		ui._screenOptions._cudlrIP = Text(TkButton(ui._screenOptions._debugButtons, "CUDLR Button", options, "SetupCUDLR").gameObject, "Text");
		// The paytable is its own prefab, built by PaytablePrefab.
		ui._paytable = PaytablePrefab();
		GameObject push = Prefab("Incentivized Push Window", typeof(IncentivizedPushWindow));
		ui._incentivizedPushWindow = push.GetComponent<IncentivizedPushWindow>();
		ui._incentivizedPushWindow._renderer = Part<MeshRenderer>(push, "Image");
		TkButton(push, "Yes Button", push, "YesButtonOnClick");
		TkButton(push, "No Button", push, "NoButtonOnClick");
		GameObject ageGate = Prefab("Age Gate Screen", typeof(AgeGateScreen));
		ui._ageGateScreen = ageGate.GetComponent<AgeGateScreen>();
		TkButton(ageGate, "Of Age Button", ageGate, "OfAgeClicked");
		TkButton(ageGate, "Under Age Button", ageGate, "UnderAgeClicked");
		GameObject review = Prefab("Review Screen", typeof(ReviewScreen));
		ui._reviewScreen = review.GetComponent<ReviewScreen>();
		TkButton(review, "Rate Button", review, "RateClicked");
		TkButton(review, "Not Now Button", review, "NotNowClicked");
		// The popup is built and filled first, then passed as a given object. The wheel window's
		// field of that type takes this popup instead of Fill making a new child.
		GameObject share = Prefab("Bonus Wheel Popup", typeof(BonusWheelPopupWindow));
		TkButton(share, "Share Button", share, "ShareClicked");
		// WindowPrefab creates the "Spin Button" before Fill runs, so a field named like that
		// button finds the existing child.
		ui._bonusWheelWindow = WindowPrefab<BonusWheelWindow>("Bonus Wheel Window", "Spin Button", "SpinClicked", Fill(share.GetComponent<BonusWheelPopupWindow>()));
		ui._bonusWheelWindow._prizeTable = Resources.Load<TextAsset>("Tuning/bonus_wheel_prizes");
		ui._bonusChestPromptWindow = WindowPrefab<PromptBonusChestWindow>("Bonus Chest Prompt Window", "Collect Chest Button", "CollectTimedBonus");
		// The row prefab is filled before it is given to the gift box window, so the window's row
		// field points at a complete template.
		GameObject giftRow = Prefab("Gift Box Row", typeof(RectTransform), typeof(GiftBoxRow));
		TkButton(giftRow, "Collect Gift Button", giftRow, "CollectOnClick");
		ui._giftBoxWindow = WindowPrefab<GiftBoxWindow>("Gift Box Window", "Close Button", "CloseButtonOnClick", Fill(giftRow.GetComponent<GiftBoxRow>()));
		return go;
	}

	// The paytable: pages (one layout each) of symbols with their pays and of paylines, back and forward.
	private static Paytable PaytablePrefab()
	{
		// Builds the paytable window, the page template with one layout per layout field, and the
		// symbol and payline row templates the pages are filled from.
		GameObject go = Prefab("Paytable", typeof(Paytable));
		Paytable pt = go.GetComponent<Paytable>();
		pt._panelMain = Child(go, "Panel Main", typeof(RectTransform)).GetComponent<RectTransform>();
		pt._rootPages = Child(pt._panelMain.gameObject, "Pages").transform;
		pt._caption = Text(go, "Caption");
		pt._captionDetails = Text(go, "Caption Details");
		pt._backButton = TkButton(go, "Back Button", go, "BackOnClick").transform;
		pt._forwardButton = TkButton(go, "Forward Button", go, "ForwardOnClick").transform;
		TkButton(go, "Close Button", go, "CloseButtonOnClick");
		PaytablePage page = pt._pagePrefab = Prefab("Paytable Page", typeof(PaytablePage)).GetComponent<PaytablePage>();
		// Reflection builds every public PaytablePage field typed as a BaseLayout, except
		// _currentLayoutGO. The layout enum value comes from the field name minus its first seven
		// characters ("_layout"). For example, "_layoutPaylines" gives Layout.Paylines.
		// "_layoutTallSymbolsFull" is mapped directly. A field whose remainder names no Layout
		// member makes Enum.Parse throw ArgumentException.
		foreach (System.Reflection.FieldInfo f in typeof(PaytablePage).GetFields())
			if (typeof(PaytablePage.BaseLayout).IsAssignableFrom(f.FieldType) && f.Name != "_currentLayoutGO")
				f.SetValue(page, PageLayout(page.gameObject, f.FieldType, f.Name == "_layoutTallSymbolsFull" ? PaytablePage.Layout.TallSymbolsFull : (PaytablePage.Layout)Enum.Parse(typeof(PaytablePage.Layout), f.Name.Substring(7))));
		// Six payline colours for the page's payline layout, set after the loop has created that
		// layout.
		page._layoutPaylines._colors = new[] { Color.red, Color.green, Color.blue, Color.yellow, Color.cyan, Color.magenta };
		PaytableSymbol symbol = pt._symbolPrefab = Prefab("Paytable Symbol", typeof(PaytableSymbol)).GetComponent<PaytableSymbol>();
		symbol._symbolPosition = Child(symbol.gameObject, "Symbol Position", typeof(RectTransform)).transform;
		symbol._symbol = Part<tk2dSprite>(symbol._symbolPosition.gameObject, "Symbol");
		symbol._background = Part<UnityEngine.UI.Image>(symbol.gameObject, "Background");
		symbol._panelPayouts = Child(symbol.gameObject, "Payouts", typeof(RectTransform)).transform;
		symbol._line1 = Text(symbol._panelPayouts.gameObject, "Line 1");
		symbol._line2 = Text(symbol._panelPayouts.gameObject, "Line 2");
		symbol._line3 = Text(symbol._panelPayouts.gameObject, "Line 3");
		symbol._line4 = Text(symbol._panelPayouts.gameObject, "Line 4");
		PaytablePayline line = pt._paylinePrefab = Prefab("Paytable Payline", typeof(PaytablePayline)).GetComponent<PaytablePayline>();
		line._bg = Part<UnityEngine.UI.Image>(line.gameObject, "Background");
		line._text = Text(line.gameObject, "Number");
		// Only the 3x5 reel configuration gets a payline layout.
		line._layouts = new[] { new PaytablePayline.Layout { _config = SlotReelModel.ReelConfigId.Config3x5, _root = Child(line.gameObject, "Config3x5").transform } };
		// Fifteen cells, one per position of a 3-row, 5-reel grid, named "Cell 0" to "Cell 14"
		// under the Config3x5 root.
		line._layouts[0]._parts = Enumerable.Range(0, 15).Select(i => Part<UnityEngine.UI.Image>(line._layouts[0]._root.gameObject, "Cell " + i)).ToArray();
		return pt;
	}

	// A paytable page's layout: its group, and a child for each of its transforms and texts.
	private static PaytablePage.BaseLayout PageLayout(GameObject page, Type type, PaytablePage.Layout layout)
	{
		PaytablePage.BaseLayout l = (PaytablePage.BaseLayout)Activator.CreateInstance(type);
		l._layout = layout;
		// The root child is named after the enum value, for example "Paylines".
		l._t = Child(page, layout.ToString()).transform;
		// Every public Transform field other than _t becomes a child named after the field, and
		// every TextBoxProxy field a Text child. Fields of other types keep their defaults.
		foreach (System.Reflection.FieldInfo f in type.GetFields())
			if (f.FieldType == typeof(Transform) && f.Name != "_t") f.SetValue(l, Child(l._t.gameObject, f.Name).transform);
			else if (f.FieldType == typeof(TextBoxProxy)) f.SetValue(l, Text(l._t.gameObject, f.Name));
		return l;
	}

	// The tiled lobby (UILobby): pages of columns of theme tiles, built by the lobby from these prefabs.
	private static GameObject ThemeSelector()
	{
		// Everything the lobby reads is wired here. Pages, columns and tiles are separate prefabs
		// that UILobby clones at run time.
		GameObject go = Prefab("Theme Selector", typeof(RectTransform), typeof(CanvasGroup), typeof(UILobby));
		UILobby lobby = go.GetComponent<UILobby>();
		// _content is a GameObject, while the page root and background are stored as
		// RectTransforms.
		lobby._content = Child(go, "Content", typeof(RectTransform));
		GameObject scroll = Child(lobby._content, "Scroll View", typeof(RectTransform), typeof(UnityEngine.UI.ScrollRect));
		// Pages are parented under the scroll view through this root, which also carries
		// UICenterOnChild.
		lobby._pageRoot = Child(scroll, "Page Root", typeof(RectTransform), typeof(UICenterOnChild)).GetComponent<RectTransform>();
		lobby._nextButton = Part<UnityEngine.UI.Button>(go, "Next Button");
		lobby._prevButton = Part<UnityEngine.UI.Button>(go, "Prev Button");
		lobby._preloader = Child(go, "Preloader");
		lobby._enableOnLoad = new GameObject[0];
		lobby._backgroundRectTrasnform = Child(go, "Background", typeof(RectTransform)).GetComponent<RectTransform>();
		lobby._maskPanel = Child(go, "Mask Panel");

		// The page prefab carries its own column prefab, so each page can build its columns.
		GameObject page = Prefab("Page", typeof(RectTransform), typeof(UIPage));
		page.GetComponent<UIPage>()._columnPrefab = Prefab("Column", typeof(RectTransform), typeof(UIColumn));
		lobby._pagePrefab = page;
		lobby._defaultTile = Tile<UITile>("Tile");
		lobby._promoTile = Tile<UITilePromo>("Promo Tile");
		// The store button sends "OpenCoinStore" to the promo tile itself.
		TkButton(lobby._promoTile, "Promo Tile Store Button", lobby._promoTile, "OpenCoinStore");
		// An empty tile has only a RectTransform.
		lobby._emptyTile = Prefab("Empty Tile", typeof(RectTransform));
		return go;
	}

	/// <summary>
	/// Shared builder for the two tile kinds. T supplies the tile component, and the fields set
	/// here are those of the UITileBase it derives from.
	/// </summary>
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
		// Builds the payline controller template with its colours and a pool of symbol highlights.
		GameObject go = Prefab("Paylines", typeof(PaylineController));
		PaylineController pc = go.GetComponent<PaylineController>();
		// The controller keeps its own object and transform in fields.
		pc._go = go;
		pc._t = go.transform;
		pc._colorsPrefab = Part<PaylineColors>(go, "Colors");
		// Eight colours. _colors is set to the same array, so both fields refer to one instance.
		pc._colorsPrefab._colors8 = new[] { Color.red, Color.green, Color.blue, Color.yellow, Color.cyan, Color.magenta, Color.white, Color.black };
		pc._colorsPrefab._colors = pc._colorsPrefab._colors8;
		pc._symbolHighlights = new System.Collections.Generic.List<SymbolHighlight>();
		// Twenty-five highlights are made up front, named "Symbol Highlight 0" to "Symbol
		// Highlight 24", each with a sprite animator.
		for (int i = 0; i < 25; i++)
		{
			SymbolHighlight highlight = Part<SymbolHighlight>(go, "Symbol Highlight " + i);
			highlight._animSprite = highlight.gameObject.AddComponent<tk2dSpriteAnimator>();
			pc._symbolHighlights.Add(highlight);
		}
		return go;
	}

	// The tournament windows: the bet offer on entering a machine, the identity choice, the
	// ranking, the result with its prize (Collect) and the history.
	private static void TournamentScreens(UiManager ui)
	{
		// Each tournament window is a separate prefab. Its buttons send messages to that window's
		// own root.
		GameObject bet = Prefab("Tournament Bet Interstitial", typeof(TournamentBetInterstitial));
		ui._tournamentBetInterstitial = bet.GetComponent<TournamentBetInterstitial>();
		ui._tournamentBetInterstitial._minBetText = Text(TkButton(bet, "Min Bet Button", bet, "MinBetClicked").gameObject, "Text");
		ui._tournamentBetInterstitial._midBetText = Text(TkButton(bet, "Mid Bet Button", bet, "MidBetClicked").gameObject, "Text");
		TkButton(bet, "No Thanks Button", bet, "NoThanksClicked");
		GameObject id = Prefab("Tournament Facebook Identity Screen", typeof(TournamentFacebookIdentityScreen));
		// This field holds a prefab that the UI manager clones.
		TournamentFacebookIdentityScreen identity = ui._tournamentFacebookIdentityScreenPrefab = id.GetComponent<TournamentFacebookIdentityScreen>();
		identity._guestPicture = Part<tk2dSprite>(id, "Guest Picture");
		// The guest sprite's collection data is added to the same object as the sprite.
		identity._guestPicture.Collection = identity._guestPicture.gameObject.AddComponent<tk2dSpriteCollectionData>();
		identity._facebookHolder = Part<tk2dSprite>(id, "Facebook Holder");
		identity._guestName = Part<tk2dTextMesh>(id, "Guest Name");
		identity._facebookName = Part<tk2dTextMesh>(id, "Facebook Name");
		identity._facebookTitle = Part<tk2dTextMesh>(id, "Facebook Title");
		identity._guestTitle = Part<tk2dTextMesh>(id, "Guest Title");
		identity._normalTitle = Part<tk2dTextMesh>(id, "Normal Title");
		identity._alreadyConnectedTitle = Part<tk2dTextMesh>(id, "Already Connected Title");
		// The guest button and the continue button both send "PlayAsGuest".
		identity._playAsGuestButton = TkButton(id, "Play As Guest Button", id, "PlayAsGuest").gameObject;
		identity._continueButton = TkButton(id, "Continue Button", id, "PlayAsGuest").gameObject;
		identity._facebookButton = TkButton(id, "Facebook Button", id, "ConnectToFacebook").gameObject;
		GameObject ranking = Prefab("Tournament Ranking Screen", typeof(TournamentRankingScreen));
		ui._tournamentRankingScreen = ranking.GetComponent<TournamentRankingScreen>();
		ui._tournamentRankingScreen._ranksText = Text(ranking, "Ranks");
		TkButton(ranking, "Close Button", ranking, "CloseButtonOnClick");
		GameObject results = Prefab("Tournament Results Screen", typeof(TournamentResultsScreenFCE));
		ui._tournamentResultsScreen = results.GetComponent<TournamentResultsScreenFCE>();
		ui._tournamentResultsScreen._coinPrizeText = Text(results, "Coin Prize");
		ui._tournamentResultsScreen._xpPrizeText = Text(results, "Xp Prize");
		TkButton(results, "Collect Button", results, "CollectClicked");
		GameObject history = Prefab("Tournament History Screen", typeof(TournamentHistoryScreen));
		ui._tournamentHistoryScreen = history.GetComponent<TournamentHistoryScreen>();
		ui._tournamentHistoryScreen._historyText = Text(history, "History");
		TkButton(history, "Close Button", history, "CloseButtonOnClick");
	}

	// Coins, stars and tournament symbols that fly to the balances.
	private static GameObject SpewManagerPrefab()
	{
		// Builds the spew manager with pooled flying objects and the curves that move them.
		GameObject go = Prefab("Spew Manager", typeof(SpewManager));
		SpewManager spew = go.GetComponent<SpewManager>();
		spew._coinParent = Child(go, "Coins").transform;
		// Pools of 12 coins, 12 stars and 6 tournament symbols, all under the one "Coins" parent.
		spew._coins = Coins(spew._coinParent.gameObject, "Coin", 12);
		spew._stars = Coins(spew._coinParent.gameObject, "Star", 12);
		spew._tournamentSymbols = Coins(spew._coinParent.gameObject, "Tournament Symbol", 6);
		spew._coinHitFxPrefab = Prefab("Coin Hit Fx", typeof(CoinHitAnimation)).GetComponent<CoinHitAnimation>();
		spew._coinHitFxPrefab._particles = new ParticleSystem[0];
		// Phone and tablet share the same hit effect prefab.
		spew._coinHitFxPrefabTablet = spew._coinHitFxPrefab;
		// A chained assignment reads Bump once, so all four rotate curves refer to one
		// AnimationCurve instance.
		spew._upRotateCurve = spew._upRotateCurveEarly = spew._upRotateCurveLate = spew._debugRotateCurve = Bump;
		spew._prizeMoveCurve = Linear;
		return go;
	}

	/// <summary>
	/// Builds count pooled items named from "&lt;name&gt; 0" upward. Each is deactivated so it
	/// stays hidden once the prefab is cloned active.
	/// </summary>
	private static TreasureCoin[] Coins(GameObject parent, string name, int count)
	{
		TreasureCoin[] coins = new TreasureCoin[count];
		for (int i = 0; i < count; i++)
		{
			coins[i] = Part<TreasureCoin>(parent, name + " " + i);
			// The top transform is the coin's own; only the middle is a separate child.
			coins[i]._topT = coins[i].transform;
			coins[i]._middleT = Child(coins[i].gameObject, "Middle").transform;
			coins[i].gameObject.SetActive(false);
		}
		return coins;
	}

	// The big win banners, under the big text camera.
	private static GameObject BigWinTextPrefab()
	{
		// Builds the big win banner template: text banners, sprite banners, the coin root and
		// light, and a custom banner with its own button.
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
		big._coinsLight = Part<Light>(go, "Coins Light");
		// The custom banner is a plain object built here, with its root child set first so its
		// text, extra text and fader go under it.
		big._customBigWin = new BigWinText.CustomBigWin { _t = Child(go, "Custom Big Win").transform };
		big._customBigWin._text = Text(big._customBigWin._t.gameObject, "Text");
		big._customBigWin._extraText = Text(big._customBigWin._t.gameObject, "Extra Text");
		big._customBigWin._fader = Part<SpriteRenderer>(big._customBigWin._t.gameObject, "Fader");
		// The button sits under the custom banner but sends "CustomBigWinOnClick" to the root,
		// where BigWinText is.
		TkButton(big._customBigWin._t.gameObject, "Custom Big Win Button", go, "CustomBigWinOnClick");
		return go;
	}

	// What a downloaded bundle's entry becomes: a machine's bundle holds its theme config ("slot machine - <id>")
	// and its tuning ("<id>_tuning"), a promo's its data ("promo - <id>").
	private static UnityEngine.Object AssetFromBundle(string entry, TextAsset data, AssetBundle bundle)
	{
		// Drops directory and extension. For example, "assets/x/slot machine - gems.txt" becomes
		// "slot machine - gems".
		string name = Path.GetFileNameWithoutExtension(entry);
		// Promo entries are checked first. Any entry that is neither a promo nor a machine gives
		// null.
		if (name.StartsWith("promo - ")) return PromoFromBundle(name, data.text);
		if (!name.StartsWith("slot machine - ")) return null;
		// The id keeps the entry's case. For "slot machine - gems" it is "gems", and the tuning is
		// looked up in the same bundle as "gems_tuning".
		string id = name.Substring("slot machine - ".Length);
		// If the bundle has no such tuning asset, LoadAsset gives null and the machine is built
		// with null tuning.
		return Machine(id, data.text, (TextAsset)bundle.LoadAsset(id + "_tuning", typeof(TextAsset)));
	}

	// A promo's bundle holds its data ("promo - <id>": actions, theme, packages); its full-screen
	// window shows the time left and the offer, with buttons for the store and the promo's machine.
	private static GameObject PromoFromBundle(string name, string json)
	{
		// The Promo prefab is named after the bundle entry, so it is registered as "scene/promo -
		// <id>".
		GameObject go = Prefab(name, typeof(Canvas), typeof(Promo));
		Promo promo = go.GetComponent<Promo>();
		// The promo's fields come straight from the entry's JSON.
		JsonConvert.PopulateObject(json, promo);
		GameObject window = Child(go, "Full Screen Promo", typeof(FullScreenPromo));
		// The window is a child of the promo, switched off, and used as the promo's window
		// template.
		window.SetActive(false);
		window.GetComponent<FullScreenPromo>()._promo = promo;
		promo._fullScreenPromoWindowPrefab = window;
		// Three timer texts, named "Hours", "Minutes" and "Seconds", each bound to this promo.
		// "{0}" is both the starting text and the format string the timer fills.
		foreach (PromoTimerText.TimeType type in new[] { PromoTimerText.TimeType.Hours, PromoTimerText.TimeType.Minutes, PromoTimerText.TimeType.Seconds })
		{
			PromoTimerText timer = Child(window, type.ToString(), typeof(TMPro.TextMeshProUGUI), typeof(PromoTimerText)).GetComponent<PromoTimerText>();
			timer.GetComponent<TMPro.TextMeshProUGUI>().text = "{0}";
			timer._promo = promo;
			timer.TypeOfTime = type;
			timer._replaceText = "{0}";
		}
		GameObject offer = Child(window, "Offer", typeof(TMPro.TextMeshProUGUI), typeof(PromoIAPText));
		// Format argument 1 goes before "coins" and argument 0 after the "$".
		offer.GetComponent<TMPro.TextMeshProUGUI>().text = "{1} coins for ${0}";
		offer.GetComponent<PromoIAPText>()._promo = promo;
		// The store and play buttons send to the promo root; the close button sends to the window.
		TkButton(window, "Promo Store Button", go, "OpenCoinStore");
		TkButton(window, "Promo Play Button", go, "PlayMachine");
		TkButton(window, "Close Button", window, "CloseButtonOnClick");
		return go;
	}

	// The coin store: a row per coin package (amounts, price, a Buy Button), the VIP crown, the error line.
	private static IAPScreen CoinStore()
	{
		GameObject go = Prefab("Coin Store", typeof(IAPScreen));
		IAPScreen store = go.GetComponent<IAPScreen>();
		// _goAds and _goNoAds share one empty array.
		store._goAds = store._goNoAds = new GameObject[0];
		store._buyButtonTexts = new tk2dTextMesh[0];
		store._spinners = new tk2dSprite[0];
		// Coin package rows are added under this RectTransform from the package prefab built
		// below.
		store._packageView = Child(go, "Packages", typeof(RectTransform)).GetComponent<RectTransform>();
		store._vipCrown = Part<UnityEngine.UI.Image>(go, "VIP Crown");
		store._vipLevelName = Text(go, "VIP Level Name");
		store._errorText = Part<TMPro.TextMeshProUGUI>(go, "Error Text");
		TkButton(go, "Close Button", go, "CloseButtonOnClick");
		GameObject package = Prefab("Coin Package", typeof(RectTransform), typeof(IAPPackage));
		IAPPackage p = store._packagePrefab = package.GetComponent<IAPPackage>();
		p._baseCreditAmount = Text(package, "Base Credits");
		p._percentBonus = Text(package, "Percent Bonus");
		p._totalCredits = Text(package, "Total Credits");
		p._dollarPrice = Text(package, "Price");
		p._vipPoints = Text(package, "VIP Points");
		p._highlightImages = new IAPPackage.HighlightImage[0];
		// Each package row's Buy Button sends "BuyButtonClicked" to that row's own IAPPackage.
		TkButton(package, "Buy Button", package, "BuyButtonClicked");
		return store;
	}

	// A theme's machine: its config from the theme's data (json) and its reel strips (tuning), out of Resources or a bundle.
	private static GameObject Machine(string id, string json, TextAsset tuning)
	{
		// Used both at boot (from Resources) and for downloaded bundles. The prefab name is
		// lowercased, so the ids "Gems" and "gems" both give "slot machine - gems".
		GameObject go = Prefab("slot machine - " + id.ToLower(), typeof(SlotMachineThemeConfig));
		SlotMachineThemeConfig config = go.GetComponent<SlotMachineThemeConfig>();
		// The theme's fields are populated from its JSON before anything else reads them.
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
			// Each name is resolved in Brain's assembly, and all the components go on one prefab
			// named "theme ui - <id>".
			config._themeSpecificUIObjectPrefab = Prefab("theme ui - " + id.ToLower(), uiComponents.Select(c => typeof(Brain).Assembly.GetType(c)).ToArray());
			CustomFreeSpinsStartScreen start = config._themeSpecificUIObjectPrefab.GetComponent<CustomFreeSpinsStartScreen>();
			// A new pick screen prefab is built for each theme whose UI includes the free spins
			// start screen.
			if (start != null) start._pickScreenPrefab = PickScreen();
		}
		// Fresh empty clip objects, so the music and reel sound fields are not null.
		config._music = new FCMusicClip();
		config._reelStart = new FCSoundClip();
		config._reelStop = new FCSoundClip();
		config._suspenseSound = new FCSoundClip();
		// _symbols must have been set by the theme's JSON. Every machine with a Hi_Bonus symbol
		// gets its own whack-a-mole prefab.
		if (config._symbols.Any(s => s._value == SymbolValue.Hi_Bonus)) config._genericMiniGamePrefab = WhackAMole();
		return go;
	}

	// The bonus game of a machine with a bonus symbol: whack-a-mole, a countdown, then targets (buttons,
	// "Hole <n>/Whack A Mole Target(Clone)") that come up in the setup's slots (hidden pose -> "Up").
	private static GameObject WhackAMole()
	{
		// One prefab holds both the game and its countdown animator, so the countdown's text is a
		// child of the game.
		GameObject go = Prefab("Whack A Mole", typeof(WhackAMoleGame), typeof(CountdownAnimator));
		WhackAMoleGame game = go.GetComponent<WhackAMoleGame>();
		game._name = "Whack-a-Mole";
		game._configWeights = Resources.Load<TextAsset>("MiniGames/whackamole_weights");
		game._configPayout = Resources.Load<TextAsset>("MiniGames/whackamole_payout");
		game._music = new FCMusicClip();
		game._ballStart = Child(go, "Ball Start").transform;
		game._backgroundRoot = Child(go, "Background").transform;
		game.GetComponent<CountdownAnimator>()._text = Part<tk2dTextMesh>(go, "Countdown");
		game._totalCoinsCreditBalance = Part<CreditBalance>(go, "Total Coins");
		game._totalCoinsCreditBalance._type = CreditBalance.CreditBalanceType.Other;
		// The same TextBoxProxy serves both as the game's coin text and as the credit balance's
		// text box.
		game._totalCoinsText = game._totalCoinsCreditBalance._textBox = Text(game._totalCoinsCreditBalance.gameObject, "Text");
		game._genericCoinPrize = Part<TreasurePrize>(go, "Coin Prize");
		// The setup is a separate prefab holding the ball and target templates and the four holes.
		GameObject setup = Prefab("Whack A Mole Setup", typeof(WhackAMoleSetup));
		setup.GetComponent<WhackAMoleSetup>()._ballPrefab = Prefab("Whack A Mole Ball", typeof(WhackAMoleBall));
		WhackAMoleTarget target = Prefab("Whack A Mole Target", typeof(tk2dButton), typeof(WhackAMoleTarget)).GetComponent<WhackAMoleTarget>();
		target._targetSprite = Part<tk2dSprite>(target.gameObject, "Sprite");
		target._targetHitSprite = Part<tk2dSprite>(target.gameObject, "Hit Sprite");
		// The hit sprite starts hidden, so a cloned target first shows its normal sprite.
		target._targetHitSprite.gameObject.SetActive(false);
		setup.GetComponent<WhackAMoleSetup>()._targetPrefab = target.gameObject;
		// Four holes, "Hole 1" to "Hole 4", spaced 200 apart along x: -300, -100, 100 and 300.
		for (int i = 0; i < 4; i++)
		{
			GameObject hole = Child(setup, "Hole " + (i + 1));
			hole.transform.localPosition = new Vector3(-300f + 200f * i, 0f, 0f);
			WhackAMoleTargetConfig slot = Part<WhackAMoleTargetConfig>(hole, "Slot");
			// The slot rests 100 below its hole. Its "Up" child sits 100 above the slot, which
			// puts the raised pose level with the hole.
			slot.transform.localPosition = new Vector3(0f, -100f, 0f);
			slot._endTransform = Child(slot.gameObject, "Up").transform;
			slot._endTransform.localPosition = new Vector3(0f, 100f, 0f);
		}
		// The setup prefab is stored as the game's test setup.
		game._testGameSetup = setup;
		return go;
	}

	// A mechanic's text data (a TextAsset field) named in the theme data by its path in Resources.
	private class TextAssetByPath : JsonConverter<TextAsset>
	{
		/// <summary>
		/// The JSON value is cast to a string and used as a Resources path.
		/// </summary>
		public override TextAsset ReadJson(JsonReader reader, Type type, TextAsset existing, bool hasExisting, JsonSerializer serializer) { return Resources.Load<TextAsset>((string)reader.Value); }
		/// <summary>
		/// Writing is not supported: only reading theme data uses this converter.
		/// </summary>
		public override void WriteJson(JsonWriter writer, TextAsset value, JsonSerializer serializer) { throw new NotSupportedException(); }
	}

	// The free spins start screen's choices, one button per multipliers option ("Option x2x3x5"...).
	private static OptionPickScreen PickScreen()
	{
		// One button child per Multipliers enum value. The child name, for example "Option
		// x2x3x5", and the option id both come from the value's name.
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
		// Registered as "scene/Reel"; the slot machine prefab keeps it as its reel template.
		GameObject go = Prefab("Reel", typeof(SlotReelDistance));
		SlotReelDistance reel = go.GetComponent<SlotReelDistance>();
		reel._t = go.transform;
		reel._reelMask = Child(go, "Reel Mask", typeof(ReelMask), typeof(tk2dButton)).GetComponent<ReelMask>();
		reel._bg = Part<ScrollingSprite>(go, "Reel Background");
		reel._symbolsPositions = new System.Collections.Generic.List<SlotReelDistance.SymbolsPosition>();
		foreach (int visible in new[] { 3, 4 })
		{
			// Rows are h apart, centred on 0. For 3 rows, h = 160 and bottom = -(4)·160/2 = -320,
			// giving five positions: -320, -160, 0, 160 and 320. For 4 rows, h = 125 and bottom =
			// -312.5, giving six positions from -312.5 to 312.5.
			float h = visible == 3 ? 160f : 125f, bottom = -(visible + 1) * h / 2f;
			// The two extra positions are the hidden rows above and below the visible ones.
			SlotReelDistance.SymbolsPosition sp = new SlotReelDistance.SymbolsPosition { _numberOfSymbols = visible, _positions = new Transform[visible + 2] };
			for (int i = 0; i < sp._positions.Length; i++)
			{
				sp._positions[i] = Child(go, "Position " + visible + "x" + i).transform;
				sp._positions[i].localPosition = new Vector3(0f, bottom + i * h, 0f);
			}
			// The top position mirrors the bottom, so _topSymbolY is 320 for 3 rows and 312.5 for
			// 4 rows.
			sp._topSymbolY = -bottom;
			// A symbol is removed 0.85 of a row below the bottom position: -320 - 136 = -456 for 3
			// rows, and -418.75 for 4 rows.
			sp._removeSymbolY = bottom - 0.85f * h;
			// A bounce of a fifth of a row (-32 or -25), the same fraction as
			// _BOUNCE_BACK_PERCENTAGE_OF_SYMBOL_HEIGHT in SlotMachinePrefab.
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
		// Five prize view prefabs, one per PrizeTypes entry in order, named for example "Prize
		// View Key".
		for (int i = 1; i <= 5; i++)
		{
			TreasurePrizeAnimator view = Prefab("Prize View " + PrizeTypes[i - 1], typeof(TreasurePrizeAnimator)).GetComponent<TreasurePrizeAnimator>();
			view._type = PrizeTypes[i - 1];
			view._sprite = view.gameObject.AddComponent<tk2dSprite>();
			levelUp._prizeViewPrefabs.Add(view);
		}
		levelUp._chestsRoot = Child(go, "Chests");
		levelUp._chestsArt = Child(levelUp._chestsRoot, "Chests Art").transform;
		// Two chests. Each chest's position entry is its own transform, so the chests are not
		// moved onto separate markers.
		levelUp._chests = new TreasureChestButton[2];
		levelUp._chestsPositions = new Transform[2];
		for (int i = 0; i < 2; i++)
		{
			levelUp._chests[i] = Child(levelUp._chestsRoot, "Chest " + (i + 1), typeof(tk2dButton), typeof(TreasureChestButton)).GetComponent<TreasureChestButton>();
			levelUp._chestsPositions[i] = levelUp._chests[i].transform;
		}
		tk2dFcButtonWrapper accept = TkButton(go, "Accept Button", go, "GUIAcceptButtonClicked");
		levelUp._acceptButtonLabel = Text(accept.gameObject, "Label");
		// The Accept button is listed among the objects the animation enables and starts switched
		// off.
		levelUp._enabledGameObjects = new[] { accept.gameObject };
		accept.gameObject.SetActive(false);
		// The click listener is a full tk2d button sending "GUIUserClicked", also switched off.
		levelUp._userInputListener = TkButton(go, "User Input Listener", go, "GUIUserClicked").gameObject;
		levelUp._userInputListener.SetActive(false);
		return go;
	}

	// The slot machine that every theme skins: reels of pooled symbols, spin and bet buttons.
	private static GameObject SlotMachinePrefab()
	{
		// One prefab carries the machine, its symbol collection manager, the information messages
		// and the skin overrides. The rest of the method wires reels, symbols, UI and win messages
		// onto it.
		GameObject go = Prefab("SLOT MACHINE", typeof(SlotMachine), typeof(SymbolCollectionManager), typeof(InformationMessages), typeof(SymbolAnimationSkinOverrides));
		SlotMachine sm = go.GetComponent<SlotMachine>();
		sm._t = go.transform;
		sm._go = go;
		sm._symbolCollectionManager = go.GetComponent<SymbolCollectionManager>();
		// A plain Symbol object for the star, not a component.
		sm._symbolCollectionManager._starSymbol = new Symbol { _value = SymbolValue.Xp_Star, _name = "Star" };
		sm._genericBigWin = Part<BigWinTextSkin>(go, "Generic Big Win");
		// The two label lists share one empty array.
		sm._genericBigWin._labels = sm._genericBigWin._freeSpinsLabels = new BigWinTextSkin.RangedLabel[0];
		sm._reelsHolder = Child(go, "Reels").transform;
		sm._baseUiZTransform = Child(go, "Base UI Z").transform;
		// Must run on the machine root: TournamentUi adds the CanvasGroup there.
		TournamentUi(go);
		// The reels' feel (times in seconds), chosen for the stand-in: a 2 s spin, reels stopping from 1 s.
		sm._REEL_TOTAL_SPIN_TIME = 2f;
		sm._TIME_BEFORE_FIRST_REEL_STOPS = 1f;
		sm._DELAY_BETWEEN_REELS_TO_START_SPIN = 0.05f;
		sm._BOUNCE_BACK_PERCENTAGE_OF_SYMBOL_HEIGHT = 0.2f;
		sm._BOUNCE_BACK_TIME_SECONDS = 0.15f;
		sm._BOUNCE_BACK_TIME_SECONDS_SUDDEN_STOP = 0.1f;
		sm._REEL_SPEED_SUDDEN_STOP_TUNER = 5; // a quick stop passes at most one symbol a frame at 30 fps, as SlotReelDistance cycles one a frame
		// A curve from (0, 0) to (1, 1) with default tangents.
		sm._DISTANCE_ALGO_EASE = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f));
		// The plain and suspense per-reel ease lists share one empty array, so no reel has its own
		// ease.
		sm._DISTANCE_ALGO_EASE_PER_REEL = sm._DISTANCE_ALGO_EASE_PER_REEL_SUSPENSE = new AnimationCurve[0];
		sm._REEL_PADDING = SlotMachine._DEFAULT_REEL_PADDING;
		OffScreenCameras offScreen = Part<OffScreenCameras>(go, "Off Screen Cameras");
		// The off-screen camera is its own prefab, and its animations are parented under the
		// OffScreenCameras object.
		offScreen._cameraPrefab = Prefab("Off Screen Camera", typeof(Camera), typeof(tk2dCamera)).GetComponent<tk2dCamera>();
		offScreen._animationsRoot = offScreen.transform;
		sm._reelPrefab = Reel();
		// The symbol template. Its sprite, art, text and animation are each on their own child.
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
		// All four buttons send their messages to the Slot Machine UI object, where
		// UiManagerSlotMachine is.
		smUi._spinButton = TkButton(ui, "Spin Button", ui, "ButtonSpinReels");
		smUi._betPlus = TkButton(ui, "Bet Plus", ui, "ButtonBetIncrease");
		smUi._betMinus = TkButton(ui, "Bet Minus", ui, "ButtonBetDecrease");
		smUi._maxBet = TkButton(ui, "Max Bet", ui, "ButtonMaxBet");
		smUi._slotMachineButtons = new[] { smUi._spinButton, smUi._betPlus, smUi._betMinus, smUi._maxBet };
		// Two balances named after their type, "LastWin" and "BetAmount". They are not stored in
		// any field here.
		foreach (CreditBalance.CreditBalanceType type in new[] { CreditBalance.CreditBalanceType.LastWin, CreditBalance.CreditBalanceType.BetAmount })
		{
			CreditBalance balance = Part<CreditBalance>(ui, type.ToString());
			balance._type = type;
			balance._textBox = Text(balance.gameObject, "Text");
		}
		smUi._xPaysY = Text(ui, "X Pays Y");
		smUi._youWonX = Text(ui, "You Won X");
		RegularWinMessages win = sm._regularWinMessagesPrefab = Prefab("Regular Win Messages", typeof(RegularWinMessages)).GetComponent<RegularWinMessages>();
		win._text = Text(win.gameObject, "Text");
		win._textMesh = Part<tk2dTextMesh>(win.gameObject, "Text Mesh");
		// The win amount prefab carries a TextMeshPro with a TextBoxProxy, like the Text helper,
		// but as its own prefab.
		win._winAmountPrefab = Prefab("Win Amount", typeof(TMPro.TextMeshPro), typeof(TextBoxProxy)).transform;
		return go;
	}

	// The tournament beside the reels: players, prize pool, time left, the ranking rows, and the
	// overlay that dims the reels while the bet is too low to count.
	private static void TournamentUi(GameObject machine)
	{
		// The tournament UI is a child of the machine, so it is cloned with every machine.
		TournamentGameUiFCE t = Part<TournamentGameUiFCE>(machine, "Tournament UI");
		GameObject go = t.gameObject;
		t._messagePanel = Child(go, "Message Panel");
		t._tournamentPanel = Child(go, "Tournament Panel");
		t._tournamentPlayers = Text(t._tournamentPanel, "Players");
		t._tournamentPrizePool = Text(t._tournamentPanel, "Prize Pool");
		t._tournamentTime = Part<CountdownTimer>(t._tournamentPanel, "Time");
		t._tournamentTime._timerText = Text(t._tournamentTime.gameObject, "Text");
		// The CanvasGroup goes on the machine root rather than on this child, so it covers the
		// whole machine.
		t._slotsGroup = machine.AddComponent<CanvasGroup>();
		t._overlay = Child(go, "Overlay").transform;
		t._overlayText = Text(t._overlay.gameObject, "Text");
		TournamentGameUiRankingSection ranking = t._rankingSection = Part<TournamentGameUiRankingSection>(go, "Ranking");
		// Seven ranking rows, "Row 1" to "Row 7".
		ranking._rows = Enumerable.Range(1, 7).Select(i => Text(ranking.gameObject, "Row " + i)).ToArray();
		ranking._playerScore = Text(ranking.gameObject, "Player Score");
		ranking._loadingSlot = Child(ranking.gameObject, "Loading");
		ranking._pointsHitTarget = Child(ranking.gameObject, "Points Hit Target").transform;
		// The ranking button sends "RankingButtonPressed" to the ranking section.
		TkButton(ranking.gameObject, "Ranking Button", ranking.gameObject, "RankingButtonPressed");
	}

	// The lobby's bottom bar (uGUI): the timed bonus.
	private static GameObject BottomBar()
	{
		// The bar is a uGUI prefab. Its tk2d half is added by UnifiedBar at the end.
		GameObject bar = Prefab("Lobby Bottom Bar", typeof(RectTransform), typeof(LobbyBottomBar), typeof(uGUICanvasAutoScaler));
		// An empty button list; the bar's buttons below are not listed in it.
		bar.GetComponent<LobbyBottomBar>()._buttons = new tk2dFcButtonWrapper[0];
		Bonus bonus = Part<Bonus>(bar, "Bonus");
		bonus._displayButton = Part<UnityEngine.UI.Button>(bonus.gameObject, "Display Button");
		bonus._offButton = Part<UnityEngine.UI.Button>(bonus.gameObject, "Off Button");
		// The off button gets an Image on its own object as its target graphic.
		bonus._offButton.targetGraphic = bonus._offButton.gameObject.AddComponent<UnityEngine.UI.Image>();
		bonus._displayDecoration = Child(bonus.gameObject, "Display Decoration");
		bonus._fbConnectObject = Child(bonus.gameObject, "FB Connect");
		bonus._displayText = Part<TMPro.TextMeshProUGUI>(bonus.gameObject, "Display Text");
		bonus._coinSource = Child(bonus.gameObject, "Coin Source");
		bonus._coinSprite = Child(bonus.gameObject, "Coin Sprite");
		// The daily gift shares the bonus's display; a touch on it opens the tally window of the one that is ready.
		Fill(bonus.gameObject.AddComponent<DailyGiftController>());
		Fill(bonus.gameObject.AddComponent<DailyHourlyGiftController>(), WindowPrefab<DailyHourlyWindow>("Daily Hourly Window", "Collect Button", "CloseDailyHourlyWindow").gameObject);
		// A tk2d button on the display button's object sends "CollectBonuses" to the bonus object.
		tk2dButton collect = bonus._displayButton.gameObject.AddComponent<tk2dButton>();
		collect.targetObject = bonus.gameObject;
		collect.messageName = "CollectBonuses";
		// The "Gift Box" child is built first, as an argument, and the "Gift Box Button" then
		// targets it.
		TkButton(bar, "Gift Box Button", Child(bar, "Gift Box", typeof(DailyGiftBoxButton)), "ClickGiftBoxButton");
		UnifiedBar(bar);
		return bar;
	}

	// The lobby bar's tk2d part (LobbyBottomBarUnified): the gift box and friend bonus tabs, the friend list, the bonus chest,
	// the promo button, each a prefab named "lobby bottom bar ..." that the bar instantiates beside itself.
	private static void UnifiedBar(GameObject bar)
	{
		// The unified bar is a child of the uGUI bar with layout components, so it is cloned with
		// the bar.
		LobbyBottomBarUnified unified = Layout(Child(bar, "Lobby Bottom Bar Unified", typeof(UIComponent), typeof(LobbyBottomBarUnified))).GetComponent<LobbyBottomBarUnified>();
		// Each BarPart call builds and registers its own prefab, named "lobby bottom bar " plus
		// the part name.
		unified._giftBoxTabPrefab = BarPart<LobbyBottomBarGiftBoxTab>("gift box tab", typeof(tk2dSlicedSprite));
		unified._giftBoxTabPrefab.GetComponent<LobbyBottomBarGiftBoxTab>().ForceInit(); // its Awake skips the base's: saved with the prefab
		unified._friendBonusTabPrefab = BarPart<LobbyBottomBarFriendBonusTab>("friend bonus tab");
		TkButton(unified._friendBonusTabPrefab, "Friend Bonus Tab Button", unified._friendBonusTabPrefab, "OpenFriendButtonPressed");
		unified._friendListPrefab = BarPart<LobbyBottomBarFriendListController>("friend list");
		// _friendList already exists here: Parts, run inside BarPart, made it as a child with its
		// component.
		LBBFriendList list = unified._friendListPrefab.GetComponent<LobbyBottomBarFriendListController>()._friendList;
		// The friend list item is a layout prefab whose unset fields Parts fills.
		list._itemPrefab = Parts(Layout(Prefab("LBB Friend List Item", typeof(LBBFriendListItem), typeof(tk2dButton))).GetComponent<LBBFriendListItem>());
		// _unconnected is a GameObject that Parts made; the connect button goes under it and sends
		// to the friend list prefab root.
		TkButton(unified._friendListPrefab.GetComponent<LobbyBottomBarFriendListController>()._unconnected, "Connect Button", unified._friendListPrefab, "ConnectButtonOnPress");
		unified._bonusChestPrefab = BarPart<LobbyBottomBarBonusPanel>("bonus chest");
		TkButton(unified._bonusChestPrefab, "Invite Button", unified._bonusChestPrefab, "InviteFriendsButtonPressed");
		unified._promoPrefab = BarPart<LobbyBottomBarPromo>("promo");
		// The notification prefab gets no layout components; Parts only fills its fields.
		unified._notificationPrefab = Parts(Prefab("Lobby Bottom Bar Notification", typeof(LobbyBottomBarNotification)).GetComponent<LobbyBottomBarNotification>()).gameObject;
		unified._gradient = Layout(Child(unified.gameObject, "Gradient")).AddComponent<tk2dSprite>();
		// Runs last: the fields set above are now non-null, and those named ...Prefab are skipped
		// anyway, so only the remaining fields get children.
		Parts(unified);
	}

	/// <summary>
	/// T goes first in the component list and the extra types after it. For example, "gift box tab"
	/// gives a prefab with LobbyBottomBarGiftBoxTab and tk2dSlicedSprite, named "lobby bottom bar
	/// gift box tab".
	/// </summary>
	private static GameObject BarPart<T>(string name, params Type[] components) where T : LobbyBottomBarComponent
	{
		return Parts(Layout(Prefab("lobby bottom bar " + name, new[] { typeof(T) }.Concat(components).ToArray())).GetComponent<T>()).gameObject;
	}

	// A tk2d layout object: placed by RelativePosition, sized by SizedObject.
	private static GameObject Layout(GameObject g)
	{
		// Parts matches fields typed RelativePosition or SizedObject to these components instead
		// of adding second copies.
		g.AddComponent<RelativePosition>();
		g.AddComponent<SizedObject>();
		return g;
	}

	// Fills a bar part's unset inspector fields (prefabs aside): each object a child named after the field holding
	// that component (and its layout), each Transform array two children, each list empty; the game's own parts in turn.
	private static T Parts<T>(T c) where T : Component
	{
		for (Type t = c.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
			foreach (System.Reflection.FieldInfo f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
			{
				object v = f.GetValue(c);
				// A field is skipped if it already holds a value (Unity's null test for objects),
				// its name ends in "Prefab", it is hidden from the inspector, or it is private
				// without SerializeField.
				if ((v is UnityEngine.Object ? (UnityEngine.Object)v != null : v != null) || f.Name.EndsWith("Prefab") || f.IsDefined(typeof(HideInInspector), false) || !f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
				Type type = f.FieldType;
				// A Transform array gets exactly two children, for example "_points 0" and
				// "_points 1". Arrays of other types stay as they are.
				if (type == typeof(Transform[])) f.SetValue(c, new[] { Child(c.gameObject, f.Name + " 0").transform, Child(c.gameObject, f.Name + " 1").transform });
				else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(System.Collections.Generic.List<>)) f.SetValue(c, Activator.CreateInstance(type));
				else if (type == typeof(GameObject)) f.SetValue(c, Layout(Child(c.gameObject, f.Name)));
				else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract)
				{
					GameObject g = Layout(Child(c.gameObject, f.Name));
					// The child already has its Transform and Layout's two components. Fields of
					// those types take the existing ones; any other concrete type is added.
					Component part = type == typeof(Transform) ? g.transform : type == typeof(RelativePosition) ? g.GetComponent<RelativePosition>() : type == typeof(SizedObject) ? (Component)g.GetComponent<SizedObject>() : g.AddComponent(type);
					f.SetValue(c, part);
					// Only components from the game's own assembly (the one that holds Brain) are
					// filled in turn. Engine and library components stay as added.
					if (type.Assembly == typeof(Brain).Assembly && type != typeof(RelativePosition) && type != typeof(SizedObject)) Parts(part);
				}
			}
		return c;
	}

	// The VIP badge: crowns per level, the points bar; a touch opens the VIP window; level-ups show a pop-up.
	private static GameObject VipManagerViewPrefab()
	{
		GameObject go = Prefab("VIP Manager View", typeof(VipManagerView));
		VipManagerView view = go.GetComponent<VipManagerView>();
		// Six crown sprites, "VIP Crown 0" to "VIP Crown 5". A missing sprite leaves its slot
		// null.
		view._vipBigSprites = Enumerable.Range(0, 6).Select(i => Resources.Load<Sprite>("VIP Crown " + i)).ToArray();
		VipLevelInfoPrefab row = Fill(Prefab("VIP Level Info", typeof(RectTransform), typeof(VipLevelInfoPrefab)).GetComponent<VipLevelInfoPrefab>());
		// The row prefab is given, so the main window's row field points at it rather than at a
		// new child.
		VipMainWindow main = WindowPrefab<VipMainWindow>("VIP Main Window", "Close Button", "HideDelayed", row);
		main._vipLevelInfoLayoutGroup = Part<UnityEngine.UI.GridLayoutGroup>(main.gameObject, "VIP Level Info Layout Group");
		// The badge button sends "ForceOpenVipWindow" to the view's root.
		TkButton(go, "VIP Badge", go, "ForceOpenVipWindow");
		// The view is filled last, with both windows given, so its window fields take these
		// prefabs.
		return Fill(view, main, WindowPrefab<VipPopUpWindow>("VIP Pop Up Window", "OK Button", "CloseButtonOnClick")).gameObject;
	}

	// A window prefab: its parts (Fill), and its button that sends message.
	private static T WindowPrefab<T>(string name, string button, string message, params UnityEngine.Object[] given) where T : Component
	{
		// The button is made before Fill. A field named after it, such as "_closeButton" for
		// "Close Button", then finds this child instead of making a new one.
		GameObject go = Prefab(name, typeof(RectTransform), typeof(T));
		TkButton(go, button, go, message);
		return Fill(go.GetComponent<T>(), given);
	}

	// Sets a component's own unset inspector fields: a given object of the field's type, else the
	// object's own component of that type, else the child named after the field ("_collectButton":
	// "Collect Button"), made when missing, with a component of that type.
	private static T Fill<T>(T c, params UnityEngine.Object[] given) where T : Component
	{
		// Only fields declared by c's own runtime type are visited. Base class fields are left as
		// they are.
		foreach (System.Reflection.FieldInfo f in c.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
		{
			Type type = f.FieldType;
			// Turns a null serialized array into an empty one of the same element type.
			if (type.IsArray && f.GetValue(c) == null && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)))
				f.SetValue(c, Array.CreateInstance(type.GetElementType(), 0)); // a serialized array is never null
			// From here on, only null, serialized fields typed as UnityEngine.Object are filled.
			if (!typeof(UnityEngine.Object).IsAssignableFrom(type) || f.GetValue(c) as UnityEngine.Object != null || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
			// The first given object that fits the field's type wins; a given of a derived type
			// also fills a base-typed field.
			UnityEngine.Object value = given.FirstOrDefault(type.IsInstanceOfType);
			// Transform types are not matched to the object's own component: every object has a
			// Transform, so Own would always return it.
			if (value == null && !typeof(Transform).IsAssignableFrom(type))
				value = Own(c.gameObject, type);
			// Only GameObject fields and concrete component fields reach the child step. Other
			// asset types, such as a Sprite, stay null unless given.
			if (value == null && (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) && !type.IsAbstract))
			{
				// Trims leading underscores and puts a space before each capital that follows a
				// lowercase letter or digit. "_collectButton" becomes "collect Button", then
				// "Collect Button" on the next line.
				string name = System.Text.RegularExpressions.Regex.Replace(f.Name.TrimStart('_'), "(?<=[a-z0-9])([A-Z])", " $1");
				name = char.ToUpper(name[0]) + name.Substring(1);
				// Only direct children are searched, by exact name. A missing child is made with a
				// RectTransform.
				GameObject g = Enumerable.Range(0, c.transform.childCount).Select(i => c.transform.GetChild(i).gameObject).FirstOrDefault(x => x.name == name) ?? Child(c.gameObject, name, typeof(RectTransform));
				value = type == typeof(GameObject) ? g : Own(g, type) ?? g.AddComponent(type);
			}
			if (value != null) f.SetValue(c, value);
		}
		return c;
	}

	private static Component Own(GameObject g, Type type)
	{
		// Searches g and its children, including inactive ones, but keeps only components on g
		// itself. Returns null if none matches.
		return g.GetComponentsInChildren<Component>(true).FirstOrDefault(x => x.gameObject == g && type.IsInstanceOfType(x));
	}

	/// <summary>
	/// Tangents of 1 at both ends make a straight line from (0, 0) to (1, 1). Each read builds a
	/// new curve.
	/// </summary>
	private static AnimationCurve Linear { get { return new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f)); } }
	/// <summary>
	/// Rises from 0 to 1 at the midpoint and back to 0, with flat tangents at every key.
	/// </summary>
	private static AnimationCurve Bump { get { return new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f)); } }

	private static T Part<T>(GameObject parent, string name) where T : Component
	{
		// The child carries only T, and the method returns that component.
		return Child(parent, name, typeof(T)).GetComponent<T>();
	}

	// A tk2d button that sends message to target when clicked.
	private static tk2dFcButtonWrapper TkButton(GameObject parent, string name, GameObject target, string message)
	{
		// The target may be null at this point; the notifications toggle sets its target after the
		// call.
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
		tk2dButton button = toggle.gameObject.AddComponent<tk2dButton>(); // a touch slides it
		button.targetObject = toggle.gameObject;
		button.messageName = "OnClick";
		return toggle;
	}

	private static TextBoxProxy Text(GameObject parent, string name)
	{
		// A 3D TextMeshPro with a TextBoxProxy on the same child; callers keep the proxy.
		return Child(parent, name, typeof(TMPro.TextMeshPro), typeof(TextBoxProxy)).GetComponent<TextBoxProxy>();
	}
}
