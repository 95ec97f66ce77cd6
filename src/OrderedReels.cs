/*
 * Keeps five reel strips as ordered symbol lists with optional weights, a wrapping spin position
 * per reel, and tall-symbol data that marks runs of equal adjacent symbols. SetSymbols must run
 * for a reel first, because it builds the tall lists that GetSymbolsAtPosition and Advance index
 * by strip cell. UpdateTallPositions recomputes that data so that runs end at the edges of the
 * visible window.
 */
using System.Collections.Generic;

public class OrderedReels
{
	public class SymbolData
	{
		public SymbolValue _value;

		public int _reelStripPosition;

		public int _tallPosition = -1;

		public int _tallHeight = -1;
	}

	private SlotMachineModel _slotMachine;

	public List<SymbolValue>[] _symbols = new List<SymbolValue>[5];

	public List<int>[] _weights = new List<int>[5];

	public List<int>[] _tallPositions = new List<int>[5];

	public List<int>[] _tallHeights = new List<int>[5];

	public List<int> _spinningPositions = new List<int>();

	/// <summary>
	/// This flag is shared by all reels, and each SetSymbols call overwrites it with the result for
	/// the reel just set.
	/// </summary>
	public bool _useWeights { get; private set; }

	public URandom.ShuffleBagCollection<int>[] _weightsShuffleBags { get; private set; }

	public OrderedReels(SlotMachineModel slotMachine)
	{
		_slotMachine = slotMachine;
		// Reel i starts at strip position i, which gives one entry per reel for the index-based
		// setters.
		_spinningPositions = new List<int>();
		for (int i = 0; i < 5; i++)
		{
			_spinningPositions.Add(i);
		}
		_weightsShuffleBags = new URandom.ShuffleBagCollection<int>[5];
	}

	public void SetSymbols(int reelId, List<SymbolValue> data, int tallSymbolHeight, List<int> weights)
	{
		_symbols[reelId] = data;
		_weights[reelId] = weights;
		// Weights only count when one of them is not 1, so a list of all 1s is treated as
		// unweighted and no bag is built.
		_useWeights = weights != null && weights.Count > 0 && weights.IsAny((int a) => a != 1);
		if (_useWeights)
		{
			_weightsShuffleBags[reelId] = new URandom.ShuffleBagCollection<int>(_slotMachine._brain._secureRnd._rand);
			// Strip index i goes into the bag with weight weights[i], so weights needs at least as
			// many entries as data.
			for (int i = 0; i < data.Count; i++)
			{
				_weightsShuffleBags[reelId].Add(i, weights[i]);
			}
		}
		SetupInitialTallPositions(reelId, tallSymbolHeight);
	}

	public int SymbolsCount(int reelId)
	{
		return _symbols[reelId].Count;
	}

	public void SetPosition(int reelId, int newPos)
	{
		_spinningPositions[reelId] = newPos;
	}

	public void UpdateTallPositions(int reelId, int maxHeight, int finalIndex, int numVisibleSymbols)
	{
		if (!_slotMachine._themeConfig._useTallSymbols)
		{
			return;
		}
		// Walks from the last index down to 0, comparing each cell with the one before it and
		// wrapping to the last cell at 0. A run's positions count 0, 1, 2 from its highest index,
		// and its height is stored there. Example, maxHeight 3 with equal symbols at 5, 6 and 7: 7
		// gets 0, 6 gets 1, 5 gets 2, heights[7] is 3, and every other height is -1.
		int runLength = -1;
		int count = _symbols[reelId].Count;
		SymbolValue runSymbol = SymbolValue.None;
		int runStart = -1;
		for (int i = count - 1; i >= 0; i--)
		{
			SymbolValue current = _symbols[reelId][i];
			SymbolValue previous = _symbols[reelId][(i != 0) ? (i - 1) : (count - 1)];
			bool runBroken = false;
			if (current == previous)
			{
				if (runLength == -1)
				{
					runSymbol = current;
					runStart = i;
				}
				runLength++;
			}
			else
			{
				runBroken = true;
				if (current == runSymbol)
				{
					runLength++;
				}
				else
				{
					if (runLength == 0)
					{
						_tallPositions[reelId][0] = -1;
					}
					runLength = -1;
				}
			}
			_tallPositions[reelId][i] = runLength;
			_tallHeights[reelId][i] = -1;
			// Closes the run at the stop index and at the index just past the visible window, so
			// no segment crosses those edges.
			if (i == finalIndex || i == finalIndex + numVisibleSymbols)
			{
				if (runStart >= 0)
				{
					_tallHeights[reelId][runStart] = runLength + 1;
					runStart = -1;
				}
				runLength = -1;
				runSymbol = SymbolValue.None;
			}
			// Also closes the run once it reaches maxHeight cells, so a longer run of one symbol
			// splits into several segments.
			if (runBroken || runLength + 1 == maxHeight)
			{
				if (runStart >= 0)
				{
					_tallHeights[reelId][runStart] = runLength + 1;
					runStart = -1;
				}
				runLength = -1;
				runSymbol = SymbolValue.None;
			}
		}
	}

	private void SetupInitialTallPositions(int reelId, int tallSymbolHeight)
	{
		int maxPosition = tallSymbolHeight - 1;
		int runLength = -1;
		int count = _symbols[reelId].Count;
		SymbolValue runSymbol = SymbolValue.None;
		_tallPositions[reelId] = new List<int>(count);
		_tallHeights[reelId] = new List<int>(count);
		List<int> positions = _tallPositions[reelId];
		List<int> heights = _tallHeights[reelId];
		if (!_slotMachine._themeConfig._useTallSymbols)
		{
			for (int i = 0; i < count; i++)
			{
				positions.Add(-1);
				heights.Add(0);
			}
			return;
		}
		// Inserts at the front while walking down, so the list ends in strip order and
		// positions[0] is the cell after j. Example, height 3: equal symbols at 5, 6 and 7 give 2,
		// 1 and 0. If only 6 and 7 match, the mismatch at 6 resets cell 7, and both end at -1.
		for (int j = count - 1; j >= 0; j--)
		{
			SymbolValue current = _symbols[reelId][j];
			SymbolValue previous = _symbols[reelId][(j != 0) ? (j - 1) : (count - 1)];
			if (current == previous)
			{
				if (runLength == -1)
				{
					runSymbol = current;
				}
				runLength++;
			}
			else if (current == runSymbol && runLength + 1 == maxPosition)
			{
				runLength++;
			}
			else
			{
				if (runLength == 0)
				{
					positions[0] = -1;
				}
				if (tallSymbolHeight > runLength && runLength == 1 && positions.Count > 1)
				{
					positions[0] = -1;
					positions[1] = -1;
				}
				runLength = -1;
			}
			positions.Insert(0, runLength);
			// Heights all start at 0 here, and UpdateTallPositions fills them later.
			heights.Add(0);
			if (runLength == maxPosition)
			{
				runLength = -1;
				runSymbol = SymbolValue.None;
			}
		}
	}

	public List<SymbolSpriteData> GetSymbolsAtPosition(int index, int reelId, int num, ref SymbolSpriteData eb)
	{
		// Reads num cells upward from index, wrapping with modulo, and inserts each one at the
		// front. eb gets the cell just past the window. Example, 20 cells, index 18, num 3: the
		// list is 0, 19, 18 and eb gets cell 1. index must not be negative.
		List<SymbolSpriteData> list = new List<SymbolSpriteData>();
		int count = _symbols[reelId].Count;
		for (int i = index; i < index + num; i++)
		{
			int stripIndex = i % count;
			SymbolSpriteData symbolSpriteData = new SymbolSpriteData(_symbols[reelId][stripIndex]);
			if (_tallPositions != null && _tallPositions.Length > 0)
			{
				symbolSpriteData._tallSymbolPosition = _tallPositions[reelId][stripIndex];
				symbolSpriteData._tallSymbolHeight = _tallHeights[reelId][stripIndex];
				symbolSpriteData._reelStripPosition = stripIndex;
			}
			list.Insert(0, symbolSpriteData);
		}
		int nextIndex = (index + num) % count;
		eb._symbolValue = _symbols[reelId][nextIndex];
		eb._tallSymbolPosition = _tallPositions[reelId][nextIndex];
		eb._tallSymbolHeight = _tallHeights[reelId][nextIndex];
		eb._reelStripPosition = nextIndex;
		return list;
	}

	public void AdvanceNumeric(int reelId, int diff)
	{
		_spinningPositions[reelId] += diff;
		int count = _symbols[reelId].Count;
		// Brings any offset back into 0..count-1. With 20 cells, position 3 plus -25 gives -22,
		// then -2, then 18.
		while (_spinningPositions[reelId] >= count)
		{
			_spinningPositions[reelId] -= count;
		}
		while (_spinningPositions[reelId] < 0)
		{
			_spinningPositions[reelId] += count;
		}
		if (reelId == 0)
		{
			FC.Debug.LogError("advance_num " + _spinningPositions[reelId]);
		}
	}

	public SymbolData Advance(int reelId, SlotMachineModel slotMachineModel, bool backwards = false)
	{
		SymbolData symbolData = new SymbolData();
		// backwards moves the position up by one and the default moves it down. One step passes at
		// most one end, so a single wrap is enough.
		_spinningPositions[reelId] += backwards ? 1 : (-1);
		int count = _symbols[reelId].Count;
		if (_spinningPositions[reelId] >= count)
		{
			_spinningPositions[reelId] = 0;
		}
		else if (_spinningPositions[reelId] < 0)
		{
			_spinningPositions[reelId] = count - 1;
		}
		int stripIndex = _spinningPositions[reelId];
		if (backwards)
		{
			// Moving up returns the cell entering past the far edge of the window. With 20 cells,
			// position 18 and 3 visible, 18+4=22 wraps to 2.
			stripIndex += slotMachineModel._reels[reelId]._numSymbolsVisible + 1;
			if (stripIndex >= count)
			{
				stripIndex -= count;
			}
		}
		symbolData._value = _symbols[reelId][stripIndex];
		symbolData._tallPosition = _tallPositions[reelId][stripIndex];
		symbolData._tallHeight = _tallHeights[reelId][stripIndex];
		symbolData._reelStripPosition = stripIndex;
		return symbolData;
	}
}
