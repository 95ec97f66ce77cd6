/*
 * Decides on each spin which reels turn fully into an expanding symbol. Each reel's visible rows
 * are searched for a configured expanding symbol. When one is found, a probability roll decides
 * whether every visible cell of that reel becomes that symbol, using the free-spins rate while
 * free spinning. The choice is recorded in _symbolsToExpand. With _expandAtOnce, a single roll
 * made at reel 0 decides for every reel.
 */
using JsonFx.Json;
using UnityEngine;

/// <summary>
/// Records which symbol was found on a reel and whether that reel expanded.
/// </summary>
public class SymbolToExpand
{
	public SymbolValue _symbolValue;
	public bool _willExpand;

	public SymbolToExpand(SymbolValue symbolValue, bool willExpand)
	{
		this._symbolValue = symbolValue;
		this._willExpand = willExpand;
	}

	public SymbolToExpand()
	{
		this._symbolValue = SymbolValue.None;
		this._willExpand = false;
	}
}

public class ExpandingSymbols : CustomMechanics
{
	// Properties.
	public bool                     _triggered { get; private set; }

	/// <summary>
	/// Indexed [reel, visible row]. Only the row where a reel's expanding symbol was found holds an
	/// entry; other cells stay null.
	/// </summary>
	public SymbolToExpand[,]        _symbolsToExpand { get; private set; }

	[JsonSerialize]
    public SymbolValue[]            _expandingSymbols;

    [JsonSerialize]
    public bool                     _expandAtOnce = true;

	[JsonSerialize]
	public float					_expandProbabilityNormal = 0.5f;

	[JsonSerialize]
	public float					_expandProbabilityFreeSpins = 1.0f;

	private bool                    _expandAtOnceThisSpin;
	
	// Init.
	protected override void Init()
	{
		this._triggered = false;

		this._model.OnSpinReels += this.ModelOnSpinReels;
	}

    public override void Unload()
    {
        this._model.OnSpinReels -= this.ModelOnSpinReels;
    }

    // Handling events.
    private void ModelOnSpinReels()
	{
		this._triggered = false;
        this._expandAtOnceThisSpin = false;

        this._symbolsToExpand = new SymbolToExpand[this._model._numReels, this._model._reels[0]._numSymbolsVisible];

		for (int i = 0; i < this._model._numReels; ++i) {
			this.CalculateSymbolsToExpand(i);
		}
	}

	private void CalculateSymbolsToExpand(int reelId)
    {
        SlotReelModel reel = this._model._reels[reelId];

        // This roll is made at reel 0 even if reel 0 holds no expanding symbol, and its result
        // serves every reel this spin.
        if (this._expandAtOnce && reelId == 0) {
            this._expandAtOnceThisSpin = this.CheckExpand(reelId);
        }
        
        bool found = false;
        int expandingPos = reel._middleSymbol;
        SymbolValue expandingSymbol = SymbolValue.None;
        int numVisibleSymbols = reel._numSymbolsVisible;

        // Rows are searched top first and, within a row, in _expandingSymbols order. The first hit
        // ends the search, so lower rows are ignored.
        for (int i = 0; i < numVisibleSymbols; ++i) {
            // Check if this symbol will expand.
            for (int j = 0, count = this._expandingSymbols.Length; j < count; ++j) {
                SymbolValue testSymbol = this._expandingSymbols[j];
                if (this._model._symbolCollectionManagerModel._finalBoard[reelId, i]._symbolValue == testSymbol) {
                    found = true;
                    expandingSymbol = testSymbol;
                    expandingPos = i;
                    break;
                }
            }

            if (found) {
                break;
            }
        }

        if (found) {
            bool expand = this._expandAtOnce ? this._expandAtOnceThisSpin : this.CheckExpand(reelId);
            if (expand) {
                for (int i = 0; i < numVisibleSymbols; ++i) {
                    // Only the symbol value changes; the cells' cached prefabs are left as they
                    // are.
                    this._model._symbolCollectionManagerModel._finalBoard[reelId, i]._symbolValue = expandingSymbol;
                }

                this._triggered = true;
            }

            // Recorded even when the roll fails, with _willExpand false.
            this._symbolsToExpand[reelId, expandingPos] = new SymbolToExpand(expandingSymbol, expand);
        }
	}
	
	private bool CheckExpand(int reelId) {
		 float expandProbability = this._model._isFreeSpinning ? this._expandProbabilityFreeSpins : this._expandProbabilityNormal;

        float random = this.NextRandom();
        // A roll equal to the probability counts as an expansion.
        return (random <= expandProbability);
	}

	// Custom random.
	private float NextRandom()
	{
		return this._brain._secureRnd._rand.NextSingle();
	}
}
