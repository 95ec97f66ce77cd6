/*
 * Awards free spins when a configured symbol appears a set number of times on a reel. After spin
 * results are processed, each reel of the final board is scanned. Every reel holding exactly
 * _numberPerReelRequired of _symbol adds _freeSpinsPerSymbol and records its positions. When any
 * reel triggered, the total is written to the summary, and a scatter payline result is added
 * unless a custom animation is used.
 */
using System;
using System.Collections.Generic;
using FC;
using JsonFx.Json;

public class CustomSymbolFreeSpins : CustomMechanics
{
	// Properties.
	public bool         _triggered { get; private set; }

	public int          _freeSpins { get; private set; }

	/// <summary>
	/// Parallel to _symbolPositions: entry i of both lists is one landed symbol, as (reel, row).
	/// </summary>
	public List<int>	_reelPositions { get; private set; }

	public List<int>	_symbolPositions { get; private set; }

	// Json.
	[JsonSerialize]
	public SymbolValue _symbol;

    [JsonSerialize]
	public int _numberPerReelRequired;

    [JsonSerialize]
	public int _freeSpinsPerSymbol;

    [JsonSerialize]
    public bool _usingCustomAnimation;

	// Init.
	protected override void Init()
	{
		this._model.OnPostProcessSpinResults += this.OnPostProcessSpinResults;
    }

    public override void Unload()
    {
        this._model.OnPostProcessSpinResults -= this.OnPostProcessSpinResults;
    }

    // Public.
    public bool ContainsSymbol(int reelId, int col) {
		// Linear scan over the paired lists for a matching (reel, row).
		for (int i = 0; i < this._reelPositions.Count; ++i) {
			if (this._reelPositions[i] == reelId && this._symbolPositions[i] == col) {
				return true;
			}
		}

		return false;

	}

	// Handle the processing of the spin result.
	private void OnPostProcessSpinResults(List<PaylineResult> results, SpinResultSummary summary)
	{
		// Reset.
		this._triggered = false;
		this._freeSpins = 0;
		this._symbolPositions = new List<int>();
		this._reelPositions = new List<int>();

		List<int> reels = new List<int>();
		List<int> symbols = new List<int>();

		SymbolSpriteData[,] finalboard = this._model._symbolCollectionManagerModel._finalBoard;
		for (int reelId = 0; reelId < finalboard.GetLength(0); reelId++)
		{
			int symbolNum = 0;
			List<int> trackPos = new List<int>();
			for (int colId = 0; colId < finalboard.GetLength(1); colId++)
			{
				SymbolValue symbol = finalboard[reelId, colId]._symbolValue;
				if (symbol == this._symbol)
				{
					++symbolNum;
					trackPos.Add(colId);
				}
			}

			// Exact match only: with 3 required, a reel holding 2 or 4 of the symbol awards
			// nothing.
			if (symbolNum == this._numberPerReelRequired)
			{
				this._triggered = true;
				this._freeSpins += this._freeSpinsPerSymbol;

				for (int p = 0; p < trackPos.Count; p++)
				{
					this._reelPositions.Add(reelId);
					this._symbolPositions.Add(trackPos[p]);
				}

				// A reel is added to the payline only when the symbol fills the whole reel, with
				// row 0 as its position.
				if (this._numberPerReelRequired == finalboard.GetLength(1))
				{
					// The symbol is fixed so lets add it.
					reels.Add(reelId);
					symbols.Add(0);
				}
				else
				{
					FC.Debug.LogError("Payline symbol positions should be fixed.");
				}
			}
		}

		if (this._triggered) {
			if (!this._usingCustomAnimation) {
				// The result's count is the number of full reels found, which is 0 when only
				// partial reels triggered.
				PaylineResult result = new PaylineResult(this._model, PaylineResultMatchType.Scatter, reels.Count, false, this._symbol, string.Empty, 0, 1, 1);
				summary._freeSpinsPaylines.Add(result);
				results.Add(result);

				if (reels.Count > 0 && symbols.Count > 0)
				{
					result._reelPositions = reels.ToArray();
					result._symbolPositions = symbols.ToArray();
				}
			}

			summary._freeSpins = this._freeSpins;
		}
	}
}
