/*
 * Awards a coin multiplier prize during free spins when configured coin symbols show on their
 * reels, and records where they landed. After each spin's results are processed, it rebuilds a
 * shuffle bag from _weights and scans the final board. If the prize triggers, it draws one
 * multiplier, multiplies it by the last bet and adds the result to the credit balance. _triggered,
 * _symbolPositions and _winAmount hold the result for the view to read. While triggered, it also
 * refuses overlay symbols at those cells through the CustomOverlaySymbols hook.
 */
using System.Collections.Generic;
using JsonFx.Json;
using NPack;

public class CustomCoinRewards : CustomMechanics {

    /// <summary>
    /// One configured coin symbol and the reel it counts on. Several entries may name the same
    /// reel, and a match on any of them satisfies that reel.
    /// </summary>
    [System.Serializable]
    public class SymbolEntry {
        public SymbolValue _symbol;
        public int _reelId;
    }

    /// <summary>
    /// A multiplier and the count passed with it when it is added to the shuffle bag.
    /// </summary>
    [System.Serializable]
    public class Weight {
        public int _quantity;
        public int _multiplier;
    }

    [JsonSerialize]
    public List<SymbolEntry> _symbols;

    [JsonSerialize]
    public List<Weight> _weights;

    /// <summary>
    /// Rebuilt from _weights on every spin, so each draw comes from a freshly filled bag.
    /// </summary>
    private URandom.ShuffleBagCollection<int> _weightsBag;

    public bool _triggered { get; private set; }

    public double _winAmount { get; private set; }

    public class SymbolPosition {
        /// <summary>
        /// -1 marks an unset position; the board scan sets both fields on every position it adds.
        /// </summary>
        public int _row = -1;
        public int _col = -1;
    }

    public List<SymbolPosition> _symbolPositions { get; private set; }

    protected override void Init() {
        _model.OnPostProcessSpinResults += OnPostProcessSpinResults;

        // The hook is added only if this mechanic can already be found when Init runs. Unload
        // looks it up the same way to remove the hook.
        CustomOverlaySymbols customOverlaySymbols = _model.GetCustomMechanics<CustomOverlaySymbols>();
        if(customOverlaySymbols != null) {
            customOverlaySymbols.ShouldPlaceOverlaySymbols += ShouldPlaceOverlaySymbols;
        }
    }

    private void InitWeightsBag() {
        MersenneTwister mersenne = _model._brain._secureRnd._rand;
        _weightsBag = new URandom.ShuffleBagCollection<int>(mersenne);
        foreach(Weight w in _weights) {
            _weightsBag.Add(w._multiplier, w._quantity);
        }
    }

    public override void Unload() {
        _model.OnPostProcessSpinResults -= OnPostProcessSpinResults;

        CustomOverlaySymbols customOverlaySymbols = _model.GetCustomMechanics<CustomOverlaySymbols>();
        if(customOverlaySymbols != null) {
            customOverlaySymbols.ShouldPlaceOverlaySymbols -= ShouldPlaceOverlaySymbols;
        }
    }

    private void OnPostProcessSpinResults(List<PaylineResult> results, SpinResultSummary summary) {
        InitWeightsBag();

        _triggered = false;
        // A new list each spin, so the view never sees coins from an earlier spin.
        _symbolPositions = new List<SymbolPosition>();

        bool symbolsPresentInEveryReel = false;
        List<SymbolPosition> lastTry = new List<SymbolPosition>();
        // Outside free spins the flag stays false, so nothing triggers.
        if(_model._isFreeSpinning) {
            symbolsPresentInEveryReel = true;
            SymbolSpriteData[,] _finalBoard = _model._symbolCollectionManagerModel._finalBoard;
            // Each reel that has entries must show at least one of its symbols; reels without
            // entries are ignored. With an empty _symbols list no reel is found, so the flag stays
            // true and the prize triggers with no positions.
            for(int reelId = 0; reelId < _model._reels.Length; reelId++) {
                bool symbolArePresent = false;
                bool reelFound = false;
                for(int i = 0; i < _symbols.Count; i++) {
                    SymbolEntry e = _symbols[i];
                    if(e._reelId != reelId) {
                        continue;
                    }
                    reelFound = true;
                    for(int row = 0; row < _model._reels[reelId]._numSymbolsVisible; row++) {
                        SymbolSpriteData sd = _finalBoard[reelId, row];
                        if(sd._symbolValue == e._symbol) {
                            lastTry.Add(new SymbolPosition() {
                                _col = reelId,
                                _row = row
                            });
                            symbolArePresent = true;
                        }
                    }
                }
                // Example: entries exist for reels 0 and 4, and only reel 0 shows a coin. The flag
                // drops to false, and the positions gathered from reel 0 are never copied out.
                if(!symbolArePresent && reelFound) {
                    symbolsPresentInEveryReel = false;
                }
            }
        }

        if(symbolsPresentInEveryReel) {
            _triggered = true;
            foreach(SymbolPosition s in lastTry) {
                _symbolPositions.Add(s);
            }
        }

        if(_triggered) {
            // Example: a drawn multiplier of 5 with a last bet of 200 gives a _winAmount of 1000
            // credits.
            int weight = _weightsBag.Next();
            _winAmount = weight * _model._lastBetAmount;
            _model._creditBalance.AddCredits(_winAmount, false, CreditBalanceModel.Giver.Normal);
        }
    }

    private bool ShouldPlaceOverlaySymbols(int x, int y) {
        if(_triggered) {
            for(int i = 0; i < _symbolPositions.Count; i++) {
                SymbolPosition pos = _symbolPositions[i];
                // Positions store the reel as _col and the row as _row, so x is the reel and y the
                // row here.
                if(pos._col == x && pos._row == y) {
                    FC.Debug.LogErrorFormat("not placing {0} {1}", x, y);
                    return false;
                }
            }
        }

        return true;
    }


}
