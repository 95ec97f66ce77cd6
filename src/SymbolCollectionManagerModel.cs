/*
 * Keeps the per-reel symbol sources and the final board for a slot machine. Symbols come either
 * from weighted shuffle bags per reel or from ordered reel strips (normal and free-spin). For
 * ordered strips, a stop position is picked and the symbols around it are read. As reels land, it
 * fills _finalBoard, _reelSymbols and the per-symbol counts in _boardSymbols, and records stop
 * positions in _lastFinalBoardPositions, which replays and reel-stop checks read back. Forced
 * outcomes come from tuning text parsed into per-type queues of ForcedWin entries, pruned against
 * persisted counts and advanced by slot machine events. ForceWin and ForceOdds simulate boards
 * until one fits, then either queue its symbols in _overrideSymbols or set _replayTrigger so the
 * next NewSpin replays stored positions. LoadSymbols must run before any spin, and the public
 * _slotMachineModel field must be assigned before Start's callbacks or any spin method run.
 */
using UnityEngine;
using System.Collections.Generic;

public class SymbolCollectionManagerModel {
  //////////////////////////////////////////////////
  // SymbolCollectionManagerModel
  //
  // This manages the constantly changing symbol collections
  // used to supply next symbol on a landing spin.
  //////////////////////////////////////////////////

  //////////////////////////////////////////////////
  // DATA MEMBERS
  public const int NUM_XP_TO_JACKPOT_SYMBOLS = 5;

  /// <summary>
  /// Sprite data per symbol value, filled by LoadSymbols, including the star symbol.
  /// SymbolSpriteData is a reference type, so callers that set fields on an entry returned by
  /// GetSpriteIdForSymbolId change the stored entry itself.
  /// </summary>
  private Dictionary<SymbolValue,SymbolSpriteData> _spriteIds = new Dictionary<SymbolValue,SymbolSpriteData>();
  /// <summary>
  /// Symbol per value, including the star. Its keys decide which counts NewSpin resets and which
  /// strip entries LoadNewSymbolCollectionFromReelsData accepts.
  /// </summary>
  private Dictionary<SymbolValue,Symbol> _symbolDict = new Dictionary<SymbolValue,Symbol>();
  private SymbolCollectionManager _symbolCollectionManager;
  public SlotMachine _slotMachine;
  public SlotMachineModel _slotMachineModel;
  /// <summary>
  /// Set when persisted data loads; SetupForcedWins reads the objective counts from it.
  /// </summary>
  private PersistedData _data;
  public Brain _brain;
  private TournamentDataManager _tdm;

  public Symbol[] _symbols;

  // OLD WEIGHTED SHUFFLE LOOPS:
  private List<URandom.ShuffleBagCollection<SymbolValue>> _shuffleBags;
  /// <summary>
  /// Both lists hold one bag per reel, indexed by reelId. Bags are only ever appended, so after a
  /// clear they must be loaded in reel order 0, 1, 2 and so on for the index to match the reel.
  /// </summary>
  private List<URandom.ShuffleBagCollection<SymbolValue>> _shuffleBagsSpinning;

  // NEW ORDERED SYMBOL LOOPS:
  private OrderedReels _ordered;
  /// <summary>
  /// Stays null when no free-spin strip was loaded, and GetReelsConfig then falls back to _ordered.
  /// </summary>
  private OrderedReels _orderedFreeSpins;
  public int[,] _extraTopSymbolTallPositions;
  public int[,] _extraBottomSymbolTallPositions;


  /// <summary>
  /// Set by ForceWin and ForceOdds in slot designer tuning mode. NewSpin turns it into _replaying
  /// for exactly one spin, during which GenerateFinalBoardSymbols reuses _lastFinalBoardPositions
  /// instead of recording new ones.
  /// </summary>
  public bool _replayTrigger;
  private bool _replaying;
  private bool _useWeightsInOrderedReels;

  /// <summary>
  /// Per reel, the symbol values landed so far, in the order they were added. In the shuffle-bag
  /// path, index equals board row, because GetRandomSymbolIdForFinalBoard writes the row at the
  /// list's current count.
  /// </summary>
  public List<List<SymbolValue>> _reelSymbols;
  /// <summary>
  /// Per-reel strip index of the last final board. LoadSymbols fills it with one zero per reel, and
  /// GenerateFinalBoardSymbols treats -1 as no stored position.
  /// </summary>
  public List<int> _lastFinalBoardPositions = new List<int>();

  /// <summary>
  /// Indexed [reel, row]. The second dimension is taken from reel 0's visible count, so no other
  /// reel may show more rows than reel 0.
  /// </summary>
  public SymbolSpriteData[,] _finalBoard;
  /// <summary>
  /// One symbol just above each reel's visible window, with _extraBottomSymbols holding the one
  /// just below; GenerateFinalBoardSymbols fills both.
  /// </summary>
  public SymbolSpriteData[,] _extraTopSymbols;
  public SymbolSpriteData[,] _extraBottomSymbols;

  /// <summary>
  /// How many times each symbol value currently appears on the final board, keyed by every loaded
  /// symbol plus the star. It caps bonus and scatter symbols at three per board.
  /// </summary>
  public Dictionary<SymbolValue,int> _boardSymbols = new Dictionary<SymbolValue,int>();

  /// <summary>
  /// Per reel; when not None, GetNextSymbolSpriteId returns this value instead of drawing from the
  /// bag. NewSpin resets every entry to None.
  /// </summary>
  public SymbolValue[] _reelOverrideSymbol;
  /// <summary>
  /// Board symbols queued reel by reel, rows 0 upward within each reel, by ForceWin and ForceOdds.
  /// SetForceSymbols turns an empty queue into null.
  /// </summary>
  public Queue<SymbolValue> _overrideSymbols;

  /// <summary>
  /// Only ever set to true, so once any forced win was active, every later tuning load subscribes
  /// GotSpin again; GotSpin unsubscribes itself when nothing remains.
  /// </summary>
  private bool _usingForcedWins;

  /// <summary>
  /// True while a forced board is pending. It makes ForceOdds return at once and ForceWin return
  /// unless forceOverride is passed.
  /// </summary>
  public bool _forcedWin;
  /// <summary>
  /// Pending forced wins per type, in tuning-file order. Only the first entry of each list is
  /// active, and lists that become empty are removed, so a present key always has a first entry.
  /// </summary>
  public Dictionary<ForcedWinType, LinkedList<ForcedWin>> _forcedWins = new Dictionary<ForcedWinType, LinkedList<ForcedWin>>();
  /// <summary>
  /// Counted only while GotSpin is subscribed to spin events.
  /// </summary>
  public int _spinsSinceStart;

  /// <summary>
  /// Gets the total count for all symbols and stars, not including None
  /// </summary>
  public int _numSymbols {
    get {
      // Throws before LoadSymbols has set _symbols. For example, 10 loaded symbols give 11.
      return _symbols.Length + 1;// `+1` for stars
    }
  }

  //////////////////////////////////////////////////
  // CONSTRUCTORS

  public SymbolCollectionManagerModel(SymbolCollectionManager symbolCollectionManager, Brain brain, SlotMachine slotMachine) {
    // _slotMachineModel is not assigned here; it has to be set on the public field before Start's
    // callbacks fire or any spin or force method runs.
    _symbolCollectionManager = symbolCollectionManager;
    _brain = brain;
    _slotMachine = slotMachine;
    _tdm = brain._tdm;
    // Each reel stop is checked against the position recorded for the final board. This
    // subscription is not removed anywhere in this class.
    _slotMachine.OnReelStop += OnSlotMachineReelStop;
  }

  /// <summary>
  /// Only in slot designer tuning mode: compares the strip position recorded when the final board
  /// was generated with the position the reel actually stopped on. The check uses GetReelsConfig,
  /// so it compares free-spin strips during free spins, and a mismatch is only logged.
  /// </summary>
  private void OnSlotMachineReelStop(int reelId) {
    if (_slotMachine._themeConfig._useSlotDesignerTuning) {
      OrderedReels reelsConfig = GetReelsConfig();
      if (_lastFinalBoardPositions[reelId] != reelsConfig._spinningPositions[reelId]) {
        FC.Debug.LogError(string.Format("FinalBoard({0}) and Current Reel({1}) positions DO NOT match on reel {2}", _lastFinalBoardPositions[reelId], reelsConfig._spinningPositions[reelId], reelId));
      }
    }
  }

  //////////////////////////////////////////////////
  // PUBLIC API

  public void Start() {
    // PersistedDataLoaded in turn registers SetupForcedWins, so forced wins are built only once
    // both persisted data and tuning data have arrived.
    DataPersister.instance.AddOnDataLoadedCallback(PersistedDataLoaded);
    SetForceSymbols();
  }

  /// <summary>
  /// These four handlers each forward the event's running count to GotForcedWinObjective with their
  /// own forced win type.
  /// </summary>
  private void GotBigWin(int cnt) {
    GotForcedWinObjective(ForcedWinType.BigWin, cnt);
  }

  private void GotRegularWin(int cnt) {
    GotForcedWinObjective(ForcedWinType.Win, cnt);
  }

  private void GotScatterMatch(int cnt) {
    GotForcedWinObjective(ForcedWinType.Scatter, cnt);
  }

  private void GotBonusGame(int cnt) {
    GotForcedWinObjective(ForcedWinType.Bonus, cnt);
  }

  /// <summary>
  /// cnt is the running total reported by the event. When the head entry still reports itself
  /// active for that count, its spins-since-win counter restarts. Otherwise the head is dropped and
  /// the next entry becomes active. When a type's list empties, the type is removed and the handler
  /// for its event is unsubscribed.
  /// </summary>
  private void GotForcedWinObjective(ForcedWinType forcedWinType, int cnt) {
    FC.Debug.Log("GotForcedWinObjective: " + forcedWinType.ToString() + " x " + cnt);
    if (_forcedWins.ContainsKey(forcedWinType)) {
      if (_forcedWins[forcedWinType].First.Value.IsActiveForObjectiveCount(cnt)) {
        FC.Debug.LogFormat("GotForcedWinObjective: got {0} / {1} wins, so resetting spins since win to 0", _forcedWins[forcedWinType].First.Value._objectiveCount, cnt);
        _forcedWins[forcedWinType].First.Value._spinsSinceWin = 0;
      } else {
        _forcedWins[forcedWinType].RemoveFirst();
        var remainingForcedWinsForType = _forcedWins[forcedWinType].Count;
        if (remainingForcedWinsForType == 0) {
          FC.Debug.Log("GotForcedWinObjective: done with this forced win");
          _forcedWins.Remove(forcedWinType);
          // Unsubscribes the one handler that matches the finished type, so later events of that
          // type stop reaching this method.
          switch (forcedWinType) {
            case ForcedWinType.BigWin:
              _slotMachineModel._onSlotMachineWinBig -= GotBigWin;
              break;
            case ForcedWinType.Win:
              _slotMachineModel._onSlotMachineWinRegular -= GotRegularWin;
              break;
            case ForcedWinType.Bonus:
              _slotMachineModel._onBonusGamePlayed -= GotBonusGame;
              break;
            case ForcedWinType.Scatter:
              _slotMachineModel._onSlotMachineWinScatter -= GotScatterMatch;
              break;
          }
        } else {
          FC.Debug.Log("GotForcedWinObjective: still need more forced wins: " + remainingForcedWinsForType);
        }
      }
    } else {
      // Reached when an event arrives for a type that has no pending entries.
      FC.Debug.LogError("GotForcedWinObjective: not looking for this forced win type: " + forcedWinType.ToString());
    }
  }

  /// <summary>
  /// Runs on every spin. It walks the active types, and the first head entry whose AddSpin returns
  /// true triggers a ForceWin with forceOverride set, replacing any pending forced board. The break
  /// limits this to one forced win per spin. The first type found is decided by the dictionary's
  /// enumeration order.
  /// </summary>
  private void GotSpin(int cnt) {
    bool anyOverridesStillActive = false;
    _spinsSinceStart += 1;
    foreach (KeyValuePair<ForcedWinType, LinkedList<ForcedWin>> kv in _forcedWins) {
      anyOverridesStillActive = true;
      ForcedWinType forcedWinType = kv.Key;
      ForcedWin forcedWinOverrideEntry = kv.Value.First.Value;
      if (forcedWinOverrideEntry.AddSpin()) {
        ForceWin(forcedWinType, false, true);
        break;
      }
    }
    // Reached only when _forcedWins is empty, because the flag is set inside the loop body.
    if (!anyOverridesStillActive) {
      // we are no longer using forced wins, so unhook the callback
      _slotMachineModel._onSlotMachineSpin -= GotSpin;
    }
  }

  /// <summary>
  /// _data is stored before the tuning callback is registered because SetupForcedWins reads
  /// objective counts from it.
  /// </summary>
  private void PersistedDataLoaded(PersistedData data) {
    _data = data;
    TuningDataManager.instance.AddOnGotTuningDataCallback(SetupForcedWins);
  }

  /// <summary>
  /// Can run again whenever new tuning arrives, so every handler is unsubscribed and the table
  /// cleared first. Removing a delegate that was never added does nothing in C#, so no handler ends
  /// up subscribed twice.
  /// </summary>
  private void SetupForcedWins(TuningData tuning) {
    FC.Debug.Log("SymbolCollectionManager: got new tuning data");

    // clear subscriptions for forced win objectives
    _slotMachineModel._onSlotMachineSpin -= GotSpin;
    _slotMachineModel._onSlotMachineWinRegular -= GotRegularWin;
    _slotMachineModel._onBonusGamePlayed -= GotBonusGame;
    _slotMachineModel._onSlotMachineWinScatter -= GotScatterMatch;
    _slotMachineModel._onSlotMachineWinBig -= GotBigWin;

    _forcedWins.Clear();

    string forceResults = tuning.forceResults;
    // RemoveEmptyEntries drops blank lines, so every remaining line has at least one character and
    // line[0] exists.
    string[] lines = forceResults.Split(HelperMethods.SPLIT_NEWLINES, System.StringSplitOptions.RemoveEmptyEntries);

    int numForcedWinsLoaded = 0;

    for (int i = 0; i < lines.Length; i++) {
      string line = lines[i];
      // Lines starting with a space, '#' or '/' are treated as comments.
      if (line[0] == ' ' || line[0] == '#' || line[0] == '/') {
        continue;
      }
      string[] cells = line.Split(HelperMethods.SPLIT_COMMA_SPACE, System.StringSplitOptions.RemoveEmptyEntries);

      // Each data line needs at least three integer cells. Fewer cells throw
      // IndexOutOfRangeException, and non-numeric cells throw FormatException from int.Parse,
      // which ends the load.
      ForcedWin forcedWin = new ForcedWin(int.Parse(cells[0]), int.Parse(cells[1]), int.Parse(cells[2]), 0);

      if (!_forcedWins.ContainsKey(forcedWin._type)) {
        _forcedWins.Add(forcedWin._type, new LinkedList<ForcedWin>());
      }
      // Appending keeps each type's entries in file order, so the first listed entry for a type is
      // the first one that becomes active.
      _forcedWins[forcedWin._type].AddLast(forcedWin);
      numForcedWinsLoaded += 1;
    }
    FC.Debug.Log("processed " + numForcedWinsLoaded + " forced wins.");

    // handle each type of forced win
    if (AddForcedWins(_data.bonusGamesPlayed, ForcedWinType.Bonus)) {
      _slotMachineModel._onBonusGamePlayed += GotBonusGame;
    }
    if (AddForcedWins(_data.scatterMatches, ForcedWinType.Scatter)) {
      _slotMachineModel._onSlotMachineWinScatter += GotScatterMatch;
    }
    if (AddForcedWins(_data.bigWins, ForcedWinType.BigWin)) {
      _slotMachineModel._onSlotMachineWinBig += GotBigWin;
    }
    if (AddForcedWins(_data.wins, ForcedWinType.Win)) {
      _slotMachineModel._onSlotMachineWinRegular += GotRegularWin;
    }

    // The spin handler is needed only while at least one type has pending entries.
    if (_usingForcedWins) {
      _slotMachineModel._onSlotMachineSpin += GotSpin;
    }
  }

  /// <summary>
  /// Drops entries whose objective count has already been reached. For example, with a persisted
  /// count of 4 and entries for counts 3, 5 and 8, the entry for 3 is removed and 5 becomes the
  /// head. Returns true when entries remain; otherwise the type key is removed so later lookups
  /// find nothing.
  /// </summary>
  private bool AddForcedWins(int currentObjectiveCount, ForcedWinType forcedWinType) {
    if (!_forcedWins.ContainsKey(forcedWinType)) {
      return false;
    }
    var forcedWins = _forcedWins[forcedWinType];
    while (forcedWins.Count > 0 && forcedWins.First.Value._objectiveCount <= currentObjectiveCount) {
      forcedWins.RemoveFirst();
    }
    if (forcedWins.Count > 0) {
      _usingForcedWins = true;
      FC.Debug.Log("forced win active: " + forcedWinType.ToString() + ", num spins: " + forcedWins.First.Value._maxSpins);
      return true;
    } else {
      _forcedWins.Remove(forcedWinType);
    }
    return false;
  }

  /// <summary>
  /// Turns a missing or empty override queue into null.
  /// </summary>
  public void SetForceSymbols() {
    if (_overrideSymbols == null || _overrideSymbols.Count == 0) {
      _overrideSymbols = null;
    }
  }

  /// <summary>
  /// Simulates numSpins boards and keeps the one with the highest adjusted payout when increaseOdds
  /// is true, or the lowest when it is false. The kept result is then either stored as reel
  /// positions for a replay (slot designer tuning) or queued as override symbols.
  /// </summary>
  public void ForceOdds(bool increaseOdds, int numSpins) {
    if (_forcedWin) {
      return;
    }
    FC.Debug.Log("SymbolCollectionManager: Changing odds of spin. IncreaseOdds: " + increaseOdds + " numSpins: " + (numSpins));
    TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.dynamic_tuning) {
      sub1 = TrackingEventSub1.force_odds,
      sub3 = increaseOdds.ToString(),
      val = numSpins,
      cnt = 1
    }, true);
    // Set before simulating; it is cleared again only when numSpins is zero or negative.
    _forcedWin = true;
    
    //NOTE: if this dequeue of all symbols is removed, modify so this doesn't happen repeatedly
    _overrideSymbols = new Queue<SymbolValue>();
    
    SlotMachineSpinResolverModel spinResolver = _slotMachineModel._spinResolver;
    // Each simulated board is read from the final board held by the model's
    // _symbolCollectionManagerModel reference.
    SymbolCollectionManagerModel sbcStart = _slotMachineModel._symbolCollectionManagerModel;

    //For iterating through the (hopefully) forced reel
    SymbolValue[,] finalBoard = new SymbolValue[_slotMachineModel._numReels, _slotMachineModel._reels[0]._numSymbolsVisible];

    List<int> slotDesignerReelPos = new List<int>();

    //For detecting the highest or lowest spin
    double extremePaid = -1;

    // extremePaid starts at -1 to mean no board kept yet. In decrease mode the first board is
    // accepted explicitly through the -1 test.
    for (int i = 0; i < numSpins; i++) {
      _slotMachineModel.GenerateFinalBoard();
      List<PaylineResult> allPaylineResults = null;
      if (_slotMachineModel._themeConfig._use1024Paylines) {
        allPaylineResults = spinResolver.ProcessSpinResult1024Paylines(sbcStart._finalBoard);
      } else {
        allPaylineResults = spinResolver.ProcessSpinResult(sbcStart._finalBoard);
      }
      SpinResultSummary result = _slotMachineModel.GetSpinResultSummary(allPaylineResults);

      double betAmount = _slotMachineModel.GetBetAmount();
      // Features are weighted into the payout: each free spin counts as one bet and each minigame
      // play as ten bets. For example, with a bet of 2, a payout of 5 and one free spin, the
      // payout becomes 7; adding one minigame play makes it 27.
      result._totalPayout += betAmount * result._freeSpins + betAmount * result._minigamePlays * 10; //Prioritize free spins and bonus games as more important

      //If looking for high, looks for highest payout
      if ((increaseOdds && result._totalPayout > extremePaid) || //Either increasing odds and above the best paid high
          (!increaseOdds && (extremePaid == -1 || result._totalPayout < extremePaid)) //Or decreasing odds: Either first run or less than low
          ) {
        extremePaid = result._totalPayout;
        if (_slotMachineModel._themeConfig._useSlotDesignerTuning) {
          // The positions are copied value by value because the same list object is reused and its
          // contents change whenever GenerateFinalBoardSymbols records a new position during later
          // simulated spins.
          List<int> currentPositions = _lastFinalBoardPositions;
          slotDesignerReelPos = new List<int>();
          for (int k = 0; k < currentPositions.Count; ++k) {
            slotDesignerReelPos.Add(currentPositions[k]);
          }
        } else {
          for (int j = 0; j < _slotMachineModel._numReels; j++) { //Update best board
            int currentReelHeight = _slotMachineModel._reels[j]._numSymbolsVisible;
            for (int k = 0; k < currentReelHeight; k++) {
              // Only symbol values are copied, since the board entries themselves belong to the
              // next simulated spin.
              finalBoard[j, k] = sbcStart._finalBoard[j, k]._symbolValue;
            }
          }
        }
      }
    }

    // With no simulated spins, nothing is queued and the pending flag is cleared. In designer
    // mode, the best positions are written back and the replay trigger is set, so the next NewSpin
    // replays them.
    if (numSpins <= 0) {
      _forcedWin = false;
    } else if (_slotMachineModel._themeConfig._useSlotDesignerTuning) {
      _replayTrigger = true;
      for (int i = 0; i < _slotMachineModel._numReels; ++i) {
        _lastFinalBoardPositions[i] = slotDesignerReelPos[i];
      }
    } else {
      // Symbols are queued reel by reel, rows 0 upward within each reel, the same order ForceWin
      // uses.
      for (int i = 0; i < _slotMachineModel._numReels; i++) {
        int currentReelHeight = _slotMachineModel._reels[i]._numSymbolsVisible;
        for (int j = 0; j < currentReelHeight; j++) {
          _overrideSymbols.Enqueue(finalBoard[i, j]);
        }
      }
    }
  }

  /// <summary>
  /// Normal forces ask the model for the theme's override for this type, whose target type may
  /// differ from the one requested. Denials build an override whose source and target are both the
  /// requested type. Both cases then go to the override overload.
  /// </summary>
  public void ForceWin(
    ForcedWinType forcedWinType,
    bool denyThisWinType = false,
    bool forceOverride = false
  ) {
    if (!denyThisWinType) {
      // Grab a forced win theme from the CustomSlotMachines tabula rasa.
      // Denies work separately from CustomSlotMachine tabula rasa.
      ForcedWinOverride forcedWin = _slotMachineModel.GetForcedWinForTheme(forcedWinType, false);
      ForceWin(forcedWin, denyThisWinType, forceOverride);
    } else {
      // Transform this bool force into a ForcedWinOverride.
      ForceWin(new ForcedWinOverride { _fromWin = forcedWinType, _toWin = forcedWinType }, denyThisWinType, forceOverride);
    }
  }

  /// <summary>
  /// Generates boards until one matches the target type, or, when denying, until one lacks it,
  /// giving up after 20000 attempts. A target of None does nothing, and a pending forced board
  /// blocks this call unless forceOverride is set.
  /// </summary>
  public void ForceWin(ForcedWinOverride forcedWin, bool denyThisWinType = false, bool forceOverride = false) {
    FC.Debug.Log("FORCE WIN: " + forcedWin);
    if (_forcedWin && !forceOverride) {
      return;
    }

    if (forcedWin._toWin == ForcedWinType.None) {
      return;
    }
    
    //NOTE: if this dequeue of all symbols is removed, modify the deny option
    _overrideSymbols = new Queue<SymbolValue>();
    
    SlotMachineSpinResolverModel spinResolver = _slotMachineModel._spinResolver;
    // gotWin starts equal to denyThisWinType so the loop is entered, and the loop runs while the
    // two stay equal. When forcing, gotWin starts false and becomes true on a match; when denying,
    // it starts true and becomes false once a board lacks the type.
    bool gotWin = denyThisWinType;
    int myCounter = 0;
    bool isCountingValidWin;
    while (gotWin == denyThisWinType) {
      myCounter++;
      
      _slotMachineModel.GenerateFinalBoard();
      List<PaylineResult> allPaylineResults = null;
      if (_slotMachineModel._themeConfig._use1024Paylines) {
        allPaylineResults = spinResolver.ProcessSpinResult1024Paylines(_finalBoard);
      } else {
        allPaylineResults = spinResolver.ProcessSpinResult(_finalBoard);
      }
      SpinResultSummary result = _slotMachineModel.GetSpinResultSummary(allPaylineResults);
      
      // A board counts as lacking the type when: Bonus has no minigame plays, Scatter has no free
      // spins, BigWin pays below bigWinAmount, and Win has no feature and zero payout. Unsupported
      // types only log, so a denial of one keeps trying until the 20000-attempt cap.
      if (denyThisWinType) {
        switch (forcedWin._toWin) {
          case ForcedWinType.Bonus:
            if (result._minigamePlays <= 0) {
              gotWin = false;
            }
            break;
          case ForcedWinType.Scatter:
            if (result._freeSpins <= 0) {
              gotWin = false;
            }
            break;
          case ForcedWinType.BigWin:
            if (result._totalPayout < _slotMachineModel.bigWinAmount) {
              gotWin = false;
            }
            break;
          case ForcedWinType.Win:
            if (result._minigamePlays <= 0 && result._freeSpins <= 0 && result._totalPayout <= 0) {
              gotWin = false;
            }
            break;
          default:
            FC.Debug.LogError("Not supported");
            break;
        }
      } else {
        // The forced outcomes do not overlap. BigWin needs no features and a payout of at least
        // bigWinAmount, while Win needs no features and a payout above zero but below
        // bigWinAmount. For example, with bigWinAmount 100, a payout of 100 counts as BigWin and
        // 99 counts as Win.
        isCountingValidWin = true;
        switch (forcedWin._toWin) {
          case ForcedWinType.Bonus:
            if (result._minigamePlays <= 0) {
              isCountingValidWin = false;
            }
            break;
          case ForcedWinType.Scatter:
            if (result._freeSpins <= 0) {
              isCountingValidWin = false;
            }
            break;
          case ForcedWinType.BigWin:
            if (result._minigamePlays > 0 || result._freeSpins > 0 || result._totalPayout < _slotMachineModel.bigWinAmount) {
              isCountingValidWin = false;
            }
            break;
          case ForcedWinType.Win:
            if (result._minigamePlays > 0 || result._freeSpins > 0 || result._totalPayout <= 0 || result._totalPayout >= _slotMachineModel.bigWinAmount) {
              isCountingValidWin = false;
            }
            break;
          default:
            FC.Debug.LogError("Not supported");
            isCountingValidWin = false;
            // Setting the counter to the cap makes the check below end the loop after this single
            // attempt.
            myCounter = 20000;
            break;
        }
        if (isCountingValidWin) {
          gotWin = true;
        }
      }

      if (myCounter >= 20000) {
        FC.Debug.LogError("tried to force win but failed: " + forcedWin._toWin.ToString() + ", " + denyThisWinType);
        break;
      }
    }
    // True only when the loop ended on a fitting board. In designer mode, the positions recorded
    // while generating that board are replayed; otherwise its symbols are queued. On failure the
    // queue stays empty, because it was replaced at the start.
    if (gotWin != denyThisWinType) {
      if (_slotMachineModel._themeConfig._useSlotDesignerTuning) {
        // nothing to do other than to ensure the replay is triggered
        _replayTrigger = true;
      } else {
        for (int i = 0; i < _slotMachineModel._numReels; i++) {
          int currentReelHeight = _slotMachineModel._reels[i]._numSymbolsVisible;
          for (int j = 0; j < currentReelHeight; j++) {
            _overrideSymbols.Enqueue(_finalBoard[i, j]._symbolValue);
          }
        }
      }
    }
    // After a successful force this is true. After a successful denial gotWin is false, so
    // _forcedWin ends false even though the board's symbols were queued.
    _forcedWin = gotWin;
    FC.Debug.Log("!!!!!!!!!!!!!!!! force win: " + forcedWin._toWin.ToString() + ", " + denyThisWinType + ". cnt(" + myCounter + ") gotWin(" + gotWin + ")");
  }

  /// <summary>
  /// Rebuilds every per-reel structure, sized to the model's reel count, and rebuilds the symbol
  /// tables from the given symbols plus the star symbol. It must run before any spin. A duplicate
  /// symbol value makes _boardSymbols.Add throw ArgumentException.
  /// </summary>
  public void LoadSymbols(Symbol[] symbols) {
    int reelsCount = _slotMachineModel._numReels;
    _shuffleBags = new List<URandom.ShuffleBagCollection<SymbolValue>>(reelsCount);
    _shuffleBagsSpinning = new List<URandom.ShuffleBagCollection<SymbolValue>>(reelsCount);
    _reelSymbols = new List<List<SymbolValue>>(reelsCount);
    // Rows come from reel 0's visible count, as noted on _finalBoard.
    _finalBoard = new SymbolSpriteData[reelsCount, _slotMachineModel._reels[0]._numSymbolsVisible];
    _extraTopSymbols = new SymbolSpriteData[reelsCount, 1];
    _extraBottomSymbols = new SymbolSpriteData[reelsCount, 1];
    for (int j = 0; j < reelsCount; j++) {
      for (int k = 0; k < _slotMachineModel._reels[j]._numSymbolsVisible; k++) {
        // Starting every slot at None means ReplaceExistingSymbolValueInFinalBoard has no old
        // count to decrement for an empty slot.
        _finalBoard[j, k] = new SymbolSpriteData(SymbolValue.None);
      }
    }
    _lastFinalBoardPositions = new List<int>(reelsCount);
    for (int i = 0; i < reelsCount; i++) {
      _lastFinalBoardPositions.Add(0);
    }
    _symbols = symbols;
    _spriteIds.Clear();
    _symbolDict.Clear();
    _boardSymbols.Clear();
    _reelOverrideSymbol = new SymbolValue[reelsCount];
    _overrideSymbols = new Queue<SymbolValue>();

    for (int i = 0; i < _symbols.Length; i++) {
      Symbol symbol = _symbols[i];
      SymbolSpriteData symbolSpriteData = new SymbolSpriteData(symbol);
      // Tall sprites are split into two parallel arrays, one of collections and one of sprite ids,
      // with matching indexes.
      if (symbol._tallSymbolSprites != null && symbol._tallSymbolSprites.Length > 0) {
        symbolSpriteData._tallSymbolCollections = new tk2dSpriteCollectionData[symbol._tallSymbolSprites.Length];
        symbolSpriteData._tallSymbolSpriteIds = new int[symbol._tallSymbolSprites.Length];
        for (int j = 0; j < symbol._tallSymbolSprites.Length; j++) {
          symbolSpriteData._tallSymbolCollections[j] = symbol._tallSymbolSprites[j].Collection;
          symbolSpriteData._tallSymbolSpriteIds[j] = symbol._tallSymbolSprites[j].spriteId;
        }
      }
      if (symbol._useCustomAnimationForSprite) {
        symbolSpriteData._symbolAnimationPrefab = symbol._symbolAnimation;
        symbolSpriteData._symbolStaticPrefab = symbol._symbolStatic;
        symbolSpriteData._useCustomAnimationForSprite = true;

        // only allow case of either animation == null or static == null, not both
        if (symbol._symbolAnimation == null && symbol._symbolStatic == null) {
          FC.Debug.LogError("No symbol animation attached to symbol:  " + symbol._value);
        }
      }

      if (symbol._dynamicHeightStaticSymbols != null && symbol._dynamicHeightStaticSymbols.Length > 0) {
        symbolSpriteData._dynamicHeightTallSymbols = new SymbolAnimation[symbol._dynamicHeightStaticSymbols.Length];
        for (int j = 0; j < symbol._dynamicHeightStaticSymbols.Length; j++) {
          symbolSpriteData._dynamicHeightTallSymbols[j] = symbol._dynamicHeightStaticSymbols[j];
        }
      }
      symbolSpriteData._stackableShortSymbol = symbol._stackableShortSymbol;

      if (symbol._expandingSymbolAnimation != null) {
        symbolSpriteData._expandingSymbolAnimation = symbol._expandingSymbolAnimation;
      }

      symbolSpriteData._zOffset = symbol._zOffset;
      symbolSpriteData._offscreenCameraDepthOffset = symbol._offscreenCameraDepthOffset;
      symbolSpriteData._overlaySymbol = SymbolValue.None;

      _spriteIds[symbol._value] = symbolSpriteData;
      _symbolDict[symbol._value] = symbol;
      _boardSymbols.Add(symbol._value, 0);
    }

    _spriteIds[_symbolCollectionManager._starSymbol._value] =
      new SymbolSpriteData(_symbolCollectionManager._starSymbol);

    _symbolDict[_symbolCollectionManager._starSymbol._value] =
      _symbolCollectionManager._starSymbol;

    // Add throws if the star's value equals a loaded symbol's value, whereas the two dictionary
    // assignments above would silently overwrite that entry.
    _boardSymbols.Add(_symbolCollectionManager._starSymbol._value, 0);

    // One empty landed-symbol list per reel, with no reel override set.
    _reelSymbols.Clear();
    for (int j = 0; j < reelsCount; j++) {
      _reelSymbols.Add(new List<SymbolValue>());
      _reelOverrideSymbol[j] = SymbolValue.None;
    }

    // The bags are filled later, reel by reel, through LoadNewSymbolCollectionFromReelsData.
    _shuffleBags.Clear();
    _shuffleBagsSpinning.Clear();
  }

  /// <summary>
  /// Resets per-spin state: bags, landed symbols, reel overrides and board counts. The bags are
  /// emptied, so each reel's bag has to be loaded again before anything is drawn from it.
  /// </summary>
  public void NewSpin() {
    _shuffleBags.Clear();
    _shuffleBagsSpinning.Clear();
    for (int i = 0; i < _reelSymbols.Count; i++) {
      _reelSymbols[i].Clear();
      _reelOverrideSymbol[i] = SymbolValue.None;
    }

    foreach (SymbolValue key in _symbolDict.Keys) {
      _boardSymbols[key] = 0;
    }

    // _replaying is true for exactly one spin after a trigger and false otherwise.
    _replaying = false;
    if (_replayTrigger) {
      _replaying = true;
      _replayTrigger = false;
    }
  }

  /// <summary>
  /// Clears the landed symbol list of a single reel.
  /// </summary>
  public void NewSpin(int reelId) {
    _reelSymbols[reelId].Clear();
    for (int k = 0; k < _reelSymbols[reelId].Count; k++) {
      _reelOverrideSymbol[k] = SymbolValue.None;
      ReplaceExistingSymbolValueInFinalBoard(reelId, k, SymbolValue.None);
    }
  }

  /// <summary>
  /// Throws KeyNotFoundException for a value that was not loaded; GetNameForSymbolIdSafe returns
  /// defaultValue instead.
  /// </summary>
  public string GetNameForSymbolId(SymbolValue symbolId) {
    return _symbolDict[symbolId]._name;
  }

  public string GetNameForSymbolIdSafe(SymbolValue symbolId, string defaultValue) {
    if (_symbolDict.ContainsKey(symbolId)) {
      return _symbolDict[symbolId]._name;
    }
    return defaultValue;
  }

  public Symbol GetSymbolForSymbolId(SymbolValue symbolId) {
    return _symbolDict[symbolId];
  }

  /// <summary>
  /// Builds a new SymbolSpriteData that combines per-symbol sprite and animation data from
  /// _spriteIds with per-position data (tall position, tall height, strip position) from the input.
  /// Only the dynamic-height array gets a fresh copy; the tall sprite arrays are shared with the
  /// stored entry. An input of None needs a None entry in _spriteIds, since temp is null otherwise.
  /// </summary>
  public SymbolSpriteData PutSpriteInfoIntoSymbolData(SymbolSpriteData data) {
    SymbolSpriteData temp = GetSpriteIdForSymbolId(data._symbolValue);
    SymbolSpriteData d = new SymbolSpriteData(data._symbolValue);
    d._spriteId = temp._spriteId;
    d._collection = temp._collection;
    d._sprite = temp._sprite;
    d._tallSymbolSpriteIds = temp._tallSymbolSpriteIds;
    d._tallSymbolCollections = temp._tallSymbolCollections;
    d._tallSymbolPosition = data._tallSymbolPosition;
    d._tallSymbolHeight = data._tallSymbolHeight;
    d._stackableShortSymbol = temp._stackableShortSymbol;
    d._reelStripPosition = data._reelStripPosition;
    d._symbolAnimationPrefab = temp._symbolAnimationPrefab;
    d._symbolStaticPrefab = temp._symbolStaticPrefab;
    d._useCustomAnimationForSprite = temp._useCustomAnimationForSprite;
    d._zOffset = temp._zOffset;
    d._offscreenCameraDepthOffset = temp._offscreenCameraDepthOffset;
    if (temp._dynamicHeightTallSymbols != null && temp._dynamicHeightTallSymbols.Length > 0) {
      d._dynamicHeightTallSymbols = new SymbolAnimation[temp._dynamicHeightTallSymbols.Length];
      for (int i = 0; i < temp._dynamicHeightTallSymbols.Length; i++) {
        d._dynamicHeightTallSymbols[i] = temp._dynamicHeightTallSymbols[i];
      }
    }
    return d;
  }

  /// <summary>
  /// None returns null unless it was registered; any other value that was not loaded throws
  /// KeyNotFoundException.
  /// </summary>
  public SymbolSpriteData GetSpriteIdForSymbolId(SymbolValue symbolId) {
    if (symbolId == SymbolValue.None) {
      if (_spriteIds.ContainsKey(SymbolValue.None)) {
        return _spriteIds[symbolId];
      } else {
        return null;
      }
    }
    return _spriteIds[symbolId];
  }

  public void SetupSymbolCollectionForLanding(int reelId, SymbolValue symbolIdToLandOn, int symbolsToPass) {
  }

  public SymbolValue GetCurrentSymbolId(int reelId) {
    return SymbolValue.Hi_Bonus;
  }
  
  public SymbolValue GetNextSymbolId(int reelId) {
    return SymbolValue.Hi_Bonus;
  }

  /// <summary>
  /// A reel override takes precedence; otherwise a value is drawn from the reel's final-symbol bag,
  /// which advances the bag.
  /// </summary>
  public SymbolSpriteData GetNextSymbolSpriteId(int reelId) {
    if (_reelOverrideSymbol[reelId] != SymbolValue.None) {
      return GetSpriteIdForSymbolId(_reelOverrideSymbol[reelId]);
    } else {
      return GetSpriteIdForSymbolId(_shuffleBags[reelId].Next());
    }
  }

  /// <summary>
  /// Draws from the separate bag used for symbols shown while the reel spins, not for the final
  /// board.
  /// </summary>
  public SymbolSpriteData GetNextSpinningSymbolSpriteId(int reelId) {
    return GetSpriteIdForSymbolId(_shuffleBagsSpinning[reelId].Next());
  }

  public void AddSymbolOverride(int reelId, SymbolValue sv) {
    _reelOverrideSymbol[reelId] = sv;
  }

  /// <summary>
  /// Keeps drawing until the value falls in the requested range, which depends on enum order: Low
  /// is up to Low7, Mid is above Low7 up to Mid7, and Hi is above Mid7. Every rejected draw still
  /// advances the bag, and any other SymbolType never sets found.
  /// </summary>
  public SymbolValue GetRandomSymbolIdOfType(int reelId, SymbolType symbolTypeOverride) {
    SymbolValue symbolValue = SymbolValue.None;
    bool found = false;
    while (!found) {
      symbolValue = _shuffleBags[reelId].Next();
      switch (symbolTypeOverride) {
        case SymbolType.Low:
          if (symbolValue <= SymbolValue.Low7) {
            found = true;
          }
          break;
        case SymbolType.Mid:
          if (symbolValue > SymbolValue.Low7 && symbolValue <= SymbolValue.Mid7) {
            found = true;
          }
          break;
        case SymbolType.Hi:
          if (symbolValue > SymbolValue.Mid7) {
            found = true;
          }
          break;
      }
    }
    return symbolValue;
  }

  /// <summary>
  /// Writes the new value into both the board and the landed list at the same row, then moves one
  /// count from the old value to the new one. None is never counted, and a count that would go
  /// negative is clamped to zero and logged. _reelSymbols[reelId] must already hold more than row
  /// entries.
  /// </summary>
  public void ReplaceExistingSymbolValueInFinalBoard(int reelId, int row, SymbolValue sv) {
    SymbolValue symbolValue = _finalBoard[reelId, row]._symbolValue;
    _finalBoard[reelId, row]._symbolValue = sv;
    _reelSymbols[reelId][row] = sv;

    if (symbolValue != SymbolValue.None) {
      _boardSymbols[symbolValue]--;
      if (_boardSymbols[symbolValue] < 0) {
        _boardSymbols[symbolValue] = 0;
        FC.Debug.LogError("SymbolCollectionManager error!  Board symbol has been reduced below zero: " + symbolValue);
      }
    }
    if (sv != SymbolValue.None) {
      _boardSymbols[sv]++;
    }
  }

  /// <summary>
  /// Writes to the row equal to the number of symbols already landed on this reel, so successive
  /// calls fill rows 0, 1, 2 in order. More calls than visible rows go past the board's second
  /// dimension.
  /// </summary>
  public SymbolValue GetRandomSymbolIdForFinalBoard(int reelId, SymbolValue symbolValueOverride) {
    _finalBoard[reelId, _reelSymbols[reelId].Count]._symbolValue = symbolValueOverride;
    _reelSymbols[reelId].Add(symbolValueOverride);
    _boardSymbols[symbolValueOverride]++;
    return symbolValueOverride;
  }

  /// <summary>
  /// Other symbols are accepted at once. Hi_Bonus and Hi_Scatter are redrawn when three are already
  /// on the board or one is already on this reel. For example, with scatters on reels 0 and 1, a
  /// scatter drawn for reel 2 is accepted and makes three, and any later scatter draw is rejected.
  /// With notFinal, the value is returned without being recorded.
  /// </summary>
  public SymbolValue GetRandomSymbolIdForFinalBoard(int reelId, bool notFinal = false) {
    SymbolValue symbolValue = SymbolValue.None;

    while (true) {
      symbolValue = _shuffleBags[reelId].Next();
      if (symbolValue == SymbolValue.Hi_Bonus || symbolValue == SymbolValue.Hi_Scatter) {
        if (_boardSymbols[symbolValue] >= 3) {
          continue;
        }
        bool alreadyOnReel = false;
        foreach (SymbolValue hostSymbolValue in _reelSymbols[reelId]) {
          if (hostSymbolValue == symbolValue) {
            alreadyOnReel = true;
            break;
          }
        }
        if (alreadyOnReel) {
          continue;
        }
      }
      break;
    }

    if (notFinal) {
      return symbolValue;
    }
    return GetRandomSymbolIdForFinalBoard(reelId, symbolValue);
  }

  /// <summary>
  /// Builds a weighted bag for one reel from per-symbol weight arrays, using each array's entry at
  /// reelId. For example, with Low1 mapped to [3, 0, 2], reel 1 adds nothing and reel 2 adds Low1
  /// with weight 2. Symbols that are not loaded, or whose weight is not positive, are skipped. The
  /// bag is appended, so calls must go in reel order.
  /// </summary>
  public void LoadNewSymbolCollectionFromReelsData(UnityRandom rnd, Dictionary<SymbolValue, int[]> data, int reelId, bool finalSymbols = true) {
    URandom.ShuffleBagCollection<SymbolValue> symbolShuffleBag = new URandom.ShuffleBagCollection<SymbolValue>(rnd._rand);
    foreach (KeyValuePair<SymbolValue, int[]> kv in data) {
      SymbolValue key = kv.Key;
      if (_symbolDict.ContainsKey(key)) {
        int value = kv.Value[reelId];
        if (value > 0) {
          symbolShuffleBag.Add(key, value);
        }
      }
    }
    if (finalSymbols) {
      _shuffleBags.Add(symbolShuffleBag);
    } else {
      _shuffleBagsSpinning.Add(symbolShuffleBag);
    }
  }

  /// <summary>
  /// Scans the ordered strip for symbolOnStart, testing the index visible + 1 places before each
  /// candidate i. For example, with 20 symbols and 3 visible, i = 0 tests index 16. A tall symbol
  /// only matches on its bottom piece. It returns i, shifted back by a random offset for short
  /// symbols. None returns 0, and no match logs and returns 0.
  /// </summary>
  private int GetStartReelPosition(UnityRandom rand, int reelId, SymbolValue symbolOnStart) {
    List<SymbolValue> reelSymbolVals = _ordered._symbols[reelId];
    int numSymbols = reelSymbolVals.Count;
    int start = 0;
    if (symbolOnStart == SymbolValue.None) {
      return start;
    }
    {
      bool found = false;
      int numSymbolsVisible = _slotMachineModel._reels[reelId]._numSymbolsVisible;
      int pos = 0;

      for (int i = start; i < start + numSymbols; i++) {
        pos = i - numSymbolsVisible - 1;
        // C# % keeps the sign of the dividend, so a negative remainder is moved into range by
        // adding numSymbols.
        pos %= numSymbols;
        if (pos < 0) {
          pos += numSymbols;
        }
        bool wholeSymbolBottomPos = true;
        bool symbolMatch = reelSymbolVals[pos] == symbolOnStart;
        bool isShortSymbol = true;
        if (symbolMatch) {
          int substripIdx = _ordered._tallPositions[reelId][pos];
          if (substripIdx != -1) {
            isShortSymbol = false;
            wholeSymbolBottomPos = substripIdx == _slotMachineModel._themeConfig._tallSymbolHeight - 1;
          }
        }
        if (symbolMatch && wholeSymbolBottomPos) {
          found = true;
          pos = i;
          // some reel positions can appear totally random if there are too many tall symbols and not enough wild "short/stackable" symbols
          // released code already sets the tall symbol position in such a way that a tall will always appear pre-spin
          // as a sliver (on top or bottom) of the reel window until landing, so this can't be removed for forced symbols.

          if (isShortSymbol) {
            // On the last reel, when the offset equals numSymbolsVisible - 1 and the tall index at
            // this position is -1, the offset is reduced by one.
            int offset = (int)rand.Range(0, numSymbolsVisible - 1);
            // positionally check if there is room for offset || check if bonus split on "lower reels" || check if last reel
            int substripIdx = _ordered._tallPositions[reelId][pos];
            if (substripIdx == -1 && reelId == _slotMachineModel._reels.Length - 1 && offset == numSymbolsVisible - 1) {
              offset -= 1;
            }

            // Wrapping example: with 20 symbols, pos 1 and offset 2, the value goes to -1, stays
            // -1 after %, and becomes 19.
            pos -= offset;
            pos %= numSymbols;
            if (pos < 0) {
              pos += numSymbols;
            }
          }
          break;
        }
      }

      if (found) {
        return pos;
      }
      FC.Debug.LogErrorFormat("GetStartReelPosition: can't find symbol {0} in reel id {1}", symbolOnStart, reelId);
    }
    return 0;
  }

  /// <summary>
  /// Loads one reel's normal strip and weights into _ordered, created on first use, and starts it
  /// at 0 or at the position found for symbolOnStart. When free-spin data is present, it does the
  /// same for _orderedFreeSpins with a random start. Empty free-spin data for any reel sets
  /// _orderedFreeSpins to null, so all reels then use the normal strips.
  /// </summary>
  public void LoadSymbolCollectionFromSlotDesignerReelData(UnityRandom rnd, List<SymbolValue> data, List<int> dataWeights, List<SymbolValue> dataFS, List<int> dataFSWeights, int reelId, int tallSymbolHeight, SymbolValue symbolOnStart = SymbolValue.None) {
    if (data == null || dataFS == null) {
      FC.Debug.LogError("Bad data input.");
    }
    if (rnd == null) {
      FC.Debug.LogError("Random not initialized.");
    }

    if (_ordered == null) {
      _ordered = new OrderedReels(_slotMachineModel);
    }
    _ordered.SetSymbols(reelId, data, tallSymbolHeight, dataWeights);

    int start = 0;
    if (symbolOnStart != SymbolValue.None) {
      start = GetStartReelPosition(rnd, reelId, symbolOnStart);
    }
    _ordered.SetPosition(reelId, start);

    if (dataFS != null && dataFS.Count != 0) {
      if (_orderedFreeSpins == null) {
        _orderedFreeSpins = new OrderedReels(_slotMachineModel);
      }
      _orderedFreeSpins.SetSymbols(reelId, dataFS, tallSymbolHeight, dataFSWeights);
      int start2 = (int)rnd.Range(0, dataFS.Count - 1);
      _orderedFreeSpins.SetPosition(reelId, start2);
    } else {
      _orderedFreeSpins = null;
    }
  }

  /// <summary>
  /// Copies the normal strip's current positions, even during free spins, into the recorded final
  /// positions. Only indexes the recorded list already has are written.
  /// </summary>
  public void SaveReelPositions() {
    for (int i = 0; i < _ordered._spinningPositions.Count; i++) {
      if (i < _lastFinalBoardPositions.Count) {
        _lastFinalBoardPositions[i] = _ordered._spinningPositions[i];
      }
    }
  }

  /// <summary>
  /// Moves the active strip by diff positions through AdvanceNumeric.
  /// </summary>
  public void AdvanceConfigSymbolDifference(int reelId, int diff) {
    OrderedReels reelsConfig = GetReelsConfig();
    reelsConfig.AdvanceNumeric(reelId, diff);
  }

  /// <summary>
  /// Advances the active strip one step and converts special symbols. It then stamps the step's
  /// tall position, tall height and strip position onto the shared entry from _spriteIds, so every
  /// holder of that entry sees the values of the latest call.
  /// </summary>
  public SymbolSpriteData GetNextSymbolSpriteIdSlotDesigner(int reelId, bool backwards = false) {
    // Load the right type of reels (normal vs free spins) depending
    OrderedReels reelsConfig = GetReelsConfig();
    OrderedReels.SymbolData nextSymbol = reelsConfig.Advance(reelId, _slotMachineModel, backwards);

    nextSymbol._value = CheckForSpecialSymbol(nextSymbol._value);

    SymbolSpriteData actualResult = GetSpriteIdForSymbolId(nextSymbol._value);
    if (actualResult != null) {
      actualResult._tallSymbolPosition = nextSymbol._tallPosition;
      actualResult._tallSymbolHeight = nextSymbol._tallHeight;
      actualResult._reelStripPosition = nextSymbol._reelStripPosition;
    } else {
      FC.Debug.LogError("Something bad");
    }

    return actualResult;
  }

  /// <summary>
  /// Reads the next symbol without moving, by advancing in the opposite direction afterwards.
  /// Unlike GetNextSymbolSpriteIdSlotDesigner, it does not pass the value through
  /// CheckForSpecialSymbol. It still stamps position fields onto the shared entry.
  /// </summary>
  public SymbolSpriteData PeekNextSymbolSpriteIdSlotDesigner(int reelId, bool backwards = false) {
    // Load the right type of reels (normal vs free spins) depending
    OrderedReels reelsConfig = GetReelsConfig();
    OrderedReels.SymbolData nextSymbol = reelsConfig.Advance(reelId, _slotMachineModel, backwards);

    SymbolSpriteData actualResult = GetSpriteIdForSymbolId(nextSymbol._value);
    if (actualResult != null) {
      actualResult._tallSymbolPosition = nextSymbol._tallPosition;
      actualResult._tallSymbolHeight = nextSymbol._tallHeight;
      actualResult._reelStripPosition = nextSymbol._reelStripPosition;
    } else {
      FC.Debug.LogError("Something bad");
    }

    // Undo the fact that we changed the next symbol...
    reelsConfig.Advance(reelId, _slotMachineModel, !backwards);
    return actualResult;
  }

  /// <summary>
  /// Picks the reel's stop position and reads visible + 1 symbols there plus one below. Specials
  /// are converted and sprite data merged, then the board, landed list, counts and extra top and
  /// bottom slots are filled. Replays and edit-reel mode reuse the stored position unless it is -1;
  /// otherwise the new position is recorded.
  /// </summary>
  public List<SymbolSpriteData> GenerateFinalBoardSymbols(int reelId, int symbolsToPass = -1) {
    OrderedReels reelsConfig = GetReelsConfig();
    // The random position is drawn before the replay check, so randomness is consumed even when
    // the stored position is used instead.
    int endPosition = GetRandomPosition(reelsConfig, reelId);

    if (_replaying || _slotMachine._editReelMode) {
      if (_lastFinalBoardPositions[reelId] != -1) {
        endPosition = _lastFinalBoardPositions[reelId];
      }
    } else {
      _lastFinalBoardPositions[reelId] = endPosition;
    }

    if (_slotMachineModel._themeConfig._variableHeightTallSymbols) {
      reelsConfig.UpdateTallPositions(reelId, 3,
        (endPosition + 1) % reelsConfig.SymbolsCount(reelId), 3);
    }

    SymbolSpriteData nextSymbolSpriteDataBelow = new SymbolSpriteData(SymbolValue.None);
    // The extra symbol past the visible count becomes the extra top slot, and the symbol below the
    // window comes back through the ref parameter.
    List<SymbolSpriteData> symbolsReturned = reelsConfig.GetSymbolsAtPosition(endPosition, reelId, _slotMachineModel._reels[reelId]._numSymbolsVisible + 1, ref nextSymbolSpriteDataBelow);

    for (int j = 0; j < symbolsReturned.Count; j++) {
      symbolsReturned[j]._symbolValue = CheckForSpecialSymbol(symbolsReturned[j]._symbolValue);
      symbolsReturned[j] = PutSpriteInfoIntoSymbolData(symbolsReturned[j]);
    }
    nextSymbolSpriteDataBelow._symbolValue = CheckForSpecialSymbol(nextSymbolSpriteDataBelow._symbolValue);
    nextSymbolSpriteDataBelow = PutSpriteInfoIntoSymbolData(nextSymbolSpriteDataBelow);

    int lim = _slotMachineModel._reels[reelId]._numSymbolsVisible;
    for (int j = 0; j < lim; j++) {
      // Rows are filled in reverse. With 3 visible rows, returned symbols 0, 1 and 2 go to rows 2,
      // 1 and 0, and symbol 3 goes to the extra top slot. The landed list gets them in returned
      // order, so its first entry is the bottom row.
      _finalBoard[reelId, lim - j - 1] = symbolsReturned[j];
      _reelSymbols[reelId].Add(symbolsReturned[j]._symbolValue);
      _boardSymbols[symbolsReturned[j]._symbolValue]++;
    }
    for (int j = 0; j < 1; j++) {
      // Runs once, taking the last returned symbol, the one past the visible count.
      _extraTopSymbols[reelId, j] = symbolsReturned[(symbolsReturned.Count - 1) + j];
    }
    _extraBottomSymbols[reelId, 0] = nextSymbolSpriteDataBelow;

    return symbolsReturned;
  }

  /// <summary>
  /// Look at the value of the symbol to see if it needs to be converted into a SpecialSymbol, and if so, do so
  /// </summary>
  /// <param name="value"></param>
  /// <returns></returns>
  private SymbolValue CheckForSpecialSymbol(SymbolValue value) {
    // Only Hi_Special1 and Hi_Special2 are handed to the model, which may replace the value
    // through ref; every other value comes back unchanged.
    if (value == SymbolValue.Hi_Special1 || value == SymbolValue.Hi_Special2) {
      _slotMachineModel.HandleSpecialSymbol(ref value);
    }
    return value;
  }

  /// <summary>
  /// Free-spin strips are used only while the model is free spinning and such strips were loaded.
  /// </summary>
  public OrderedReels GetReelsConfig() {
    if (_slotMachineModel._isFreeSpinning && _orderedFreeSpins != null) {
      return _orderedFreeSpins;
    }
    return _ordered;
  }

  /// <summary>
  /// Uses the strip's weighted position bag when weights are enabled; otherwise
  /// _brain._secureRnd.Range(0, count - 1).
  /// </summary>
  private int GetRandomPosition(OrderedReels config, int reelId) {
    if (config._useWeights) {
      return config._weightsShuffleBags[reelId].Next();
    } else {
      return (int)_brain._secureRnd.Range(0, config.SymbolsCount(reelId) - 1);
    }
  }
  
  /// <summary>
  /// Sets the strip to the recorded final position plus spinTime, wrapped into the strip's length.
  /// For example, with 20 symbols, position 18 and spinTime 45, the value goes 63, 43, 23 and ends
  /// at 3. Negative sums are wrapped upward the same way, and a zero-length strip is only logged.
  /// </summary>
  public void SetOrderedReelPos(int reelId, int spinTime) {
    OrderedReels reelsConfig = GetReelsConfig();
    int reelCount = reelsConfig.SymbolsCount(reelId);
    int endPos = _lastFinalBoardPositions[reelId] + spinTime;
    if (reelCount > 0) {
      while (endPos >= reelCount) {
        endPos -= reelCount;
      }
      while (endPos < 0) {
        endPos += reelCount;
      }
      reelsConfig.SetPosition(reelId, endPos);
    } else {
      FC.Debug.LogError("Not setting ordered reel pos because symbols count is messed up! reelid: " + reelId + " count: " + reelCount);
    }
  }

  /// <summary>
  /// True only when every slot in the reel's column holds the symbol. The column has reel 0's
  /// height, and a reelId outside the board returns false.
  /// </summary>
  public bool FinalBoardReelIsCoveredWithSymbol(int reelId, SymbolValue symbol) {
    int reelCount = _finalBoard.GetLength(0);
    for (int i = 0; i < reelCount; ++i) {
      if (i == reelId) {
        int symbolCount = _finalBoard.GetLength(1);
        for (int j = 0; j < symbolCount; ++j) {
          SymbolValue otherSymbol = _finalBoard[i, j]._symbolValue;
          
          // if a symbol doesn't match, return false immediately
          if (otherSymbol != symbol) {
            return false;
          } 
        }
        return true;
      }
    }
    return false;
  }
  
  /// <summary>
  /// True as soon as any slot in the reel's column holds the symbol; a reelId outside the board
  /// returns false.
  /// </summary>
  public bool FinalBoardReelContainsSymbol(int reelId, SymbolValue symbol) {
    int reelCount = _finalBoard.GetLength(0);
    for (int i = 0; i < reelCount; ++i) {
      if (i == reelId) {
        int symbolCount = _finalBoard.GetLength(1);
        for (int j = 0; j < symbolCount; ++j) {
          SymbolValue otherSymbol = _finalBoard[i, j]._symbolValue;
          
          // if a symbol match is found, return true immediately
          if (otherSymbol == symbol) {
            return true;
          } 
        }
        
        // no symbol match found, so return false
        return false;
      }
    }

    // error condition – should never reach here
    return false;
  }
}
