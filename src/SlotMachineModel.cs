/*
 * Runs one slot machine's game state: bet amounts and their clamping, free spin counts stored per
 * theme in persisted data, the reel pool, custom mechanics, and the spin pipeline.
 * GenerateAndApplyFinalBoard carries out most of a spin. It adds bet-based XP and builds the final
 * board through the symbol collection manager. It then resolves paylines with the spin resolver
 * and summarises payouts, free spins, minigames and bonus XP. Last, it pays credits, tournament
 * points and awarded free spins. Events let custom mechanics and the view hook in before board
 * generation and before and after result processing, and a per-spin text log records the steps.
 */
using System;
using System.Collections.Generic;
using System.Text;
using FC;
using UnityEngine;
using Debug = FC.Debug;
 
public class SlotMachineModel {
    /// <summary>
    /// Size of the reel pool built in Init; SetupReelsForConfig takes the first reels from it, so
    /// no layout may use more reels than this.
    /// </summary>
    public const int REELS_POOL_SIZE = 5;
    public const int MIDDLE_REEL_IDX = 2;
    /// <summary>
    /// Base free spins per scatter win; GetSpinResultSummary adds one more for each scatter beyond
    /// _scatterWinCount.
    /// </summary>
    public const int FREE_SPINS = 5;
    /// <summary>
    /// Minigame plays added per bonus payline in GetSpinResultSummary.
    /// </summary>
    public const int MINIGAME_PLAYS = 1;
    public const int MAX_TOTAL_SYMBOLS = 30;
 
    public Brain _brain;
    public ExpManagerModel _xp;
    public CreditBalanceModel _creditBalance;
    public SlotMachineSpinResolverModel _spinResolver;
    public SymbolCollectionManagerModel _symbolCollectionManagerModel;
    public SlotMachineThemeConfig _themeConfig;
    public PersistedData _data;
    public SlotReelModel[] _reels;
    public SlotReelModel[] _reelsPool;
    /// <summary>
    /// Bet charged by the last regular spin; payouts are multiplied by it, and free spins keep it,
    /// so they pay at the bet that came before them.
    /// </summary>
    public double _lastBetAmount;
    /// <summary>
    /// XP granted by the last AddExperience call; also the unit for bonus XP stars and for the
    /// big-win bonus XP.
    /// </summary>
    public double _lastBetAmountXp;
    public double _lastBetAmountStarsXp;
    public int _amountStarsXp;
    public double[] _betAmounts;
    public int __currentBetAmountIndex;
    public int __tournamentBetIndex = -1;
    public int _maxNormalBetIndex;
    public int _numReels;

    /// <summary>
    /// Total won since free spin mode was last activated; ActivateFreeSpinMode resets it to 0.
    /// </summary>
    public double _freeSpinPayout;
    public double _freeSpinXp;
    public int _freeSpinCnt;
    public int _freeSpinReTriggers;
    public bool _readyForLevelUp;
    public bool _gotBigWin;
    public bool _gotBigWin5InARow;
    private bool _betAmountDependsOnLevel = true;
    private bool _giveBigWinExtraXp;
    public SpinResultSummary _currentSpinResultSummary;
    public List<PaylineResult> _currentPaylineResults;
    /// <summary>
    /// Visible symbols per reel for each layout; the array length is the reel count, so Config23432
    /// gives five reels showing 2, 3, 4, 3 and 2 symbols.
    /// </summary>
    public Dictionary<SlotReelModel.ReelConfigId,int[]> _symbolsPerReelConfig = new Dictionary<SlotReelModel.ReelConfigId,
	    int[]>(){
	    {SlotReelModel.ReelConfigId.Config3x5, new int[] { 3, 3, 3, 3, 3 }},
	    {SlotReelModel.ReelConfigId.Config4x5, new int[] { 4, 4, 4, 4, 4 }},
	    {SlotReelModel.ReelConfigId.Config23432, new int[] { 2, 3, 4, 3, 2 }},
	    {SlotReelModel.ReelConfigId.Config3x3, new int[] { 3, 3, 3 }},
	    };
 
    /// <summary>
    /// Takes the symbol by ref so subscribers can replace it; with several subscribers, each one
    /// sees the value left by the one before.
    /// </summary>
    public delegate void ReelSpecialSymbol(ref SymbolValue value);
    public event ReelSpecialSymbol OnReelSpecialSymbol;
    public event Action OnSpinReels;
    public event Action OnBeforeFinalBoardGeneration;
    public event Action<List<PaylineResult>> OnPreProcessSpinResults;
    public event Action<List<PaylineResult>, SpinResultSummary> OnPostProcessSpinResults;
    /// <summary>
    /// With several subscribers, only the last one's return value counts, as with any multicast
    /// delegate that returns a value.
    /// </summary>
    public event Func<bool> ShouldShowBigTextAnimation;

    private TournamentDataManager _tdm;
 
    // Mechanics
    public bool _isFreeSpinning { get; private set; }
    /// <summary>
    /// Stored in the brain's persisted data rather than in this object, so the count outlives
    /// reloads of the machine.
    /// </summary>
    public int _numSpins {
        get { return _brain._pd.numSpins; }
        set { _brain._pd.numSpins = value; }
    }
    public List<CustomMechanics> _customMechanics { get; private set; }
    public SlotReelModel.ReelConfigId _reelConfigId { get { return _themeConfig._reelConfigId; }}
    /// <summary>
    /// Null until a theme config is assigned; free spin storage keys are built from this id.
    /// </summary>
    public string _id { get { return _themeConfig == null ? null : _themeConfig._id; }}
    
    // View
    public SlotMachine _view;
    public GameObject _mechanicsContainer;

    public event Action<int> _onBonusGamePlayed;
    public event Action<int> _onSlotMachineSpin;
    public event Action<int> _onSlotMachineWinRegular;
    public event Action<int> _onSlotMachineWinBig;
    public event Action<int> _onSlotMachineWinScatter;
    /// <summary>
    /// Each of these raisers fires its event only when it has subscribers, passing on the running
    /// total it was given.
    /// </summary>
    public void OnBonusGamePlayed(int totalBonusGamesPlayed) {
        if (_onBonusGamePlayed != null) {
            _onBonusGamePlayed(totalBonusGamesPlayed);
        }
    }
    public void OnSlotMachineSpin(int totalSpins) {
        if (_onSlotMachineSpin != null) {
            _onSlotMachineSpin(totalSpins);
        }
    }
    public void OnSlotMachineWinRegular(int totalRegularWins) {
        if (_onSlotMachineWinRegular != null) {
            _onSlotMachineWinRegular(totalRegularWins);
        }
    }
    public void OnSlotMachineWinBig(int totalBigWins) {
        if (_onSlotMachineWinBig != null) {
            _onSlotMachineWinBig(totalBigWins);
        }
    }
    public void OnSlotMachineWinScatter(int totalScatterWins) {
        if (_onSlotMachineWinScatter != null) {
            _onSlotMachineWinScatter(totalScatterWins);
        }
    }

    /// <summary>
    /// The minimum number of scatter symbols needed to win free spins
    /// </summary>
    public int _scatterWinCount { get { return _isFreeSpinning ? _themeConfig._scatterWinCountFreeSpins : _themeConfig._scatterWinCount; }}
 
    /// <summary>
    /// Init reads the view's symbol collection manager, so _view must be assigned before Init is
    /// called.
    /// </summary>
    public SlotMachineModel(Brain brain, SlotMachine machine) {
        _brain = brain;
        _view = machine;
        Init();
    }
 
    /// <summary>
    /// Initializes the class
    /// </summary>
    private void Init() {
        // Must come before the reel pool is built: each SlotReelModel constructor reads
        // _slotMachineModel and its symbol collection manager from the brain.
        _brain._slotMachineModel = this;
        _spinResolver   = new SlotMachineSpinResolverModel(_brain);
        _brain._slotMachineSpinResolverModel = _spinResolver;
        _creditBalance = _brain._credits;
        _xp = _brain._xp;
        _symbolCollectionManagerModel = _view._symbolCollectionManager._model;
        _symbolCollectionManagerModel._slotMachineModel = this;
        _tdm = _brain._tdm;
        // Persisted data arrives later in DataPersisterOnDataLoaded; CheckForOutOfCoins and
        // LoadSlotMachine read _data, so they depend on that callback having fired.
        DataPersister.instance.AddOnDataLoadedCallback(this.DataPersisterOnDataLoaded);
        _brain.CreatedSlotMachineModel(this);
        _xp._onLevelIncreased += this._xp__onLevelIncreased;

        // We create a pool with the maximum number of reels and later we modify the number of reels and the even reel configuration:
        _reelsPool = new SlotReelModel[REELS_POOL_SIZE];
        for (int i = 0; i < REELS_POOL_SIZE; i++) {
            _reelsPool[i] = new SlotReelModel(i, _brain);
        }
    }

	private void DataPersisterOnDataLoaded(PersistedData data) {
		_data = data;
        // Copies the loaded spin count into the brain's persisted data through the _numSpins
        // setter.
        _numSpins = data.numSpins;
	}
 
    /// <summary>
    /// Adds custom free spins
    /// </summary>
    /// <param name="freeSpins"></param>
    public void AddCustomFreeSpins(int freeSpins) {
        // Writes straight to persisted storage through _numFreeSpins; it does not switch free spin
        // mode on.
        _numFreeSpins += freeSpins;
    }

    /// <summary>
    /// Sets the number of free spins
    /// </summary>
    public void SetFreeSpins(int freeSpins) {
        _numFreeSpins = freeSpins;
    }

    /// <summary>
    /// Processes free spins
    /// </summary>
    public void ProcessFreeSpins() {
        // Ends free spin mode once the persisted counter is used up and notifies the view; does
        // nothing outside free spin mode.
        if (_isFreeSpinning) {
            if (_numFreeSpins <= 0) {
                _isFreeSpinning = false;
                _view.OnFreeSpinningDone();
            }
        }
    }
 
	/// <summary>
	/// Useful for centralizing where we check
	/// if we can spin or not, in case we add more conditions to the gameplay
	/// </summary>
	public bool CanSpin() {
		// Stored free spins allow a spin even without coins; otherwise the coin check runs, which
		// goes through GetBetAmount and so also saves view data.
		return _numFreeSpins > 0 || !CheckForOutOfCoins();
	}

	/// <summary>
	/// Checks if we have enough credits to spin the reels
	/// </summary>
	/// <returns>True if we don't have enough credits</returns>
	public bool CheckForOutOfCoins() {
		// Never true while free spinning; otherwise it compares stored coins with the clamped
		// current bet, so 90 coins against a bet of 100 gives true.
		return !_isFreeSpinning && _data.numCoins < GetBetAmount();
	}
 
    /// <summary>
    /// Forces the free spin mode, used from the simulator
    /// </summary>
    public void ActivateSimulatorFreeSpin() {
        // Only sets the flag; unlike ActivateFreeSpinMode, it resets no counters and does not fix
        // the bet.
        _isFreeSpinning = true;
    }
 
    /// <summary>
    /// Activates free spin mode if is ready
    /// </summary>
    /// <returns></returns>
    public bool ActivateFreeSpinMode() {
        // Fails when no free spins are stored or the mode is already on, so the session counters
        // are reset only once per free spin session.
        if (_numFreeSpins <= 0 || _isFreeSpinning) {
            return false;
        }
        _isFreeSpinning = true;
        // Keeps the bet from the last regular spin; the current bet is used only when none was
        // charged yet, since free spin payouts are multiplied by _lastBetAmount.
        if (_lastBetAmount == 0) {
            _lastBetAmount = GetBetAmount();
        }
        _freeSpinPayout = 0;
        _freeSpinCnt = 0;
        _freeSpinReTriggers = 0;
        return true;
    }
 
    /// <summary>
    /// Pays the credits and returns if a regular spin (not free spin) happened
    /// </summary>
    /// <returns>true if a regular spin, false if a free spin</returns>
    public bool PayCreditsToSpin() {
        // A regular spin snapshots the clamped bet into _lastBetAmount and deducts it; a free spin
        // uses up one stored free spin, counts it and charges nothing.
        if (!_isFreeSpinning) {
            _lastBetAmount = GetBetAmount();
            _creditBalance.AddCredits(-_lastBetAmount, true, CreditBalanceModel.Giver.Normal);
            return true;
        } else {
			_numFreeSpins--;
            _freeSpinCnt++;
        }
        return false;
    }
 
    /// <summary>
    /// Increments the counter of total spins
    /// </summary>
    public void IncrementSpinCounter() {
        // Persists the new count through _numSpins before listeners receive the new total.
        _numSpins++;
        OnSlotMachineSpin(_numSpins);
    }
 
    /// <summary>
    /// Adds experience based on a bet amount
    /// </summary>
    /// <returns>The added XP</returns>
    public double AddExperience()
    {
	    // Depends only on the bet index, so it can be read before the XP is added.
	    var starAmount = GetExpStarAmount();
        // XP is based on _lastBetAmount, the bet recorded by PayCreditsToSpin or
        // ActivateFreeSpinMode, not on the currently selected bet.
        _lastBetAmountXp = _xp.AddExperienceFromBetAmount(_lastBetAmount, 1);
        _xp._view.AddFakeExperienceWithSpewingStars(_lastBetAmountXp, null, starAmount, true, 1, false, 70f, 250f, false, 0f, 0f, null);
        return _lastBetAmountXp;
    }
    
    public float GetExpStarAmount()
    {
	    // Bet index as a fraction of the range: with five bet amounts, index 2 gives 2 / 4 = 0.5,
	    // the first bet gives 0 and the last gives 1.
	    var part = _currentBetAmountIndex / (_betAmounts.Length - 1f);
	    return part;
    }

    /// <summary>
    /// Current normal bet amount.
    /// If the current index is out of range, it is clamped to the available bet amounts.
    /// </summary>
    /// <returns></returns>
    public double GetBetAmount() {
		// Falls back to 100 when no bet amounts are loaded.
		if (_betAmounts == null || _betAmounts.Length == 0) {
			Debug.LogWarning("GetBetAmount: bet amounts are null or empty! returning 100");
			return 100;
		}

        double currentBetAmount = 0;
        double maxNormalBetAmount = _betAmounts[_maxNormalBetIndex];
        // An out-of-range index is clamped and written back, so later reads see the corrected
        // value: with five amounts, index 7 becomes 4 and index -1 becomes 0.
        if (_currentBetAmountIndex < 0) {
            this._currentBetAmountIndex = 0;
            currentBetAmount = _betAmounts[_currentBetAmountIndex];
        } else if (_currentBetAmountIndex >= _betAmounts.Length) {
            this._currentBetAmountIndex = _betAmounts.Length - 1;
            currentBetAmount = this._betAmounts[_currentBetAmountIndex];
        } else {
            currentBetAmount = _betAmounts[_currentBetAmountIndex];
        }
        // Every call saves view data, including calls made from CanSpin and CheckForOutOfCoins.
        _view.SaveData();
        return currentBetAmount;
    }
    /// <summary>
    /// Plain wrapper over __currentBetAmountIndex with no checks; clamping happens only in
    /// GetBetAmount.
    /// </summary>
    public int _currentBetAmountIndex {
        get {
            return __currentBetAmountIndex;
        }
        set {
            __currentBetAmountIndex = value;
        }
    }

    public double _minBetAmount {
        get {
            // First configured bet, or 100 when the list is empty, the same fallback GetBetAmount
            // uses.
            return _betAmounts.Length > 0 ? _betAmounts[0] : 100;
        }
    }
    /// <summary>
    /// Returns true if the current bet amount reached the maximum amount
    /// </summary>
    /// <returns></returns>
    public bool IsMaxBetIndex() {
        // Compares against the last index without clamping, so an index beyond the range reads as
        // not max until GetBetAmount clamps it.
        return _currentBetAmountIndex == _betAmounts.Length - 1;
    }
 
    /// <summary>
    /// Setups some reels for an even configuration
    /// </summary>
    /// <param name="reelConfigId"></param>
    internal void SetupReelsForConfig(SlotReelModel.ReelConfigId reelConfigId) {
        // The lookup uses the theme's _reelConfigId, and that layout must be a key of
        // _symbolsPerReelConfig or the dictionary indexer throws.
        int[] numSymbolsVisiblePerReel = this._symbolsPerReelConfig[this._reelConfigId];
        _numReels = numSymbolsVisiblePerReel.Length;
 
        // Reels come from the shared pool, so switching layouts reuses the same reel objects.
        _reels = new SlotReelModel[_numReels];
        for (int i = 0; i < _numReels; i++) {
            _reels[i] = _reelsPool[i];
        }
 
        _spinResolver._numReels = _numReels;
        // The resolver gets only the first reel's visible count, for example 2 for Config23432
        // even though its middle reel shows 4.
        _spinResolver._numVisibleSymbolsPerReel = numSymbolsVisiblePerReel[0];
        // Walks the whole pool size and skips reels beyond the layout, leaving their settings as
        // they were.
        for (int i = 0; i < 5; i++) {
            if (i < _numReels) {
                int numSymbols = numSymbolsVisiblePerReel[i];
                SlotReelModel reel = _reels[i];
                reel._numSymbolsVisible = numSymbols;
                // Adds one hidden symbol above and one below, so a reel showing 3 symbols holds 5.
                reel._numSymbols = reel._numSymbolsVisible + SlotReelModel.EXTRA_SYMBOLS_TOP + SlotReelModel.EXTRA_SYMBOLS_BOT;
            }
        }
    }
 
    /// <summary>
    /// Sets the index of the max normal bet during normal gameplay
    /// </summary>
    /// <param name="xpLevel"></param>
    public void _xp__onLevelIncreased(int xpLevel) {
        // Opens every bet at any level; the level argument is not read.
        _maxNormalBetIndex = _betAmounts.Length - 1;
    }
 
    /// <summary>
    /// Loads a new SlotMachine, including the presenter which loads all its dependent components
    /// </summary>
    public void LoadSlotMachine() {
        // Mechanics load before the view, and the bet amounts must be set before
        // _xp__onLevelIncreased reads their length.
        CustomMechanicsLoad();
        _view.LoadSlotMachine();
        UpdateBetAmounts();
        this._xp__onLevelIncreased(_data.xpLevel);
    }
 
    /// <summary>
    /// Unloads the current SlotMachine, including its custom mechanics
    /// </summary>
    public void UnloadSlotMachine() {
        CustomMechanicsUnload();
        _view.UnloadSlotMachine();
    }
 

	/// <summary>
    /// Update _betAmounts array, based on the options defined on the BetAmountManager class
    /// </summary>
    /// <param name="nextLevel"></param>
    public void UpdateBetAmounts(bool nextLevel = false) {
		bool betAmountOverridden = false;
		// Level-based bets from BetAmountManager take priority, and nextLevel previews the amounts
		// for the level above; a null result falls back to the theme's list.
		if (_betAmountDependsOnLevel) {
	        int level = _brain._pd.xpLevel;
	        if (nextLevel) level++;
	        var betAmounts = BetAmountManager.GetBetAmountsForLevel(level, _spinResolver._numPayLines);
	        if (betAmounts != null) {
                _betAmounts = betAmounts;
                betAmountOverridden = true;
            }
        }
        if (!betAmountOverridden) {
            // Copies the theme's values into a new array, so later changes to _betAmounts leave
            // the config untouched.
            _betAmounts = new double[_themeConfig._betAmounts.Length];
            for (int i = 0; i < _themeConfig._betAmounts.Length; i++) {
                _betAmounts[i] = _themeConfig._betAmounts[i];
            }
        }
    }
 
    /// <summary>
    /// Inits the spin
    /// </summary>
    public void InitSpin() {
        // Clears per-spin state: the forced-win flag, the level-up flag and the spin log.
        _symbolCollectionManagerModel._forcedWin = false;
        _readyForLevelUp = false;
        SpinLoggerReset();
    }
 
    /// <summary>
    /// Tries to force the wins
    /// </summary>
    public void TryForceWins() {
        // Applies on the last free spin, when the counter has already reached 0, and only if the
        // session has paid nothing so far.
        if (_isFreeSpinning && _numFreeSpins == 0 && _freeSpinPayout <= 0) { // If it is the last free spin and we didn't win, we force it to win
            _symbolCollectionManagerModel.ForceWin(ForcedWinType.Win, false, false);
        }
        // Independent of the check above, so both forced wins can be requested in the same spin.
        if (_view._frenzyModeState._active) {
            _symbolCollectionManagerModel.ForceWin(ForcedWinType.ExpandingWildOnTheLastReel, false, false);
        }
    }

	public void PrepareSpin() {
		_symbolCollectionManagerModel.NewSpin();
	}
 
    /// <summary>
    /// Gets a custom mechanics instance based on the type specified
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public T GetCustomMechanics<T>() where T : CustomMechanics {
        // Returns the first mechanic of type T in execution order, or null with an error log when
        // none is loaded.
        T result = (T)_customMechanics.Find(m => m is T);
        if (result == null) {
            Debug.LogError("Mechanics not found "+typeof(T));
        }
        return result;
    }
 
    /// <summary>
    /// Loads all CustomMechanics included inside a container specified on the SlotMachineThemeConfig
    /// </summary>
    public void CustomMechanicsLoad() {
        // The list is rebuilt on every load and stays empty when the theme has no container.
        _customMechanics = new List<CustomMechanics>();
        if (_themeConfig._customMechanicsContainer != null) {
                _mechanicsContainer = (GameObject)GameObject.Instantiate(_themeConfig._customMechanicsContainer);
            _mechanicsContainer.transform.parent = _view.transform;
            foreach (var customMechanics in _mechanicsContainer.GetComponentsInChildren<CustomMechanics>()) {
                _customMechanics.Add(customMechanics);
            }
        }
        // Sorted by ascending executionOrder; List.Sort is unstable, so mechanics with equal order
        // can end up in any order.
        _customMechanics.Sort((s1, s2) => {
            if (s1.executionOrder > s2.executionOrder) {
                return 1;
            } else if (s1.executionOrder < s2.executionOrder) {
                return -1;
            }
            return 0;
        });
        // The secure-random lock is held for the whole Init and LateInit pass and released only
        // after every mechanic has finished both.
        _brain._lockSecureRndUsage = true;
        foreach (var customMechanics in _customMechanics) {
            customMechanics.Init(_brain);
            Debug.LogFormat("Found custom mechanics: {0} order={1}", customMechanics.GetType(), customMechanics.executionOrder);
        }
        // LateInit runs after every Init, so each mechanic's LateInit can count on all the others
        // having been initialised.
        foreach (var customMechanics in _customMechanics) {
            customMechanics.LateInit();
        }
        _brain._lockSecureRndUsage = false;
    }
 
    /// <summary>
    /// Unloads all CustomMechanics including the container
    /// </summary>
    internal void CustomMechanicsUnload() {
        foreach (var m in _customMechanics) {
            // Null entries are skipped; the container is destroyed only after each mechanic has
            // unloaded.
            if (m != null) m.Unload();
        }
        if (_mechanicsContainer != null) {
            GameObject.Destroy(_mechanicsContainer);
        }
    }

    private string FinalBoardToString() {
        SymbolSpriteData[,] board = _symbolCollectionManagerModel._finalBoard;
        if (board == null) {
            return "null";
        }

        var sb         = new StringBuilder();
        // The board is indexed [column,row] and printed one row per line. Each name is padded to
        // 12 characters plus one separator, so a 4-letter name takes 4 + 8 + 1 = 13 characters;
        // longer names get only the separator.
        int charCount  = 12; // pad all symbol names in text to the same width
        sb.AppendLine("--------------------------------");
        for (int row = 0; row < board.GetLength(1); row++) {
            for (int col = 0; col < board.GetLength(0); col++) {
                // The text is left-aligned and padded with spaces
                string s   = board[col, row]._symbolValue.ToString();
                int numLen = s.Length;
                int padLen = charCount - numLen;
                sb.Append(s);
                for (; padLen > 0; padLen--) {
                    sb.Append(" ");
                }
                sb.Append(" ");
            } // col
            sb.Append("\n");
        } // row
        sb.Append("--------------------------------");

        return sb.ToString();
    }
 
    internal List<PaylineResult> GetSpinResults() {
        SymbolSpriteData[,] finalBoard = _symbolCollectionManagerModel._finalBoard;
        List<PaylineResult> results = null;
        // The theme flag picks the resolver: the 1024-paylines variant or the regular payline one.
        if (_themeConfig._use1024Paylines) {
            results = _spinResolver.ProcessSpinResult1024Paylines(finalBoard);
        } else {
            results = _spinResolver.ProcessSpinResult(finalBoard);
        }
        return results;
    }
    public void HandleSpecialSymbol(ref SymbolValue value) {
        if (OnReelSpecialSymbol != null) {
            OnReelSpecialSymbol(ref value);
        }
    }
    public void GenerateFinalBoard() {
	    // Starts a new spin in the symbol collection manager before OnBeforeFinalBoardGeneration
	    // listeners run.
	    PrepareSpin();
        if (OnBeforeFinalBoardGeneration != null) {
            OnBeforeFinalBoardGeneration();
        }
        var reelsLength = _reels.Length;
        for (int i = 0; i < reelsLength; i++) {
            // Without designer tuning, each reel loads two collections: one from _reels[0] with
            // the secure generator (last argument true) and one from _spinningReels[0] with the
            // regular generator. It then draws as many final-board symbols as reel 0 shows.
            if (!_themeConfig._useSlotDesignerTuning) {
                _symbolCollectionManagerModel.LoadNewSymbolCollectionFromReelsData(_brain._secureRnd, _spinResolver._reels[0], i, true);
                _symbolCollectionManagerModel.LoadNewSymbolCollectionFromReelsData(_brain._rnd, _spinResolver._spinningReels[0], i, false);
                var synch = true;
                if (synch) {
                    for (int s2 = 0; s2 < _reels[0]._numSymbolsVisible; ++s2) {
                        _symbolCollectionManagerModel.GetRandomSymbolIdForFinalBoard(i, false);
                    }
                }
            } else {
                // With designer tuning, reel i uses its own order and weight tables for normal and
                // free spins, then generates its final-board symbols.
                _symbolCollectionManagerModel.LoadSymbolCollectionFromSlotDesignerReelData(_brain._secureRnd, _spinResolver._reelsOrder[i],
                    _spinResolver._reelsOrderWeights[i],
                    _spinResolver._reelsOrderFreeSpins[i],
                    _spinResolver._reelsOrderFreeSpinsWeights[i],
                    i,
                    _themeConfig._tallSymbolHeight,
                    SymbolValue.None);
                _symbolCollectionManagerModel.GenerateFinalBoardSymbols(i, -1);
            }
        }
    }
    public SpinResultSummary GetSpinResultSummary(List<PaylineResult> results) {
        var summary = new SpinResultSummary();
        for (var i = 0; i < results.Count; ++i) {
            PaylineResult result = results[i];
            // Each paying line adds its payOut times the bet, so 5 on a bet of 100 adds 500; lines
            // that pay nothing are sorted by symbol instead.
            if (result._payOut > 0) {
                summary._totalPayout += result._payOut * _lastBetAmount;
            } else if (result._symbol == SymbolValue.Hi_Scatter) {
                summary._freeSpinsPaylines.Add(result);
                // Scatters beyond the threshold add free spins: 4 scatters with _scatterWinCount 3
                // give 5 + 1 = 6.
                int extraFs = Mathf.Max(result._symbolPositions.Length - _scatterWinCount, 0);
                summary._freeSpins += FREE_SPINS + extraFs;
                _brain._pd.scatterMatches++;
            } else if (result._symbol == SymbolValue.Hi_Bonus) {
                summary._minigamePaylines.Add(result);
                summary._minigamePlays += MINIGAME_PLAYS;
            } else if (result._symbol == SymbolValue.Xp_Star) {
                summary._bonusXp = result;
            }
        }
        // Tournament points are the payout times the current ratio; the key is stored so the
        // points are applied later only if that tournament is still valid.
        if (TournamentDataManager.instance.IsBettingInTournament(string.Empty)) {
            summary._tournamentPoints = summary._totalPayout * TournamentDataManager.instance.GetTournamentPointRatio();
            summary._tournamentKey = TournamentDataManager._data.key;
        }
        return summary;
    }
    public void GenerateAndApplyFinalBoard() {
        // Saved before this spin can add free spins, so the view can compare the counts.
        _view._prevNumFreeSpins = _numFreeSpins;

		LogAction ("GenerateAndApplyFinalBoard is called");
		LogActionFormat("Starting xp: ({0}, {1})", _xp._expAmount.ToString(), _xp._expLevel.ToString());
        double xp = AddExperience();
		LogActionFormat("Updated xp to ({0}, {1})", _xp._expAmount.ToString(), _xp._expLevel.ToString());

		// Each of these log lines draws a value from the secure generator in order to record it.
		LogActionFormat("Rnd before GenerateFinalBoard :: {0}", _brain._secureRnd.Range(0,100).ToString());
        GenerateFinalBoard();
		LogActionFormat("Rnd after GenerateFinalBoard :: {0}", _brain._secureRnd.Range(0,100).ToString());
 
        if (OnSpinReels != null) {
            OnSpinReels();
        }
		LogAction (FinalBoardToString());

        // Results are computed after OnSpinReels listeners have run.
        _currentPaylineResults = GetSpinResults();
 
        if (OnPreProcessSpinResults != null) OnPreProcessSpinResults(_currentPaylineResults);
        // The summary is built after OnPreProcessSpinResults, so listeners can change the results
        // first; the base XP from AddExperience is then added to it.
        _currentSpinResultSummary = GetSpinResultSummary(_currentPaylineResults);
        _currentSpinResultSummary._totalXp += xp;
        if (OnPostProcessSpinResults != null) OnPostProcessSpinResults(_currentPaylineResults, _currentSpinResultSummary);
 
        if (_currentSpinResultSummary._bonusXp != null) {
            // Bonus XP is the star count times this spin's base XP, so 3 stars with 40 base XP add
            // 120.
            var adjusted = _currentSpinResultSummary._bonusXp._count * _lastBetAmountXp;
			LogActionFormat("_currentSpinResultSummary._bonusXp != null, so adding {0} xp",adjusted.ToString());
            _xp.AddExperienceRaw(adjusted, false);
            _currentSpinResultSummary._totalXp += adjusted;
        }
 
        // Needs _currentPaylineResults and the summary's payout, so it runs after both are set.
        HandleBigWin();

		LogActionFormat("_currentSpinResultSummary._totalPayout = {0}", _currentSpinResultSummary._totalPayout.ToString());

        // A payout is credited and counted as either a big win or a regular win; during free spins
        // it also adds to the session totals, and the view first receives the previous total.
        if (_currentSpinResultSummary._totalPayout > 0) {
			_creditBalance.AddCredits(_currentSpinResultSummary._totalPayout, false, CreditBalanceModel.Giver.Normal);
            if (_gotBigWin) {
                _brain._pd.bigWins++;
            } else {
                _brain._pd.wins++;
            }
			if (_isFreeSpinning) {
				_view._lastFreeSpinPayout = _freeSpinPayout;
				_freeSpinPayout += _currentSpinResultSummary._totalPayout;
				_freeSpinXp += _currentSpinResultSummary._totalXp;
			}
		}
        // Tournament scoring applies only if the key captured in the summary is still valid, and
        // the bet is recorded even when the spin paid nothing.
        if (!string.IsNullOrEmpty(_currentSpinResultSummary._tournamentKey) && TournamentDataManager.instance.IsTournamentKeyStillValid(_currentSpinResultSummary._tournamentKey)) {
            if (_currentSpinResultSummary._tournamentPoints > 0) {
                TournamentDataManager.instance.AddPointsToModel(_currentSpinResultSummary._tournamentPoints, false);
            }
            TournamentDataManager.instance.AddBetScore(_lastBetAmount);
        }
        // Awarded free spins are added to the persisted counter, and each award counts as a
        // retrigger.
        if (_currentSpinResultSummary._freeSpins > 0) {
            _brain._pd.scatterMatches++;
            _numFreeSpins += _currentSpinResultSummary._freeSpins;
            _freeSpinReTriggers++;
        }
    }
	private void HandleBigWin() {
		// Both flags are reset on every spin and can be set only when the big text animation is
		// allowed.
		_gotBigWin5InARow = false;
		_gotBigWin = false;
		if (shouldShowBigTextAnimation) {
			// 5 in a row
			foreach (PaylineResult pr in _currentPaylineResults) {
				// The first five-of-a-kind line stops the search; its flag is set only if the
				// theme shows that animation.
				if (pr._match == PaylineResultMatchType.InARow && pr._count == 5) {
					if (_themeConfig._show5InARowAnimation) {
						_gotBigWin5InARow = true;
					}
					break;
				}
			}
			// A big win needs the payout to reach the threshold: a bet of 100 with _bigWinWager 10
			// needs 1000.
			if (!_gotBigWin && _currentSpinResultSummary._totalPayout >= bigWinAmount) {
				_gotBigWin = true;
			}
		}
		// The extra XP equals the spin's base XP and is given for either kind of big win.
		if (_giveBigWinExtraXp) {
			if (_gotBigWin || _gotBigWin5InARow) {
				Debug.LogError(string.Format("Got big win, so adding {0} xp",bigWinBonusXpAmount.ToString()));
				_xp.AddExperienceRaw(bigWinBonusXpAmount, false);
			}
		}
 
	}

    public bool shouldShowBigTextAnimation {
        get {
			// Suppressed during free spins and on spins that award free spins; otherwise the event
			// decides, and with no subscribers the animation is shown.
			if (_isFreeSpinning || _currentSpinResultSummary._freeSpins != 0) {
                return false;
            }
            if (ShouldShowBigTextAnimation != null) {
                return ShouldShowBigTextAnimation();
            }
            return true;
        }
    }

    public double bigWinBonusXpAmount {
        get {
            return _lastBetAmountXp;
        }
    }

    public double bigWinAmount {
        get {
            return _lastBetAmount * _themeConfig._bigWinWager;
        }
    }

    public ForcedWinOverride GetForcedWinForTheme(ForcedWinType currentForcedWinType, bool reverseLookup = false) {
        // The first override whose source type, or target type when reverseLookup is set, matches
        // is returned.
        if (_themeConfig._forcedWinOverrides != null) {
            for (int i = 0, iMax = _themeConfig._forcedWinOverrides.Length; i < iMax; i++) {
                var fwo = _themeConfig._forcedWinOverrides[i];
                var fwt = reverseLookup ? fwo._toWin : fwo._fromWin;
                if (fwt == currentForcedWinType) {
                    return fwo;
                }
            }
        }
        // With no minigame prefab, a Bonus request maps to an override whose _toWin keeps its
        // default value.
        if (currentForcedWinType == ForcedWinType.Bonus && !_hasMiniGame) {
            return new ForcedWinOverride() { _fromWin = ForcedWinType.Bonus };
        }
        // Any other type maps to itself.
        return new ForcedWinOverride() { _fromWin = currentForcedWinType, _toWin = currentForcedWinType };
    }

    public bool _hasMiniGame {
        get {
            return _themeConfig._genericMiniGamePrefab != null;
        }
    }

    /// <summary>
    /// Free spin counts are stored per theme id in the persisted key-value collection under this
    /// prefix, so each theme keeps its own count.
    /// </summary>
    private static string NUM_FREE_SPINS_KEY_PREFIX = "num_free_spins_";

    public int _numFreeSpins {
        get { return GetNumFreeSpins(_brain._pd, _id); }
        set { SetNumFreeSpins(_brain._pd, _id, value); }
    }

    private static string NumFreeSpinsKey(string type) {
        return NUM_FREE_SPINS_KEY_PREFIX + type;
    }

    private static void SetNumFreeSpins(PersistedData pd, string type, int count) {
        if (pd.genericKeyValueCollection == null) {
            pd.genericKeyValueCollection = new GenericKeyValueCollection();
        }
        string key = NumFreeSpinsKey(type);
        pd.genericKeyValueCollection.Set(key, count);
        // A count of zero removes the key instead of leaving 0 stored.
        if (count == 0) { // try to remove key instead of saving a 0
            pd.genericKeyValueCollection.Remove(key);
        }
    }

    private static int GetNumFreeSpins(PersistedData pd, string type) {
        // Returns 0 when no collection exists; otherwise it returns what TryGetInt writes for the
        // theme's key.
        int c = 0;
        if (pd.genericKeyValueCollection == null) {
            return c;
        }
        pd.genericKeyValueCollection.TryGetInt(NumFreeSpinsKey(type), out c);
        return c;
    }

    public static void ResetFreeSpins(PersistedData pd) {
        if (pd.genericKeyValueCollection == null) {
            return ;
        }
        // Matching keys are gathered first and removed afterwards, so the collection is not
        // changed while it is being enumerated.
        var cloned = new List<string>();
        foreach (KeyValuePair<string, string> kv in pd.genericKeyValueCollection) {
            var key = kv.Key;
            if (key.StartsWith(NUM_FREE_SPINS_KEY_PREFIX)) {
                cloned.Add(key);
            }
        }

        cloned.Map(key => pd.genericKeyValueCollection.Remove(key));
    }

	// Super Developer Logging
	private StringBuilder _spinLogger = new StringBuilder();

	/// <summary>
	/// Log lines accumulate until SpinLoggerReset, which InitSpin calls at the start of each spin.
	/// </summary>
	public void LogAction(string msg) {
		_spinLogger.AppendLine (msg);
	}

	public void LogActionFormat(string fmt, params string[] args) {
		_spinLogger.AppendLine (string.Format(fmt,args));
	}

	public void LogSecureRandomTest(string descr) {
		// Draws from the secure generator in order to record the value it returns.
		var msg = string.Format ("{0}: {1}", descr, _brain._secureRnd.Range(0,100).ToString());
		LogAction (msg);
	}

	public void SpinLoggerReset() {
		// Setting Length to 0 empties the builder while keeping its capacity.
		_spinLogger.Length = 0;
	}

	public string SpinLoggerRead() {
		return _spinLogger.ToString ();
	}

	public void SpinLoggerPrint() {
	}
}
