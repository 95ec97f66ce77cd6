/*
 * Drives one vertical slot reel. It scrolls a fixed ring of pooled symbol objects by a distance
 * taken from an easing curve over time. When the bottom symbol passes a removal line it moves to
 * the top and gets the next sprite from the symbol collection model, until the final board symbols
 * land. SpinReel sets the target distance, Update advances it each frame (SpinningDown, then
 * BounceBack, then Nothing) and fires the bounce-back and stopped events, and StopSpin rescales
 * the remaining time and distance for a quick or sudden stop. _model.symbolsToPass is shared
 * state: CycleSymbol decrements it and GetNextSymbolSpriteId reads it to choose dummy, extra or
 * final board sprites. PositionReelAndSymbols builds the pool and SeedReelSymbols fills it before
 * a spin; edit-mode dragging moves the same symbols directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Random = UnityEngine.Random;

public class SlotReelDistance : MonoBehaviour
{
    /// <summary>
    /// Layout preset for one visible-row count. PositionSymbols uses the first entry whose
    /// _numberOfSymbols equals _model._numSymbolsVisible, and only if _positions has exactly
    /// _model._numSymbols entries.
    /// </summary>
    [Serializable]
    public class SymbolsPosition
    {
        public int _numberOfSymbols;
        /// <summary>
        /// Copied into the reel's _removeSymbolY when custom icon sizes are off. A bottom symbol at
        /// or below this y is recycled to the top.
        /// </summary>
        public float _removeSymbolY;
        /// <summary>
        /// Rest y of the top symbol. SpinReel and DragReelStopCor measure the top symbol's offset
        /// from this value.
        /// </summary>
        public float _topSymbolY;
        public float _bounceBackY;

        /// <summary>
        /// One transform per pooled symbol. Symbol i takes position i, and LoadSymbols later treats
        /// index 0 as the bottom and the last index as the top.
        /// </summary>
        public Transform[] _positions;
    }

    /// <summary>
    /// One pooled tk2dSprite object spanning several rows. _inUse marks it as handed out and
    /// _symbol is the reel symbol it is parented to. CreateTallSymbol creates entries,
    /// GetFreeTallSymbol hands them out and TryDetachTallSymbol returns them.
    /// </summary>
    [Serializable]
    public class TallSymbolEntry
    {
        public GameObject _go;
        public Transform _t;
        public tk2dSprite _sprite;
        public bool _inUse;
        public SlotReelSymbol _symbol;
    }

    /// <summary>
    /// Caps each frame's time step so one long frame cannot jump the curve far ahead. CycleSymbol
    /// recycles at most one symbol per Update, so a large jump would leave symbols well past the
    /// removal line.
    /// </summary>
    private const float MAX_DELTA_TIME = 0.05f;
    public const float PERCENT_SYMBOL_TO_PASS_FOR_REMOVAL = 0.8f;
    /// <summary>
    /// Y the top symbol must reach before CycleSymbol wraps it to the bottom on an upward drag,
    /// which runs with symbolsToPass negative.
    /// </summary>
    private const float REMOVE_SYMBOL_TOP_Y = 365;

    /// <summary>
    /// Reel ids that receive a help-screen symbol. ContainsHelpSymbol turns a reel id into its
    /// index here, and that index selects the entry in _helpScreenSymbols.
    /// </summary>
    public static int[] REELS_WITH_HELP_SYMBOL = new[] {0, 2, 4};
    #region Properties

    /// <summary>
    /// Nothing means idle, and Update returns at once. SpinningUp and Spinning are entered only for
    /// spinForever spins. SpinningDown plays the eased move to the target, and BounceBack moves the
    /// reel back up by the bounce amount.
    /// </summary>
    private enum ReelSpinState
    {
        Nothing,
        SpinningUp,
        Spinning,
        BounceBack,
        GoToBounceBack,
        SpinningDown
    }

    /// <summary>
    /// Seconds elapsed in the current phase. Update clamps it to _totalSpinTime, so the curve input
    /// never exceeds 1.
    /// </summary>
    private float _spinTime;
    private float _totalSpinTime;
    /// <summary>
    /// Curve distance reached on the previous frame. Each frame's move is the new curve distance
    /// minus this value.
    /// </summary>
    private float _lastDistance;
    private float _spinDistance;
    /// <summary>
    /// Full distance of the current phase. The curve output is multiplied by it, and a negative
    /// value makes the symbols move up (BounceBack).
    /// </summary>
    private float _totalSpinDistance;
    /// <summary>
    /// Snapshot taken when SpinningUp turns into Spinning. Spinning rewinds time, distance and
    /// counter to it on every recycle, so the reel loops endlessly.
    /// </summary>
    private float _resetSpinTime;
    private float _resetSpinDistance;
    private int _resetSymbolsToPass;
    /// <summary>
    /// Set by StartedDrag only in edit reel mode. StoppedDrag clears it and starts the snap-back.
    /// </summary>
    private bool _dragging;

    public SlotReelModel _model;

    // cached refs
    public Transform _t;
    /// <summary>
    /// Its tk2dButton supplies the drag events and is registered in the UI manager's reel button
    /// array.
    /// </summary>
    public ReelMask _reelMask;
    /// <summary>
    /// Scrolled by the same per-frame move as the symbols when the machine uses a scrolling reel
    /// background.
    /// </summary>
    public ScrollingSprite _bg;
    public List<SymbolsPosition> _symbolsPositions;
    [HideInInspector] public SlotMachine _machine;
    [HideInInspector] public SymbolCollectionManager _symbolCollection;
    public SymbolCollectionManagerModel _symbolCollectionModel;
    /// <summary>
    /// With _machine._addSuspense set and no sudden stop, the end of this reel's bounce-back raises
    /// OnReelSuspense and starts the suspense sound.
    /// </summary>
    [HideInInspector] public bool _firstSuspense;
    /// <summary>
    /// Selects the per-reel suspense easing curves in Update instead of the normal per-reel curves.
    /// </summary>
    [HideInInspector] public bool _isSuspense;
    /// <summary>
    /// One entry per visible row, indexed by symbolsToPass - 2 while the final board symbols are
    /// served. SymbolValue.None means that row gets no overlay.
    /// </summary>
    [HideInInspector] public SymbolValue[] _finalOverlaySymbols;
    private ReelSpinState __spinState;

    // symbols and symbol positions
    private List<SlotReelSymbol> _symbolsPool =
        new List<SlotReelSymbol>(); // cache for unlocking more symbols per reel
    [HideInInspector] public float _removeSymbolY;
    [HideInInspector] public float _topSymbolY;
    [HideInInspector] public float _bounceBackY;
    /// <summary>
    /// _bottomSymbol and _topSymbol mirror _symbols[0] and the last entry of _symbols. CycleSymbol
    /// reassigns them after every rotation.
    /// </summary>
    private SlotReelSymbol _bottomSymbol;
    private SlotReelSymbol _topSymbol;

    // spin properties
    private bool _stopping;
    private bool _suddenStop;
    /// <summary>
    /// Extra strip positions served before the real sprites when the top row was in the middle of a
    /// tall symbol. GetNextSymbolSpriteId counts it down.
    /// </summary>
    public int _dummySymbolsToPass;
    /// <summary>
    /// While above zero, GetNextSymbolSpriteId serves blank None sprites in place of strip sprites
    /// for the dummy positions. It is clamped at zero.
    /// </summary>
    public int _endingDummySymbolsToPass;

    /// <summary>
    /// Raised with the reel id after BounceBack finishes and positions have been snapped by
    /// VerifySymbolPositions.
    /// </summary>
    public event Action<int> _reelHasStopped;
    public event Action<int> _reelBounceBack;
    /// <summary>
    /// Raised for every recycled symbol after its data fields are updated and before its view, tall
    /// symbol and bonus animation are refreshed.
    /// </summary>
    public event Action<int, SlotReelSymbol, SymbolSpriteData> OnCycleSymbol;

    /// <summary>
    /// Indexed by row, where row 0 is the top symbol. CycleSymbol rebuilds it after each rotation
    /// and VerifySymbolPositions walks it.
    /// </summary>
    [HideInInspector] public SlotReelSymbol[] _symbolsFromTopToBottom;

    // same visible symbols from row_top - row_bottom
    [HideInInspector] public SlotReelSymbol[] _symbols;

    /// <summary>
    /// Rest y for each pool index, recorded by PositionSymbols. StopSpin aims the bottom symbol
    /// back at _yPositions[0].
    /// </summary>
    public float[] _yPositions;

    /// <summary>
    /// Pool order as assigned by PositionSymbols. GetVisibleSymbolHolders re-sorts it in place by
    /// height.
    /// </summary>
    [HideInInspector] public SlotReelSymbol[] _symbolsList;

    /// <summary>
    /// Static, so shared by every reel. Each reel that stops showing a bonus or scatter symbol
    /// plays the next clip in the list, and reel 0 resets both counters in SpinReel.
    /// </summary>
    private static int _bonusSymbolSoundsPlayed;
    private static int _scatterSymbolSoundsPlayed;

    // tall symbols
    private List<TallSymbolEntry> _tallSymbols = new List<TallSymbolEntry>();
    /// <summary>
    /// Single comet effect per reel. It is reparented to whichever recycled symbol carries the
    /// theme's comet symbol.
    /// </summary>
    [HideInInspector] public GameObject _bonusAnimationGo;
    [HideInInspector] public Transform _bonusAnimationT;
    [HideInInspector] public CometController _bonusAnimationCC;

    // this symbol is moving, subsequent tall symbol attaches will be added to this list
    private SlotReelSymbol _movingTallSymbol;
    #endregion

    #region Getters

    public int _reelId
    {
        get { return _model._reelId; }
    }

    public bool _finalReel
    {
        // True only for the reel with the highest id. That reel plays PlayFinalReelSound instead
        // of the plain stop sound.
        get { return _reelId == _model._machine._numReels - 1; }
    }

    private ReelSpinState _spinState
    {
        get { return __spinState; }
        set { __spinState = value; }
    }

    #endregion

    // symbols stored from top to bottom for easier collision calculations

    #region Init

    public void CreateSymbols(SlotReelSymbol symbolPrefab)
    {
        // Rebuilds the symbol pool: any earlier pool objects are destroyed and six fresh instances
        // are parented under _t. A null prefab logs an error and leaves the current pool
        // untouched.
        if (symbolPrefab == null)
        {
            FC.Debug.LogError("Symbol prefab is null. No symbols created.");
            return;
        }

        // clean up pool if necessary
        foreach (SlotReelSymbol symbol in _symbolsPool)
        {
            Destroy(symbol.gameObject);
        }

        _symbolsPool.Clear();

        // The pool size is fixed at six. PositionSymbols fills _symbolsList only from these, so
        // _model._numSymbols is expected to be at most six.
        for (var i = 0; i < 6; i++)
        {
            SlotReelSymbol symbol = Instantiate(symbolPrefab);
            _symbolsPool.Add(symbol);

            symbol.gameObject.layer = LayerMask.NameToLayer(Layers.symbols);
            symbol.name = "symbol_" + i;
            symbol._t.parent = _t;
            symbol._t.localScale = Vector3.one;
        }
    }

    /// <summary>
    /// Sizes the symbol arrays and chooses this reel's removal, top and bounce-back y values. It
    /// then places every active pooled symbol, records its rest y and hands off to LoadSymbols.
    /// </summary>
    public void PositionSymbols()
    {
        // Sized to all symbols (visible plus the off-screen buffer). _finalOverlaySymbols is sized
        // to the visible rows only.
        _symbolsList = new SlotReelSymbol[_model._numSymbols];
        _symbols = new SlotReelSymbol[_model._numSymbols];
        _symbolsFromTopToBottom = new SlotReelSymbol[_model._numSymbols];
        _finalOverlaySymbols = new SymbolValue[_model._numSymbolsVisible];

        _yPositions = new float[_model._numSymbols];

        SymbolsPosition sp = null;

        foreach (SymbolsPosition p in _symbolsPositions)
        {
            if (_model._numSymbolsVisible == p._numberOfSymbols)
            {
                sp = p;
                break;
            }
        }

        // Without a matching preset the method stops here. The arrays stay allocated but empty,
        // and no symbol is positioned.
        if (sp == null ||
            sp._positions.Length != _model._numSymbols)
        {
            FC.Debug.LogError("Symbols positions not set for current config " + _model._numSymbolsVisible);
            return;
        }

        if (!_machine._themeConfig._useCustomIconsSize)
        {
            _removeSymbolY = sp._removeSymbolY;
            _topSymbolY = sp._topSymbolY;
            _bounceBackY = sp._bounceBackY;
        }
        else
        {
            // Thresholds derived from icon height. With a 100-unit icon and 3 visible rows,
            // removal is at -285 and the top rest at 200; with 4 rows they are -335 and 250. Other
            // row counts keep the previous values.
            if (_model._numSymbolsVisible == 3)
            {
                _removeSymbolY = -_machine._themeConfig._customIconSize.y * 2.85f;
                _topSymbolY = _machine._themeConfig._customIconSize.y * 2.0f;

            }
            else if (_model._numSymbolsVisible == 4)
            {
                _removeSymbolY = -_machine._themeConfig._customIconSize.y * 3.35f;
                _topSymbolY = _machine._themeConfig._customIconSize.y * 2.5f;
            }

            // Negative, because in this mode the bounce-back position lies below the rest position
            // by GetBounceBack.
            _bounceBackY = -GetBounceBack;
        }

        for (var i = 0; i < _symbolsPool.Count; i++)
        {
            SlotReelSymbol symbol = _symbolsPool[i];

            if (i < _model._numSymbols)
            {
                _symbolsList[i] = symbol;

                symbol.gameObject.SetActive(true);
                symbol.name = "symbol_" + i;
                symbol._tallPos = -1;

                if (_machine._themeConfig._useCustomIconsSize)
                {
                    // make sure the last icon lines up when positioning

                    float symbolOverlapYOffset = _model._numSymbolsVisible % 2 == 0 ? _machine._themeConfig._customIconSize.y / 2 : 0.0f;

                    // Centres the column on y = 0. With 5 symbols, 3 visible and a 100 icon the
                    // result is -200 + i*100, giving -200..200. With 6 symbols and 4 visible
                    // (even, +50 offset) it is -250..250.
                    symbol._t.localPosition =
                        new Vector3(0,
                            -Mathf.FloorToInt(_model._numSymbols / 2f) * _machine._themeConfig._customIconSize.y +
                            i * _machine._themeConfig._customIconSize.y + symbolOverlapYOffset,
                            0);
                }
                else
                {
                    symbol._t.localPosition = sp._positions[i].localPosition;
                }

                UpdateSymbolScale(symbol);

                // Rest heights that StopSpin later uses as the landing reference.
                _yPositions[i] = symbol._t.localPosition.y;
            }
            else
            {
                symbol.gameObject.SetActive(false);
            }
        }

        // Copies the pool into the working _symbols array and sets the top and bottom pointers.
        LoadSymbols();
    }

    public void CreateReelMask()
    {
        _reelMask.CreateMask(_machine.GetReelWidthNoPadding(), _machine.GetReelHeight());
    }

    private static void Setup(
        SlotReelDistance reel,
        int reelId,
        SlotMachine slotMachine,
        Transform holder,
        SymbolCollectionManager symbolCollection)
    {
    }

    /// <summary>
    /// Caches the transform and, when _symbols is still empty, fills it in pool order.
    /// PositionSymbols reallocates _symbols just before calling, so on that path the copy always
    /// happens.
    /// </summary>
    private void LoadSymbols()
    {
        _t = transform;

        if (_symbols[0] == null)
        {
            for (var j = 0; j < _model._numSymbols; j++)
            {
                _symbols[j] = _symbolsList[j];
            }

            _topSymbol = _symbols[_model._numSymbols - 1];
            _bottomSymbol = _symbols[0];
        }
    }

    private void CreateSymbols()
    {
    }

    private void OnEnable()
    {
    }

    /// <summary>
    /// Destroys the comet and every pooled tall sprite and empties the list.
    /// CreateBonusSymbolAnimation and CreateTallSymbol must run again after re-enabling.
    /// </summary>
    private void OnDisable()
    {
        Destroy(_bonusAnimationGo);

        foreach (TallSymbolEntry tallSymbol in _tallSymbols)
        {
            Destroy(tallSymbol._go);
        }

        _tallSymbols.Clear();
    }

    /// <summary>
    /// Snaps every symbol to the machine's grid position for its row to remove drift from the eased
    /// movement. It then gives each symbol a single-bit mask id so neighbouring icons get distinct
    /// masks.
    /// </summary>
    private void VerifySymbolPositions()
    {
        var count = 0;

        // determines position for symbols that are on screen after the reel stops in case of rounding errors
        int start = (_reelId % 2) * 4;

        // Even reels use mask bits 0-3 (ids 1, 2, 4, 8) and odd reels bits 4-7 (16..128), cycling
        // every four symbols. count advances only for symbols that own or have no tall symbol, so
        // a follower shares the next symbol's id.
        for (var j = 0; j < _model._numSymbols; j++)
        {
            SlotReelSymbol symbol = _symbolsFromTopToBottom[j];

            Vector3 symbolPosition =
                _machine._allSymbolPositions[symbol._reelId, _model._numSymbols - symbol._row - 1];

            // Pushes magic symbols toward the camera side. For example _zOffset 2 at index 3
            // lowers z by 50 + 6 = 56.
            if (symbol._zOffset != 0.0f)
                symbolPosition.z -= 50 + symbol._zOffset*j;

            symbol._t.localPosition = symbolPosition;
            symbol._finalPos = symbolPosition;
            symbol._uniqueMaskId = (int) Mathf.Pow(2, count%4 + start);

            if ((symbol._symbolIcon != null) && (symbol._symbolIcon._mask != null))
            {
                symbol._symbolIcon.SetMaskId(symbol._uniqueMaskId);
            }

            if (symbol._attachedTallSymbolOwner == null || symbol._attachedTallSymbolOwner == symbol)
            {
                count++;
            }
        }
    }

    #endregion

    #region Symbols

    // Returns symbol sorted bottom to top
    public SlotReelSymbol[] GetVisibleSymbolHolders()
    {
        // Sorts the pool by ascending y (in place), skips the lowest symbol as the off-screen
        // buffer and takes the next rows. They are written in reverse, so slot 0 holds the highest
        // visible symbol: sorted [b, v1, v2, v3, t] gives [v3, v2, v1].
        var symbols = new SlotReelSymbol[_model._numSymbolsVisible];
        int symbolIndex = _model._numSymbolsVisible - 1;
        Array.Sort(_symbolsList, SlotReelSymbolBottomToTopSort);

        for (var i = 0; i < _model._numSymbolsVisible; i++)
        {
            symbols[symbolIndex] = _symbolsList[i + 1];
            symbolIndex--;
        }

        return symbols;
    }

    // compare different symbols when sorting a list of symbols
    public static int SlotReelSymbolBottomToTopSort(SlotReelSymbol a, SlotReelSymbol b)
    {
        // Ascending by local y, so Array.Sort puts the lowest symbol first.
        Vector3 aPosition = a._t.localPosition;
        return aPosition.y.CompareTo(b._t.localPosition.y);
    }

    #endregion

    #region Update

    private void Update()
    {
        // Per frame while spinning: advance time, turn the curve into a distance, move every
        // symbol and the background by the change, run the state transitions and recycle at most
        // one symbol.
        if (_spinState != ReelSpinState.Nothing)
        {
            // Checked before time advances. Together with the check below, it marks the one frame
            // on which time first crosses the end while symbols are still owed.
            bool goToBounceBack = false; // may be setting the speed too high, gets symbols to pass wrong
            if (_spinState == ReelSpinState.SpinningDown &&
                _spinTime < _totalSpinTime &&
                _model.symbolsToPass > 0)
            {
                goToBounceBack = true;
            }

            bool spinningDownThatShouldGoToBounceBack = false;

            float deltaTime = Mathf.Min(Time.deltaTime, MAX_DELTA_TIME);
            _spinTime += deltaTime;

            if (_spinState == ReelSpinState.SpinningDown &&
                _spinTime >= _totalSpinTime &&
                _model.symbolsToPass > 0 &&
                goToBounceBack)
            {
                // On that frame the SpinningDown case skips its transition. The next frame has
                // zero move but still lets CycleSymbol consume a remaining symbol before
                // BounceBack begins.
                spinningDownThatShouldGoToBounceBack = true;
            }

            // The per-reel curve arrays are used only when they hold at least one curve per reel;
            // otherwise every reel uses the shared curve.
            AnimationCurve curve = _machine._DISTANCE_ALGO_EASE;

            if (_isSuspense)
            {
                if (_machine._DISTANCE_ALGO_EASE_PER_REEL_SUSPENSE.Length >= _machine._model._numReels)
                {
                    curve = _machine._DISTANCE_ALGO_EASE_PER_REEL_SUSPENSE[_reelId];
                }
            }
            else
            {
                if (_machine._DISTANCE_ALGO_EASE_PER_REEL.Length >= _machine._model._numReels)
                {
                    curve = _machine._DISTANCE_ALGO_EASE_PER_REEL[_reelId];
                }
            }

            // Clamped so t stays within 0..1, assuming _totalSpinTime is above zero.
            _spinTime = Mathf.Min(_spinTime, _totalSpinTime);

            float t = _spinTime/_totalSpinTime;

            _spinDistance = curve.Evaluate(t)*
                            _totalSpinDistance;

            // Positive moves the symbols down. The difference is taken from the cumulative curve
            // distance, so the total travel stays exact however the frames fall.
            float thisMove = _spinDistance - _lastDistance;
            _lastDistance = _spinDistance;

            for (var i = 0; i < _model._numSymbols; i++)
            {
                var symbol = _symbols[i];

                Vector3 localPos = symbol._t.localPosition;
                localPos.y -= thisMove;
                symbol._t.localPosition = localPos;
                UpdateSymbolScale(symbol);
            }

            if (_machine._shouldUseScrollingReelBg)
            {
                MoveReelBackground(-thisMove);
            }

            switch (_spinState)
            {
                // When the down curve ends, the landing sounds play and the reel switches to the
                // bounce-back phase.
                case ReelSpinState.SpinningDown:
                {
                    if (spinningDownThatShouldGoToBounceBack)
                    {
                        break;
                    }

                    if (_spinTime >= _totalSpinTime)
                    {
                        // If the machine provides no ShouldPlayDefaultSymbolStopSounds delegate,
                        // the default landing sounds play.
                        bool shouldPlayDefaultStopSounds =
                            SlotMachine.instance.ShouldPlayDefaultSymbolStopSounds != null ? 
                                SlotMachine.instance.ShouldPlayDefaultSymbolStopSounds() : 
                                true;

                        if (shouldPlayDefaultStopSounds)
                        {
                            // The scatter, bonus and wild landing sounds are skipped on a sudden
                            // stop and depend on the symbols this reel shows in the collection
                            // model.
                            if (!_suddenStop &&
                                _symbolCollectionModel._reelSymbols[_reelId].Contains(SymbolValue.Hi_Scatter))
                            {
                                AudioPlayer.instance.PlaySoundEffect(
                                    AudioPlayer.instance._globalAudio._defaultScatterSymbolHits[
                                        _scatterSymbolSoundsPlayed]);
                                _scatterSymbolSoundsPlayed++;
                            }

                            if (!_suddenStop &&
                                _symbolCollectionModel._reelSymbols[_reelId].Contains(SymbolValue.Hi_Bonus))
                            {
                                AudioPlayer.instance.PlaySoundEffect(
                                    AudioPlayer.instance._globalAudio._defaultBonusSymbolHits[
                                        _bonusSymbolSoundsPlayed]);
                                _bonusSymbolSoundsPlayed++;
                            }

                            if (_symbolCollectionModel._reelSymbols[_reelId].Contains(SymbolValue.Hi_Wild) &&
                                !_suddenStop)
                            {
                                AudioPlayer.instance.PlaySoundEffect(
                                    AudioPlayer.instance._globalAudio._defaultWildSymbolHit);
                            }
                        }

                        // Non-final reels play the stop sound with offset (reelId - 2) * 0.4: reel
                        // 0 gets -0.8, reel 2 gets 0, reel 3 gets 0.4. A sudden stop plays nothing
                        // here because OnReelClick already played it.
                        if (!_finalReel)
                        {
                            if (!_suddenStop)
                            {
                                var offset = 0.0f;

                                offset = (_reelId - 2)*0.4f;

                                if (_machine._themeConfig._reelStop._audioClip != null)
                                {
                                    AudioPlayer.instance.PlaySoundEffect(_machine._themeConfig._reelStop, 0, 1, null,
                                        null, 0, 1, offset);
                                }
                                else
                                {
                                    AudioPlayer.instance.PlaySoundEffect(
                                        AudioPlayer.instance._globalAudio._defaultReelStop, 0, 1, null,
                                        null, 0, 1, offset);
                                }
                            }
                        }
                        else
                        {
                            PlayFinalReelSound();
                        }

                        // The state changes before the callback, so a bounce-back listener already
                        // sees BounceBack.
                        _spinState = ReelSpinState.BounceBack;
                        RunReelBouncBackCallback();

                        _stopping = true;
                        _spinTime = 0;
                        _spinDistance = 0;
                        _lastDistance = 0;

                        // The down phase overshot by GetBounceBack (SpinReel and StopSpin add it
                        // to the distance). A negative total makes the curve lift the symbols back
                        // by the same amount.
                        _totalSpinDistance = -GetBounceBack;

                        if (_suddenStop)
                            _totalSpinTime = _machine._BOUNCE_BACK_TIME_SECONDS_SUDDEN_STOP;
                        else
                            _totalSpinTime = _machine._BOUNCE_BACK_TIME_SECONDS;
                    }
                    break;
                }
                case ReelSpinState.BounceBack:
                {
                    // At the end of the bounce-back, the reel goes idle, optionally starts
                    // suspense, then snaps positions and raises the stopped event.
                    if (_spinTime >= _totalSpinTime)
                    {
                        _spinState = ReelSpinState.Nothing;

                        if (_machine._addSuspense)
                        {
                            if (_firstSuspense &&
                                !_suddenStop)
                            {
                                // tell alert callbacks suspense is starting
                                if (_machine.OnReelSuspense != null)
                                {
                                    _machine.OnReelSuspense(_reelId);
                                }

                                FCSoundClip suspenseSound = AudioPlayer.instance._globalAudio._defaultSuspenseSound;

                                if (_machine._themeConfig._suspenseSound._audioClip != null)
                                {
                                    suspenseSound = _machine._themeConfig._suspenseSound;
                                }

                                if (_machine._reelSpinSound != null)
                                {
                                    // Lowers the looping spin sound's pitch while suspense plays.
                                    AudioPlayer.instance.ChangePitchOfLoopingClip(_machine._reelSpinSound, 1.0f, 0.88f, 0.5f);
                                }

                                AudioPlayer.instance.PlaySoundEffect(
                                    suspenseSound,
                                    0, 1,
                                    SuspenseSoundStartPlayingCb,
                                    null, 0, 1, 0, null);
                            }
                        }

                        RunReelStopCallback();
                    }

                    break;
                }
            }

            // Runs in every state, including the frame the reel went idle. A recycle consumes one
            // unit of symbolsToPass.
            if (CycleSymbol())
            {
                _model.symbolsToPass = _model.symbolsToPass - 1;

                switch (_spinState)
                {
                    case ReelSpinState.SpinningUp:
                    {
                        // Once half the spin-up time has passed, the state switches to Spinning.
                        // The snapshot stores symbolsToPass + 1 because the counter was already
                        // decremented above.
                        if (_spinTime/_totalSpinTime >= 0.5)
                        {
                            _spinState = ReelSpinState.Spinning;
                            _resetSpinTime = _spinTime;
                            _resetSpinDistance = _lastDistance;
                            _resetSymbolsToPass = _model.symbolsToPass + 1;
                        }
                        break;
                    }
                    case ReelSpinState.Spinning:
                    {
                        // Each recycle while Spinning rewinds time, distance and counter to the
                        // snapshot. The curve replays the same segment and symbolsToPass stays
                        // constant until StopSpin switches to SpinningDown.
                        _spinTime = _resetSpinTime;
                        _lastDistance = _resetSpinDistance;
                        _model.symbolsToPass = _resetSymbolsToPass;
                        break;
                    }
                }
            }
        }
    }

    public bool BottomSymbolShouldBeMovedUp(float yMod = 0)
    {
        // Same height test CycleSymbol uses for downward recycling, without the counter check.
        // yMod lets a caller test a shifted position.
        return _bottomSymbol._t.localPosition.y + yMod <= _removeSymbolY;
    }

    // once all of the symbols in the reel move a certain distance, cycle a new symbol into the game
    private bool CycleSymbol(bool moveTopToBottom = false)
    {
        // Downward: the bottom symbol is at or below the removal line and symbols are still owed.
        // Upward (drag in edit mode): the top symbol is at or above REMOVE_SYMBOL_TOP_Y and
        // symbolsToPass is negative.
        if ((!moveTopToBottom &&
             (_bottomSymbol._t.localPosition.y <= _removeSymbolY && _model.symbolsToPass > 0))
            || (moveTopToBottom &&
                (_topSymbol._t.localPosition.y >= REMOVE_SYMBOL_TOP_Y && _model.symbolsToPass < 0)))
        {
            SlotReelSymbol movingSymbol = moveTopToBottom ? _topSymbol : _bottomSymbol;

            // Moving up pulls the previous strip sprite and moving down pulls the next one. The
            // choice between dummy, extra and final sprites depends on the current symbolsToPass.
            SymbolSpriteData newSprite = moveTopToBottom
                ? GetPreviousSymbolSpriteId()
                : GetNextSymbolSpriteId();

            // The old value is needed later to move the comet off a symbol that no longer shows
            // the comet symbol.
            SymbolValue oldValue = movingSymbol._symbolValue;

            movingSymbol.HideExpandingAnim();

            movingSymbol._symbolValue = newSprite._symbolValue;
            movingSymbol._zOffset = newSprite._zOffset;
            movingSymbol._offscreenCameraDepthOffset = newSprite._offscreenCameraDepthOffset;
            movingSymbol._wasModifiedDuringExpanding = false;
            movingSymbol._reelStripPosition = newSprite._reelStripPosition;

            if (OnCycleSymbol != null)
            {
                OnCycleSymbol(_reelId, movingSymbol, newSprite);
            }

            movingSymbol.DestroyDummySymbols();

            // Short symbols and themes without tall symbols clear the tall segment index before
            // the detach and view update.
            if (!_machine._themeConfig._useTallSymbols ||
                newSprite._stackableShortSymbol)
            {
                movingSymbol._tallPos = -1;
            }

            // The detach must run before UpdateSymbolView, which rejects a symbol that still has a
            // tall symbol owner.
            TryDetachTallSymbol(movingSymbol);

            UpdateSymbolView(movingSymbol, newSprite);

            UpdateTallSymbols(movingSymbol, newSprite);

            UpdateBonusSymbolAnimation(oldValue, newSprite._symbolValue, movingSymbol);

            // Moving up: the old top symbol goes one pitch (padding plus symbol height) below the
            // bottom, and _symbols rotates right so it becomes index 0.
            if (moveTopToBottom)
            {
                UpdateSymbolText(movingSymbol, newSprite);

                var pos = _bottomSymbol._t.localPosition;
                pos.y -= _machine._REEL_SYMBOL_PADDING + SlotMachine.instance._symbolHeight;
                movingSymbol._t.localPosition = pos;

                // The moving symbol must be the last entry of _symbols; a mismatch means the
                // pointers and array fell out of step.
                SlotReelSymbol symbol = _symbols[_model._numSymbols - 1];

                if (movingSymbol != symbol)
                {
                    FC.Debug.LogError(string.Format(
                        "reel {0}: when moving symbols from top to bottom, the old top symbol didnt match up with what we expected. movingSymbol({1}), oldTopSymbol({2})",
                        _reelId, movingSymbol, symbol));
                }

                for (var i = _model._numSymbols - 1; i > 0; i--)
                {
                    _symbols[i] = _symbols[i - 1];
                }

                _symbols[0] = symbol;
                _bottomSymbol = symbol;
                _topSymbol = _symbols[_model._numSymbols - 1];
            }
            else // default
            {
                // Moving down: the old bottom symbol goes one pitch above the current top, and
                // _symbols rotates left so it becomes the last entry.
                var pos = _topSymbol._t.localPosition;
                pos.y += _machine._REEL_SYMBOL_PADDING + SlotMachine.instance._symbolHeight;

                Vector3 tempPos = _machine._allSymbolPositions[_reelId, 0];

                // z comes from the machine's row-0 grid position. Magic symbols are pulled forward
                // by 50 + _zOffset * symbolsToPass, read before Update decrements it; for example
                // offset 1 with 4 left gives -54. Others get z = 0.
                if (movingSymbol._zOffset != 0)
                    tempPos.z -= 50 + movingSymbol._zOffset*_model.symbolsToPass;
                else
                    tempPos.z = 0;

                pos.z = tempPos.z;

                movingSymbol._t.localPosition = pos;

                UpdateSymbolText(movingSymbol, newSprite);

                SlotReelSymbol symbol = _symbols[0];

                if (movingSymbol != symbol)
                {
                    FC.Debug.LogError(string.Format(
                        "reel {0}: when moving symbols from bottom to top, the old bottom symbol didnt match up with what we expected. movingSymbol({1}), oldBottomSymbol({2})",
                        _reelId, movingSymbol, symbol));
                }

                for (var i = 0; i < _model._numSymbols - 1; i++)
                {
                    _symbols[i] = _symbols[i + 1];
                }

                _symbols[_model._numSymbols - 1] = symbol;
                _topSymbol = symbol;
                _bottomSymbol = _symbols[0];
            }

            // Rows count from the top. With 5 symbols, _symbols[0] (bottom) gets row 4 and
            // _symbols[4] gets row 0, and _symbolsFromTopToBottom is indexed by that row.
            for (var i = 0; i < _model._numSymbols; i++)
            {
                var symbol = _symbols[i];
                symbol._row = _model._numSymbols - i - 1;
                symbol._reelId = _reelId;
                _symbolsFromTopToBottom[symbol._row] = symbol;
            }

            return true;
        }

        return false;
    }

    private void UpdateSymbolScale(SlotReelSymbol symbol)
    {
        // Squashes a symbol vertically by its distance from the reel centre: scale y = (1100 -
        // |y|) / 1100. That gives 1 at y = 0, 0.5 at y = ±550 and 0 at ±1100.
        if (SlotMachine.instance._themeConfig._scaleSymbolsBasedOnDistance)
        {
            const float radius = 1100;

            float percent = (radius - Mathf.Abs(symbol._t.localPosition.y))/radius;
            symbol._t.localScale = new Vector3(1, percent, 1);
        }
    }

    #endregion

    #region Drag Reel

    public void AddButtonEvents()
    {
        // Handlers are added without a duplicate check, so two AddButtonEvents calls without a
        // RemoveButtonEvents in between subscribe each handler twice.
        tk2dButton tk2d = _reelMask.GetComponent<tk2dButton>();
        tk2d.ButtonAutoFireEvent += DraggedReel;
        tk2d.ButtonUpEvent += StoppedDrag;
        tk2d.ButtonDownEvent += StartedDrag;
    }

    public void RemoveButtonEvents()
    {
        tk2dButton tk2d = _reelMask.GetComponent<tk2dButton>();
        tk2d.ButtonAutoFireEvent -= DraggedReel;
        tk2d.ButtonUpEvent -= StoppedDrag;
        tk2d.ButtonDownEvent -= StartedDrag;
    }

    // sprite previously shown above currently showing sprite
    private SymbolSpriteData GetPreviousSymbolSpriteId()
    {
        // Only the slot designer path has a previous strip sprite; otherwise this returns null.
        if (_machine._themeConfig._useSlotDesignerTuning)
            return _symbolCollectionModel.GetNextSymbolSpriteIdSlotDesigner(_reelId, true);

        return null;
    }

    // next sprite to show after currently showing sprite
    private SymbolSpriteData GetNextSymbolSpriteId()
    {
        // Non-designer themes get the final board symbol's value mapped to a sprite inside the
        // final window (index symbolsToPass - 2, e.g. 4, 3, 2 become 2, 1, 0). Outside the window
        // they get the next spinning sprite, with no overlay handling.
        if (!_machine._themeConfig._useSlotDesignerTuning)
        {
            if (IsFinalBoardSymbol())
            {
                return _symbolCollectionModel.GetSpriteIdForSymbolId(
                    _machine.GetFinalBoardSymbolData(_reelId, (_model.symbolsToPass - 2))._symbolValue); // -2 is to get the array index
            }

            return _symbolCollectionModel.GetNextSpinningSymbolSpriteId(_reelId);
        }

        // Designer themes serve dummy positions first, while any remain and the final window has
        // not started. Each call uses up one dummy.
        if (_machine._themeConfig._useSlotDesignerTuning && _dummySymbolsToPass > 0 && !IsFinalBoardSymbol())
        {
            // show the appropriate number of dummy sprites
            SymbolSpriteData dummySprite;

            // While ending dummies remain, a blank None sprite with strip position -100 is served
            // instead of the strip sprite. SetSprite ignores None, so the symbol keeps its old
            // sprite.
            if (_endingDummySymbolsToPass == 0)
            {
                dummySprite = _symbolCollectionModel.GetNextSymbolSpriteIdSlotDesigner(_reelId, false);
            }
            else
            {
                dummySprite = new SymbolSpriteData(SymbolValue.None);
                dummySprite._tallSymbolPosition = -1;
                dummySprite._reelStripPosition = -100;
            }

            _dummySymbolsToPass--;

            _endingDummySymbolsToPass--;
            _endingDummySymbolsToPass = Mathf.Max(0, _endingDummySymbolsToPass);
            return dummySprite;
        }

        // Fetched before the checks below, so it is requested even when a final board or extra
        // symbol is returned instead.
        SymbolSpriteData spriteId =
            _machine._themeConfig._useSlotDesignerTuning
                ? _symbolCollectionModel.GetNextSymbolSpriteIdSlotDesigner(_reelId, false)
                : _symbolCollectionModel.GetNextSymbolSpriteId(_reelId);

        if (IsFinalBoardSymbol())
        {
            // The final board data object has its overlay set from _finalOverlaySymbols at the
            // same index, or cleared to None.
            var boardSymbolIndex = _model.symbolsToPass - 2;

            SymbolSpriteData finalSpriteData = _machine.GetFinalBoardSymbolData(_reelId, boardSymbolIndex);

            if (_finalOverlaySymbols[boardSymbolIndex] != SymbolValue.None)
            {
                finalSpriteData._overlaySymbol = _finalOverlaySymbols[boardSymbolIndex];
            }
            else
            {
                finalSpriteData._overlaySymbol = SymbolValue.None;
            }

            return finalSpriteData;
        }

        // first symbol that movies on should be from the extra5,
        // we reach it after total sprite (visible symbols + (2*extra sprites))
        if (_model.symbolsToPass == 1)
        {
            // symbolsToPass counts down. With 3 visible rows the order is 5 (extra bottom), then
            // 4, 3, 2 (board), then 1. Value 1 is the last symbol served, so it takes the extra
            // top symbol.
            if (_machine._themeConfig._useSlotDesignerTuning)
            {
                return _symbolCollectionModel._extraTopSymbols[_reelId, 0];
            }

            return _symbolCollectionModel.GetNextSymbolSpriteId(_reelId);
        }

        // last symbol is extra*2,
        // we reach it after (total sprites + 1 visible + 1 extra)
        if (_model.symbolsToPass == (1 + _model._numSymbolsVisible + 1))
        {
            // The value just above the final window (visible + 2) is served right before the board
            // symbols, so it takes the extra bottom symbol.
            if (_machine._themeConfig._useSlotDesignerTuning)
            {
                return _symbolCollectionModel._extraBottomSymbols[_reelId, 0];
            }

            return _symbolCollectionModel.GetNextSymbolSpriteId(_reelId);
        }

        return spriteId;
    }

    // all symbols that pass by are the last row of the combined list of current symbols and the next board symbols (shortest iteration: 1 visible + 1 board)
    public bool IsFinalBoardSymbol()
    {
        // True for symbolsToPass from 2 through visible + 1: 2..4 with 3 visible rows, 2..5 with
        // 4.
        return _model.symbolsToPass <= ((_model._numSymbolsVisible + 1)) && _model.symbolsToPass > 1;
    }

    public bool ContainsSuspenseSymbol()
    {
        // Checks the symbols the collection model holds for this reel against the machine's
        // suspense symbol.
        return _symbolCollectionModel._reelSymbols[_reelId].Contains(_machine._suspenseSymbol);
    }

    public void DragReelStop()
    {
        StartCoroutine(DragReelStopCor());
    }

    private IEnumerator DragReelStopCor()
    {
        // Snap-back after a drag: the top symbol's offset from its rest y is eased away over 0.25
        // s. The offset is measured once, at the start.
        float diff = _topSymbol._t.localPosition.y - _topSymbolY;
        float thisMove = 0;
        float lastMove = 0;

        const float totalTime = 0.25f;
        float time = 0;
        float t = 0;
        while (true)
        {
            // Yields one frame per step. The time step is capped like Update.
            yield return 1;

            time += Mathf.Min(Time.deltaTime, MAX_DELTA_TIME);
            t = time/totalTime;
            if (t > 1)
            {
                t = 1;
            }

            // The cumulative eased offset is turned into a per-frame difference for DragReel, so
            // the total applied equals diff whatever the frame timing.
            thisMove = Mathf.Lerp(0, diff, _machine._DISTANCE_ALGO_EASE.Evaluate(t));
            float thisMoveDiff = thisMove - lastMove;
            DragReel(thisMoveDiff);
            lastMove = thisMove;
            if (t >= 1)
            {
                break;
            }
        }
        // Saves the reel positions and decrements _machine._spinLockout once the snap completes.
        _machine._symbolCollectionManager._model.SaveReelPositions();
        _machine._spinLockout--;
    }

    /// <summary>
    /// Moves every symbol and the background by distance, then tries one recycle. Unlike Update it
    /// does not rescale symbols.
    /// </summary>
    public void DragReel(float distance)
    {
        for (var i = 0; i < _model._numSymbols; i++)
        {
            var symbol = _symbols[i];

            Vector3 localPos = symbol._t.localPosition;
            localPos.y -= distance;
            symbol._t.localPosition = localPos;
        }

        if (_machine._shouldUseScrollingReelBg)
        {
            MoveReelBackground(-distance);
        }

        if (!SlotMachine.instance._editReelMode || distance >= 0)
        {
            // Recycles downward outside edit mode or when distance is positive. A counter of 10
            // passes CycleSymbol's positive check and stays above the final window for 3 or 4
            // visible rows; -1 selects upward recycling.
            _model.symbolsToPass = 10;
            CycleSymbol(false);
        }
        else
        {
            _model.symbolsToPass = -1;
            CycleSymbol(true);
        }
    }

    #endregion

    #region Spin State Related Methods

    /// <summary>
    /// Loads this reel's strip data into the collection model. It then gives every symbol, from
    /// _symbols[0] (bottom) upward, its next sprite, row, view and tall-symbol attachment.
    /// GetNextSymbolSpriteId uses whatever symbolsToPass currently holds.
    /// </summary>
    public void SeedReelSymbols()
    {
        SlotMachineSpinResolverModel spinResolver = _machine._spinResolver;

        if (_machine._themeConfig._useSlotDesignerTuning)
        {
            // Reels listed in REELS_WITH_HELP_SYMBOL pass their help-screen symbol to the designer
            // loader; other reels pass SymbolValue.None.
            int helpScreenReelId = ContainsHelpSymbol(_reelId);
            SymbolValue helpSymbolValue = SymbolValue.None;

            // NOTE FTUE this is only called for tutorial symbols
            if (_machine._themeConfig._helpScreenSymbols.Length > 0 &&
                _machine._themeConfig._helpScreenSymbols.Length > helpScreenReelId &&
                helpScreenReelId != -1)
            {
                helpSymbolValue = _machine._themeConfig._helpScreenSymbols[helpScreenReelId];
            }

            _symbolCollectionModel.LoadSymbolCollectionFromSlotDesignerReelData(
                Brain.instance._rnd, 
                spinResolver._reelsOrder[_reelId],
                spinResolver._reelsOrderWeights[_reelId],
                spinResolver._reelsOrderFreeSpins[_reelId],
                spinResolver._reelsOrderFreeSpinsWeights[_reelId],
                _reelId,
                _machine._themeConfig._tallSymbolHeight, 
                helpSymbolValue);
        }
        else
        {
            // The non-designer path loads twice from index 0 of the resolver's arrays: once from
            // _reels with true, once from _spinningReels with false.
            _symbolCollectionModel.LoadNewSymbolCollectionFromReelsData(Brain.instance._rnd,
                spinResolver._reels[0], 
                _reelId,
                true);

            _symbolCollectionModel.LoadNewSymbolCollectionFromReelsData(Brain.instance._rnd,
                spinResolver._spinningReels[0], 
                _reelId, 
                false);
        }

        // The first static tall animation created becomes the parent reference for following tall
        // segments. Any non-tall sprite resets it to null.
        Transform tallSymbolParent = null;

        for (var j = 0; j < _model._numSymbols; j++)
        {
            var symbol = _symbols[j];

            if (symbol == null)
            {
                FC.Debug.LogError("Symbol is null in SeedReelSymbols!");
                continue;
            }

            SymbolSpriteData newSprite = GetNextSymbolSpriteId();

            if (newSprite == null)
            {
                FC.Debug.LogError("NewSprite is null in SeedReelSymbols!");
                continue;
            }

            // j = 0 is the bottom symbol and gets the highest row; the top symbol gets row 0.
            int row = _model._numSymbols - j - 1;
            symbol._reelId = _reelId;
            symbol._row = row;
            symbol._symbolValue = newSprite._symbolValue;
            symbol._zOffset = newSprite._zOffset;
            symbol._offscreenCameraDepthOffset = newSprite._offscreenCameraDepthOffset;
            symbol._wasModifiedDuringExpanding = false;
            symbol.HideText();
            UpdateSymbolView(symbol, newSprite);

            var attachSucceeded = false;

            if (_machine._themeConfig._useTallSymbols)
            {
                if (newSprite._tallSymbolPosition != -1 &&
                    !newSprite._stackableShortSymbol)
                {
                    if (newSprite._useCustomAnimationForSprite)
                    {
                        // Dynamic-height tall symbols use their own height and attach on every
                        // segment.
                        if (newSprite._dynamicHeightTallSymbols != null &&
                            newSprite._dynamicHeightTallSymbols.Length > 0)
                        {
                            if (newSprite._tallSymbolHeight > 0)
                            {
                                Vector3 position = LocalPositionForTallPosition(newSprite._tallSymbolPosition,
                                    newSprite._tallSymbolHeight);

                                SymbolAnimation sa = symbol.AttachTallSymbolStaticAnimation(newSprite, position);

                                if (sa != null && tallSymbolParent == null)
                                {
                                    tallSymbolParent = sa._t;
                                }
                            }
                        }
                        else
                        {
                            // Fixed-height tall animations attach only on segment 0 or on the
                            // bottom row (the first symbol seeded). A tall symbol cut off at the
                            // bottom edge still gets its animation.
                            if (newSprite._tallSymbolPosition == 0 || row == _model._numSymbols - 1)
                            {
                                Vector3 position = LocalPositionForTallPosition(newSprite._tallSymbolPosition,
                                    _machine._themeConfig._tallSymbolHeight);

                                SymbolAnimation sa = symbol.AttachTallSymbolStaticAnimation(newSprite, position);

                                if (sa != null && tallSymbolParent == null)
                                {
                                    tallSymbolParent = sa._t;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Non-animated tall symbols take a pooled tall sprite. On success the
                        // underlying symbol is hidden below.
                        if (newSprite._tallSymbolHeight > 1)
                        {
                            TallSymbolEntry ts = AttachTallSymbol(symbol, newSprite);
                            attachSucceeded = ts != null;
                        }
                    }
                }
                else
                {
                    tallSymbolParent = null;
                }

                if (tallSymbolParent != null)
                {
                    symbol._attachedTallSymbol = tallSymbolParent;
                }
            }

            if (attachSucceeded)
            {
                // hide a symbol once it has been attached to a tall symbol
                symbol.HideSymbol();
            }
            else
            {
                symbol.ShowSymbol();
            }

            // Magic symbols are pulled forward by 50 + _zOffset * row, e.g. offset 2 in row 3
            // gives z = -56.
            var pos = symbol._t.localPosition;

            // Symbols with magic get a slight offset to ensure they get
            // anims that extend outside of their mask
            if (symbol._zOffset != 0)
                pos.z = -(50 + symbol._zOffset*row);

            symbol._t.localPosition = pos;
        }
    }

    #endregion

    #region Tall Symbols

    /// <summary>
    /// Returns the first entry not in use. It returns null when all are taken or CreateTallSymbol
    /// has not run.
    /// </summary>
    private TallSymbolEntry GetFreeTallSymbol()
    {
        foreach (TallSymbolEntry ts in _tallSymbols)
        {
            if (!ts._inUse)
            {
                return ts;
            }
        }

        return null;
    }

    /// <summary>
    /// Parents a pooled tall sprite to the symbol so it moves with it. Heights of 1 or less attach
    /// nothing. A failure to find a free entry logs an error and returns null.
    /// </summary>
    private TallSymbolEntry AttachTallSymbol(SlotReelSymbol symbol, SymbolSpriteData newSprite,
        TallSymbolEntry ts = null)
    {
        // attach/detach the tall symbol. make sure that the tall symbol attaches itself as a child of the symbol on all attaches that way
        // if the symbols get destroyed, we can avoid weeding out null references in the symbolview array
        // and the tall symbol gets stuck in a view when it is scrolled off screen(mainly for the win scroll)

        if (newSprite._tallSymbolHeight <= 1)
        {
            return null;
        }

        TallSymbolEntry tallSymbol = ts != null ? ts : GetFreeTallSymbol();

        if (tallSymbol != null)
        {
            tallSymbol._go.SetActive(true);
            tallSymbol._inUse = true;
            tallSymbol._symbol = symbol;

            tallSymbol._t.parent = symbol.transform;

            var index = 0;

            // With several collections, the one for this height (index height - 1) is used and the
            // sprite is centred as if on segment 0. Otherwise collection 0 is used, placed by the
            // segment index at the theme's tall height.
            if (newSprite._tallSymbolCollections.Length > 1)
            {
                index = newSprite._tallSymbolHeight - 1;
                tallSymbol._t.localPosition = LocalPositionForTallPosition(0, newSprite._tallSymbolHeight);

                tallSymbol._sprite.SetSprite(newSprite._tallSymbolCollections[index],
                    newSprite._tallSymbolSpriteIds[index]);
            }
            else
            {
                tallSymbol._t.localPosition = LocalPositionForTallPosition(newSprite._tallSymbolPosition,
                    _machine._themeConfig._tallSymbolHeight);

                tallSymbol._sprite.SetSprite(newSprite._tallSymbolCollections[index],
                    newSprite._tallSymbolSpriteIds[index]);
            }

            symbol._attachedTallSymbol = tallSymbol._t;
            symbol._tallPos = newSprite._tallSymbolPosition;

            return tallSymbol;
        }

        FC.Debug.LogError("Free tall symbol not found.");
        return null;
    }

    private void TryDetachTallSymbol(SlotReelSymbol symbol)
    {
        // Only the owning symbol releases the pooled tall sprite. The matching entry is reparented
        // to the reel, deactivated and marked free.
        if (symbol._attachedTallSymbol != null && symbol._attachedTallSymbolOwner == symbol)
        {
            // reattach reference to another tall symbol if one exists
            var reattached = symbol.TryReattachTallSymbol(this);

            foreach (TallSymbolEntry ts in _tallSymbols)
            {
                if (ts._t == symbol._attachedTallSymbol)
                {
                    symbol._attachedTallSymbol = null;
                    symbol._tallPos = -1;
                    ts._t.parent = transform;
                    ts._go.SetActive(false);
                    ts._inUse = false;
                    ts._symbol = null;
                    break;
                }
            }

            // If no other symbol took over the tall symbol, this symbol's icon goes back to
            // SymbolPoolManager.
            if (!reattached && symbol._symbolIcon != null)
            {
                // release the view that this symbol was using
                SymbolPoolManager.ReturnToPool(symbol._symbolIcon);
                symbol._symbolIcon = null;
            }
        }

        // Every symbol leaves with its tall links cleared, owner or not.
        symbol._attachedTallSymbol = null;
        symbol._attachedTallSymbolOwner = null;
        symbol._attachedTallSymbolRefs.Clear();
        symbol._tallPos = -1;
    }

    public Vector3 LocalPositionForTallPosition(int tallPos, int height)
    {
        // Offset of a tall sprite from the symbol it is attached to, by segment index, with z =
        // -5. Unlisted combinations return zero, and with 3 visible rows an unsupported height
        // also logs an error.
        var pos = Vector3.zero;

        if (_model._numSymbolsVisible == 4)
        {
            // With 4 visible rows the pitch is fixed at 135. Height 3 gives +135, 0, -135; height
            // 4 gives ±202.5 and ±67.5 (1.5 and 0.5 pitches); height 2 gives ±67.5.
            if (height == 3)
            {
                switch (tallPos)
                {
                    case 0:
                        pos = new Vector3(0, 135, -5);
                        break;
                    case 1:
                        pos = new Vector3(0, 0, -5);
                        break;
                    case 2:
                        pos = new Vector3(0, -135, -5);
                        break;
                }
            }
            else if (height == 4)
            {
                switch (tallPos)
                {
                    case 0:
                        pos = new Vector3(0, 202.5f, -5);
                        break;
                    case 1:
                        pos = new Vector3(0, 67.5f, -5);
                        break;
                    case 2:
                        pos = new Vector3(0, -67.5f, -5);
                        break;
                    case 3:
                        pos = new Vector3(0, -202.5f, -5);
                        break;
                }
            }
            else if (height == 2)
            {
                switch (tallPos)
                {
                    case 0:
                        pos = new Vector3(0, 67.5f, -5);
                        break;
                    case 1:
                        pos = new Vector3(0, -67.5f, -5);
                        break;
                }
            }
        }
        else if (_model._numSymbolsVisible == 3)
        {
            // With 3 visible rows the pitch is GetSymbolHeightWithPadding. Height 3 gives +pitch,
            // 0, -pitch; height 2 gives ±pitch/2.
            if (height == 3)
            {
                switch (tallPos)
                {
                    case 0:
                        pos = new Vector3(0, GetSymbolHeightWithPadding, -5);
                        break;
                    case 1:
                        pos = new Vector3(0, 0, -5);
                        break;
                    case 2:
                        pos = new Vector3(0, -GetSymbolHeightWithPadding, -5);
                        break;
                }
            }
            else if (height == 2)
            {
                switch (tallPos)
                {
                    case 0:
                        pos = new Vector3(0, GetSymbolHeightWithPadding*.5f, -5);
                        break;
                    case 1:
                        pos = new Vector3(0, GetSymbolHeightWithPadding*-.5f, -5);
                        break;
                }
            }
            else
            {
                FC.Debug.LogError("Add support for this tall symbol height: " + height);
            }
        }

        return pos;
    }

    private void UpdateTallSymbols(SlotReelSymbol symbol, SymbolSpriteData newSprite)
    {
        // Short symbols, or themes without tall symbols, end any tall group in progress.
        if (!_machine._themeConfig._useTallSymbols || newSprite._stackableShortSymbol)
        {
            symbol._tallPos = -1;
            _movingTallSymbol = null;
            return;
        }

        symbol._tallPos = newSprite._tallSymbolPosition;

        if (newSprite._tallSymbolPosition == -1)
        {
            _movingTallSymbol = null;
            return;
        }

        var addSymbol = false;

        var topSymbol = false;

        // With 3 visible rows this is 5, the symbol served just before the final window. It starts
        // a new tall group even mid-segment, so the landing tall symbol is not chained to earlier
        // ones.
        int symbolsFromBottomToTopToRunAwayFrom = 1 + _model._numSymbolsVisible + 1;

        if (_model.symbolsToPass == symbolsFromBottomToTopToRunAwayFrom)
        {
            topSymbol = true;

            _movingTallSymbol = symbol;
        }

        if (_model.symbolsToPass == 1 &&
            newSprite._tallSymbolPosition == 0)
        {
            topSymbol = true;
        }

        addSymbol = topSymbol;

        // Segment 0 always starts a new group and becomes the moving owner that later segments
        // attach to.
        if (newSprite._tallSymbolPosition == 0)
        {
            _movingTallSymbol = symbol;
            addSymbol = true;
        }

        if (addSymbol)
        {
            if (newSprite._useCustomAnimationForSprite)
            {
                Vector3 pos =
                    LocalPositionForTallPosition(newSprite._tallSymbolPosition,
                        newSprite._dynamicHeightTallSymbols != null && newSprite._dynamicHeightTallSymbols.Length > 0
                            ? newSprite._tallSymbolHeight
                            : _machine._themeConfig._tallSymbolHeight
                    );

                symbol.AttachTallSymbolStaticAnimation(newSprite, pos);
            }
            else
            {
                FC.Debug.LogError("Not used in FT");
                AttachTallSymbol(symbol, newSprite);
            }
        }
        else if (_movingTallSymbol != null)
        {
            // Later segments of a group are registered on the owner instead of getting their own
            // view.
            _movingTallSymbol.AddTallSymbolReference(symbol);
        }
        else
        {
            // A segment with no owner in progress (e.g. the group began off-strip) gets its own
            // static animation when the sprite uses one.
            if (newSprite._useCustomAnimationForSprite)
            {
                Vector3 pos =
                    LocalPositionForTallPosition(newSprite._tallSymbolPosition,
                        newSprite._dynamicHeightTallSymbols != null && newSprite._dynamicHeightTallSymbols.Length > 0
                            ? newSprite._tallSymbolHeight
                            : _machine._themeConfig._tallSymbolHeight
                    );

                symbol.AttachTallSymbolStaticAnimation(newSprite, pos);
            }
        }

        symbol.ShowSymbol();
    }

    #endregion

    #region Update Symbol View

    // attaches a tall symbol to a symbol if necessary,
    // otherwise changes the sprite in the normal symbol sprite view
    // sprite can be null
    private bool UpdateSymbolView(SlotReelSymbol symbol, SymbolSpriteData newSprite)
    {
        // The symbol must have been detached first; one that still has a tall owner is left
        // unchanged and false is returned.
        if (symbol._attachedTallSymbolOwner != null)
        {
            FC.Debug.LogError("!!!!!!");
            return false;
        }

        // Tall segments return their icon to the pool and get no view here, since the tall symbol
        // logic draws them; false means no view was set.
        if (newSprite._tallSymbolPosition != -1 && !newSprite._stackableShortSymbol)
        {
            // release the view this symbol was using
            if (symbol._symbolIcon != null)
            {
                SymbolPoolManager.ReturnToPool(symbol._symbolIcon);
                symbol._symbolIcon = null;
            }

            return false;
        }

        if (newSprite._useCustomAnimationForSprite)
        {
            symbol.CreateStaticAnimation(newSprite);
        }
        else
        {
            SetSprite(symbol, newSprite);
        }

        symbol._attachedTallSymbolOwner = null;

        return true;
    }

    /// <summary>
    /// XP star and tournament symbols show text only while in the final window: 20% of the last
    /// bet, rounded, e.g. 150 gives 30. Otherwise the text is hidden. Returns true only when text
    /// was set.
    /// </summary>
    private bool UpdateSymbolText(SlotReelSymbol symbol, SymbolSpriteData newSprite)
    {
        // exp
        if (newSprite._symbolValue == SymbolValue.Xp_Star
            || newSprite._symbolValue == SymbolValue.Tournament_Symbol)
        {
            if (IsFinalBoardSymbol())
            {
                symbol.SetExpText(Math.Round(SlotMachine.instance._model._lastBetAmount*0.2));
                return true;
            }
            symbol.HideText();
        }
        // update the text if removing an exp symbol
        else
        {
            symbol.HideText();
        }

        return false;
    }

    public static void SetSprite(SlotReelSymbol symbol, SymbolSpriteData newSprite)
    {
        // A None value changes nothing, so the symbol keeps whatever sprite it showed before.
        if (newSprite._symbolValue != SymbolValue.None)
        {
            symbol.SetSpriteVisible(true);

            symbol._sprite.SetSprite(newSprite._collection, newSprite._spriteId);
            symbol._spriteMeshRenderer.enabled = true;
        }
    }

    #endregion

    #region Reel Stop and Spin

    private void RunReelStopCallback()
    {
        // Positions are snapped before listeners run, so they read exact grid positions.
        VerifySymbolPositions();

        if (_reelHasStopped != null)
        {
            _reelHasStopped(_reelId);
        }
    }

    private void RunReelBouncBackCallback()
    {
        if (_reelBounceBack != null)
        {
            _reelBounceBack(_reelId);
        }
    }

    public float GetSymbolHeightWithPadding
    {
        // Distance between neighbouring symbol centres; CycleSymbol places recycled symbols
        // exactly this far apart.
        get { return SlotMachine.instance._symbolHeight + _machine._REEL_SYMBOL_PADDING; }
    }

    public float GetBounceBack
    {
        // Overshoot applied at the end of the down phase. For example, a 130 height at 0.1 gives
        // 13.
        get { return SlotMachine.instance._symbolHeight*_machine._BOUNCE_BACK_PERCENTAGE_OF_SYMBOL_HEIGHT; }
    }

    private void MoveReelBackground(float distance)
    {
        // Callers pass the negated move, so the background scrolls by the same signed amount the
        // symbols moved down.
        _bg.ScrollBg(-distance);
    }

    public void SpinReel(float totalSpinTime, int speedTuningValue, bool spinForever = false)
    {
        // Reel 0 resets the shared landing sound counters and plays the start sound, so the
        // counters reset only when reel 0 spins.
        if (_reelId == 0)
        {
            _bonusSymbolSoundsPlayed = 0;
            _scatterSymbolSoundsPlayed = 0;
        }

        if (_reelId == 0)
        {
            if (_machine._themeConfig._reelStart._audioClip != null)
            {
                AudioPlayer.instance.PlaySoundEffect(
                    _machine._themeConfig._reelStart);
            }
            else
            {
                AudioPlayer.instance.PlaySoundEffect(
                    AudioPlayer.instance._globalAudio._defaultReelStart);
            }
        }

        if (_bonusAnimationGo != null)
        {
            _bonusAnimationGo.SetActive(false);

            if (_bonusAnimationCC != null)
            {
                _bonusAnimationCC.StopAnimation();
            }
        }

        // make all symbols visible including tall ones
        foreach (var symbol in _symbolsFromTopToBottom)
        {
            if (symbol != null)
            {
                symbol.ShowSymbol();
            }
        }

        // If the top row sits inside a tall symbol at segment p, the reel first passes height - (p
        // + 1) dummy positions: height 3 at segment 0 gives 2.
        if (_symbolsFromTopToBottom.Length > 0 &&
            _symbolsFromTopToBottom[0] != null &&
            _symbolsFromTopToBottom[0]._tallPos != -1)
        {
            _dummySymbolsToPass = _machine._themeConfig._tallSymbolHeight - (_symbolsFromTopToBottom[0]._tallPos + 1);
            _endingDummySymbolsToPass = _dummySymbolsToPass;
        }
        else
        {
            _dummySymbolsToPass = 0;
            _endingDummySymbolsToPass = 0;
        }

        _model.symbolsToPass = speedTuningValue + _dummySymbolsToPass;

        _totalSpinTime = totalSpinTime;

        // Example: 20 symbols to pass at a 140 pitch plus a 14 bounce gives 2814. The top symbol's
        // offset from rest is added so the reel lands aligned.
        _totalSpinDistance = _model.symbolsToPass*GetSymbolHeightWithPadding + GetBounceBack;
        _totalSpinDistance += _topSymbol._t.localPosition.y - _topSymbolY;

        // spinForever starts in SpinningUp and loops through Spinning until StopSpin; otherwise
        // the reel goes straight into the down curve.
        if (spinForever)
        {
            _spinState = ReelSpinState.SpinningUp;
        }
        else
        {
            _spinState = ReelSpinState.SpinningDown;
        }

        _spinTime = 0;
        _spinDistance = 0;
        _lastDistance = 0;
        _stopping = false;
        _suddenStop = false;
    }

    private void OnReelClick()
    {
        // Plays the stop sound only while spinning, then asks for a sudden stop; StopSpin may
        // still ignore it.
        if (_spinState != ReelSpinState.Nothing)
        {
            if (_machine._themeConfig._reelStop._audioClip != null)
            {
                AudioPlayer.instance.PlaySoundEffect(
                    _machine._themeConfig._reelStop);
            }
            else
            {
                AudioPlayer.instance.PlaySoundEffect(
                    AudioPlayer.instance._globalAudio._defaultReelStop);
            }
        }

        StopSpin(true);
    }

    /**
        Stops the spins
    */

    public void StopSpin(bool isSuddenStop)
    {
        // Ignored when idle, already stopping, or within _TIME_FOR_SUDDEN_STOP of the natural
        // stop.
        if (_spinState == ReelSpinState.Nothing)
        {
            return; // already stopped
        }

        if (_stopping)
        {
            return; // started stopping already
        }

        if (_spinState == ReelSpinState.SpinningDown &&
            _totalSpinTime - _spinTime <= _machine._TIME_FOR_SUDDEN_STOP)
        {
            return; // too close to stopping, just ignore this click
        }

        if (_finalReel)
        {
            for (int i = _reelId - 1; i >= 0; i--)
            {
                SlotReelDistance reel = _machine._reels[i];

                if (reel._spinState == ReelSpinState.Spinning ||
                    reel._spinState == ReelSpinState.SpinningUp ||
                    (reel._spinState == ReelSpinState.SpinningDown && !reel._suddenStop))
                {
                    break;
                }
            }
        }

        // Stopping replaces the target with a short run of visible + 2 + tuner symbols. The
        // elapsed time and distance fractions are kept so the curve continues smoothly from where
        // it is.
        _suddenStop = isSuddenStop;

        _stopping = true;

        // find fraction of how far we are in the total spin time
        float ifelapse = 1 - (_spinTime/_totalSpinTime);

        // find fraction of how far we are in the total spin distance
        float iDistelapse = (1 - (_spinDistance/_totalSpinDistance));

        _spinState = ReelSpinState.SpinningDown;

        var dummySymbolsToAdd = 0;

        var symbolsPastTall = 0;

        // Covers the extra bottom symbol, the final board rows and the extra top symbol, plus
        // tuning; e.g. 3 visible with tuner 2 gives 7.
        var symbolsToPassFullSpin = _model._numSymbolsVisible + 1 + 1 + _machine._REEL_SPEED_SUDDEN_STOP_TUNER;

        if (_suddenStop)
        {
            _totalSpinTime = _machine._TIME_FOR_SUDDEN_STOP;

            // For tall themes on a sudden stop, the count of symbols is left as is. Extra
            // positions are added if the extra bottom symbol starts partway into a tall symbol, or
            // to finish a tall group in progress.
            if (_machine._themeConfig._useTallSymbols)
            {
                // check to see the position of the first tall symbol in the strip
                // if it is 0, we need to add the delay from its final position
                SymbolSpriteData extraSpriteData = _symbolCollectionModel._extraBottomSymbols[_reelId, 0];
                if (extraSpriteData._tallSymbolPosition != -1 && !extraSpriteData._stackableShortSymbol)
                {
                    symbolsPastTall += extraSpriteData._tallSymbolPosition;
                }

                if (_movingTallSymbol != null && _endingDummySymbolsToPass == 0)
                {
                    dummySymbolsToAdd = _machine._themeConfig._tallSymbolHeight -
                                        (_symbolsFromTopToBottom[0]._tallPos + 1);
                }
                else
                    dummySymbolsToAdd = _endingDummySymbolsToPass;
            }
            else
                _model.symbolsToPass = symbolsToPassFullSpin;
        }
        else
        {
            _model.symbolsToPass = symbolsToPassFullSpin;
            _totalSpinTime = _machine._TIME_BEFORE_FIRST_REEL_STOPS;
        }

        if (SlotMachine.instance._themeConfig._useSlotDesignerTuning &&
            _machine._themeConfig._useTallSymbols)
        {
            int totalIterationsIncludingExtraSymbols =
                symbolsToPassFullSpin + _dummySymbolsToPass + symbolsPastTall;

            // Applied only if the extended count does not exceed what remains. The time grows in
            // proportion: a 0.3 s stop, 7 symbols and 3 extra positions adds 0.3 / 7 * 3 ≈ 0.13 s.
            if (totalIterationsIncludingExtraSymbols <= _model.symbolsToPass)
            {
                _endingDummySymbolsToPass = dummySymbolsToAdd;
                _dummySymbolsToPass = dummySymbolsToAdd;

                // IMPORTANT: if this check fails, we're using un-modifiable symbols for our tall symbols (zoomer for example)
                // the initial symbol for two symbols (zoomer) page1 spin1: 2,3,1,1,2, spin2: 2,3,1,?,?

                _model.symbolsToPass = totalIterationsIncludingExtraSymbols;
                _totalSpinTime += _machine._TIME_FOR_SUDDEN_STOP/symbolsToPassFullSpin*(_dummySymbolsToPass +
                                                                                        symbolsPastTall);

                // Tells the collection model how many strip steps remain, not counting the blank
                // ending dummies.
                _symbolCollectionModel.SetOrderedReelPos(_reelId, _model.symbolsToPass - _endingDummySymbolsToPass);
            }
        }
        else
            _symbolCollectionModel.SetOrderedReelPos(_reelId, _model.symbolsToPass);

        // bottom symbol should finish at _yPositions[0], we need to account for how far it is off and adjust distance accordingly or we get weird syncing
        float bottomSymbolDiff =
            _bottomSymbol._t.localPosition.y - _yPositions[0];

        // Distance still to travel: the remaining symbols times the pitch, plus the bounce-back,
        // plus the bottom symbol's current offset from its rest y.
        _totalSpinDistance =
            _model.symbolsToPass*GetSymbolHeightWithPadding + GetBounceBack + bottomSymbolDiff;

        // how far we need to travel to finish the remainder of the spin
        _totalSpinDistance = _totalSpinDistance/iDistelapse;

        // The totals are rescaled so the current curve point stays put. For example, with 40% of
        // time used, a 0.3 s stop becomes total 0.5 s with _spinTime 0.2 (t stays 0.4). With 30%
        // of distance done and 1000 needed, the total becomes 1428.6 and _lastDistance 428.6, so a
        // curve ending at 1 covers exactly the 1000 left.
        _lastDistance = _totalSpinDistance*(1 - iDistelapse);
        _totalSpinTime = _totalSpinTime/ifelapse;
        _spinTime = _totalSpinTime*(1 - ifelapse);
    }

    #endregion

    #region Other Gameplay

    public void CreateTallSymbol()
    {
        // Each call adds eight entries, so two calls give sixteen. They are parented to transform
        // because _t may not be set yet.
        for (var i = 0; i < 8; ++i)
        {
            var tallSymbol = new TallSymbolEntry();
            tallSymbol._go = new GameObject();
            tallSymbol._go.name = "tall_symbol_" + _reelId;
            tallSymbol._go.layer = Layers.symbolsLayer;

            tallSymbol._inUse = false;
            tallSymbol._sprite = tallSymbol._go.AddComponent<tk2dSprite>();

            tallSymbol._t = tallSymbol._go.transform;
            tallSymbol._t.parent = transform; // not "_t" yet

            tallSymbol._go.SetActive(false);

            _tallSymbols.Add(tallSymbol);
        }
    }

    public void UpdateBonusSymbolAnimation(SymbolValue oldValue, SymbolValue newValue, SlotReelSymbol symbol)
    {
        // Does nothing until CreateBonusSymbolAnimation has produced the object, its transform and
        // its CometController.
        if (_bonusAnimationGo == null ||
            _bonusAnimationT == null ||
            _bonusAnimationCC == null)
        {
            return;
        }

        // Leaving a comet symbol stops and hides the effect. Arriving on one reattaches it to the
        // new symbol at z 37 and restarts it, so the effect always follows the latest comet
        // symbol.
        if (oldValue == _machine._themeConfig._cometSymbol)
        {
            _bonusAnimationCC.StopAnimation();
            _bonusAnimationGo.SetActive(false);
        }

        if (newValue == _machine._themeConfig._cometSymbol)
        {
            _bonusAnimationGo.SetActive(true);
            _bonusAnimationT.parent = symbol._t;
            _bonusAnimationT.localPosition = new Vector3(0, 0, 37);
            _bonusAnimationCC.Animate(0.3f);
        }
    }

    public void CreateBonusSymbolAnimation()
    {
        // Created once per reel; later calls keep the existing object.
        if (_bonusAnimationGo != null)
        {
            return;
        }

        GameObject prefab = SlotMachine.instance._themeConfig._fxBonusSymbolPrefab;

        if (prefab != null)
        {
            _bonusAnimationGo = Instantiate(prefab);

            if (_bonusAnimationGo != null)
            {
                _bonusAnimationCC = _bonusAnimationGo.GetComponent<CometController>();
                _bonusAnimationT = _bonusAnimationGo.transform;
                _bonusAnimationGo.name = "comet_" + _reelId;
            }
            else
            {
                FC.Debug.LogError("Bonus animation not created.");
            }
        }
    }

    public void AnimateBonusSymbol(Transform t = null)
    {
        if (t == null)
        {
            return;
        }

        if (_bonusAnimationGo == null)
        {
            return;
        }

        if (_bonusAnimationCC == null)
        {
            return;
        }

        // Moves the effect onto the given transform and plays the explosion; a null transform or
        // missing effect does nothing.
        _bonusAnimationGo.SetActive(true);
        _bonusAnimationT.parent = t;
        _bonusAnimationT.localPosition = Vector3.zero;
        _bonusAnimationCC.Explode();
    }

    public void AnimateBonusSymbolIdle()
    {
        if (_bonusAnimationGo == null)
        {
            return;
        }

        if (_bonusAnimationCC == null)
        {
            return;
        }

        _bonusAnimationGo.SetActive(true);
        _bonusAnimationCC.AnimateIdle();
    }

    public void StopBonusIdleAnimations()
    {
        // Stops idle only while the effect object is active.
        if (_bonusAnimationCC != null &&
            _bonusAnimationGo.activeSelf)
        {
            _bonusAnimationCC.StopAnimateIdle(false);
        }
    }

    #endregion

    #region Drag Logic

    private void StoppedDrag(tk2dButton source)
    {
        // Releasing a drag snaps the reel back to rest through DragReelStop.
        if (_dragging)
        {
            _dragging = false;
            DragReelStop();
        }
    }

    private void StartedDrag(tk2dButton source)
    {
        // Drags start only in edit reel mode, and starting one stops the machine's running test.
        if (!_dragging && SlotMachine.instance._editReelMode)
        {
            _dragging = true;
            SlotMachine.instance.StopTest();
        }
    }

    private void DraggedReel(tk2dButton source)
    {
        if (!SlotMachine.instance._editReelMode)
        {
            return;
        }

        // Touch movement is scaled to a 768-unit screen height and amplified: 10 px on a 1536-px
        // screen gives 5, then DragReel(-11). The negative distance raises the symbols, so the
        // reel follows the finger.
        var move = source._touch.deltaPosition.y;
        move = move*(768f/Brain._realScreenHeight);
        if (move != 0)
        {
            DragReel(move*-2.2f);
        }
    }

    #endregion

    #region Audio

    private void SuspenseSoundStartPlayingCb(AudioSource obj)
    {
        // Keeps the suspense source on the machine so it can be faded later. If the player
        // quick-stopped or the machine stopped spinning before the clip began, it fades out over
        // 0.25 s and the reference is cleared.
        _machine._suspenseAudioSource = obj;

        if (_machine._didQuickStop || !_machine._isSpinning)
        {
            // player quick stopped, reverse the action
            AudioPlayer.instance.FadeAudioSource(obj, 0.25f, 0f, 0f, false);
            _machine._suspenseAudioSource = null;
        }
        else
        {
            // fade in succesfully
            AudioPlayer.instance.FadeAudioSource(obj, 0.5f, 1f, 0, false);
        }
    }

    private void PlayFinalReelSound()
    {
        // Fades out the looping spin sound for the last reel.
        if (_machine._reelSpinSound != null)
        {
            AudioPlayer.instance.FadeAudioSource(_machine._reelSpinSound, 0.25f, 0f, 0f, true);
        }

        // With suspense on and at least 1.8 s since spin start, the stop sound is skipped when a
        // suspense win was flagged. Otherwise the stop sound always plays, with the same (reelId -
        // 2) * 0.4 offset as the other reels.
        if (_machine._addSuspense && ((Time.time - _machine._spinStartTime) >= 1.8f))
        {
            // since we played the sucess sfx already, don't stop it from playing in case we stopped it early earlier this spin
            if (!_machine._suspenseWin)
            {
                var offset = (_reelId - 2)*0.4f;

                if (_machine._themeConfig._reelStop._audioClip != null)
                {
                    AudioPlayer.instance.PlaySoundEffect(
                        _machine._themeConfig._reelStop, 0, 1, null, null, 0, 1, offset);
                }
                else
                {
                    AudioPlayer.instance.PlaySoundEffect(
                        AudioPlayer.instance._globalAudio._defaultReelStop, 0, 1, null, null, 0, 1, offset);
                }
            }
        }
        else
        {
            var offset = (_reelId - 2)*0.4f;

            if (_machine._themeConfig._reelStop._audioClip != null)
            {
                AudioPlayer.instance.PlaySoundEffect(
                    _machine._themeConfig._reelStop, 0, 1, null, null, 0, 1, offset);
            }
            else
            {
                AudioPlayer.instance.PlaySoundEffect(
                    AudioPlayer.instance._globalAudio._defaultReelStop, 0, 1, null, null, 0, 1, offset);
            }
        }
    }

    #endregion

    #region Outside API Calls

    public void PositionReelAndSymbols(SlotReelModel model)
    {
        // Reels sit side by side centred on x = 0: 5 reels of width 200 land at -400, -200, 0,
        // 200, 400. The pool is then rebuilt and laid out, and the mask button is registered for
        // this reel.
        _model = model;

        float reelWidth = _machine.GetReelWidth();

        _t.localPosition = new Vector3(-(Mathf.FloorToInt(_model._machine._numReels/2f)*reelWidth) + _reelId*reelWidth, 0, 0);
        _t.rotation = Quaternion.identity;

        CreateSymbols(_machine._symbolPrefab);
        PositionSymbols();

        _machine._uiManagerSlotMachine._reelBgButtons[_reelId] = _reelMask.GetComponent<tk2dButton>();
    }

    #endregion

    #region Randomization

    public static int ContainsHelpSymbol(int reelId)
    {
        // Returns the reel's index in REELS_WITH_HELP_SYMBOL, e.g. 2 gives 1, or -1 when the reel
        // is not listed.
        for (var i = 0; i < REELS_WITH_HELP_SYMBOL.Length; i++)
        {
            if (REELS_WITH_HELP_SYMBOL[i] == reelId)
            {
                return i;
            }
        }

        return -1;
    }

    #endregion
}
