/*
 * Changes a spin's final board when reel 2 lands fully covered with the wild. On each spin it
 * builds a fresh change grid and checks that reel. If the reel triggers, it swaps random
 * non-scatter cells on reels to either side of it to the wild and records each old and new value
 * in _changedSymbols. A second pass then clears the cached prefabs on every wild outside reel 2.
 */
using System;

public class CustomRandomSymbols : CustomMechanics
{
	// Constants.
	private SymbolValue _randomSymbol = SymbolValue.Hi_Wild;

	// Properties.
	public bool 						_triggered { get; private set; }
	/// <summary>
	/// Indexed [reel, visible row]. Only cells swapped this spin hold a ChangedSymbol; all others
	/// stay null. The grid is rebuilt on every spin, so entries never carry over.
	/// </summary>
	public ChangedSymbol[,]				_changedSymbols { get; private set; }

	// Init.
	protected override void Init()
	{
		this._triggered = false;

		this._model.OnSpinReels += this.ModelOnSpinReels;
	}

	// Handling events.
	private void ModelOnSpinReels()
	{
		// Default result.
		this._triggered = false;
		
		// Calculate result.
		this._changedSymbols = new ChangedSymbol[this._model._numReels, this._model._reels[0]._numSymbolsVisible];

		// Triggers only when every visible cell of reel index 2 on the final board holds
		// _randomSymbol.
		this._triggered = this._model._symbolCollectionManagerModel.FinalBoardReelIsCoveredWithSymbol(2, this._randomSymbol);
		if (this._triggered)
		{
			bool isFreeSpins = (this._model._numFreeSpins != 0);
			// One swap per pass normally and two during free spins, so two passes give up to 2
			// swaps, or 4 in free spins.
			int numChanges = isFreeSpins ? 2 : 1;

			// Replace some symbols with random symbols.
			for (int i = 0; i < 2; ++i)
			{
				// Pass 0 draws reels between bounds 0 and 2, and pass 1 between bounds 3 and 5.
				// Each pass places numChanges wilds.
				int start = (i == 0) ? 0 : 3;
				int end = (i == 0) ? 2 : 5;
				for (int j = 0; j < numChanges; ++j)
				{
					// Find a good position to insert another random symbol.
					bool foundPos = false;
					int numTries = 0;
					while (!foundPos)
					{
						int wildReel = this.NextRandomInRange(start, end);
						int wildInd = this.NextRandomInRange(0, this._model._reels[0]._numSymbolsVisible);

						FC.Debug.LogError("Symbol changed at reel: " + wildReel + " : " + wildInd);

						SymbolValue symbol = this._model._symbolCollectionManagerModel._finalBoard[wildReel, wildInd]._symbolValue;
						// Scatter cells are never replaced; the draw is repeated instead.
						if (symbol != SymbolValue.Hi_Scatter)
						{
							this._changedSymbols[wildReel, wildInd] = new ChangedSymbol(symbol, this._randomSymbol);
							this._model._symbolCollectionManagerModel._finalBoard[wildReel, wildInd]._symbolValue = this._randomSymbol;
							// The cached prefabs are cleared along with the value change, so no
							// display data of the replaced symbol stays attached to the cell.
							this._model._symbolCollectionManagerModel._finalBoard[wildReel, wildInd]._symbolAnimationPrefab = null;
							this._model._symbolCollectionManagerModel._finalBoard[wildReel, wildInd]._symbolStaticPrefab = null;
							this._model._symbolCollectionManagerModel._finalBoard[wildReel, wildInd]._dynamicHeightTallSymbols = null;

							foundPos = true;
						}

						// Bail in case the loop is infinite.
						++numTries;
						// After 100 draws the while loop is left with foundPos still false, so
						// that swap is dropped and the next one is attempted.
						if (numTries >= 100)
						{
							FC.Debug.LogError("Couldn't find good position to place random symbol.");
							break;
						}
					}
				}
			}

			// Reset all random symbols.
			for (int i = 0; i < this._model._numReels; ++i)
			{
				for (int j = 0; j < this._model._reels[0]._numSymbolsVisible; ++j)
				{
					// Reel 2 is skipped. Every other wild on the board has its cached prefabs
					// cleared, whether it was swapped in above or landed there.
					if (i != 2 && this._model._symbolCollectionManagerModel._finalBoard[i, j]._symbolValue == SymbolValue.Hi_Wild)
					{
						this._model._symbolCollectionManagerModel._finalBoard[i, j]._symbolAnimationPrefab = null;
						this._model._symbolCollectionManagerModel._finalBoard[i, j]._symbolStaticPrefab = null;
						this._model._symbolCollectionManagerModel._finalBoard[i, j]._dynamicHeightTallSymbols = null;
					}
				}
			}
		}
	}

	// Get random number.
	private int NextRandomInRange(int start, int end)
	{
		int random = (int)this._brain._secureRnd.Range(start, end);
		return random;
	}

	// Class to store changed symbol information.
	public class ChangedSymbol
	{
		public SymbolValue _oldValue;
		public SymbolValue _newValue;

		public ChangedSymbol(SymbolValue oldVal, SymbolValue newVal)
		{
			this._oldValue = oldVal;
			this._newValue = newVal;
		}
	}

}
