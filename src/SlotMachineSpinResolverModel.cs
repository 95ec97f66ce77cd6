/*
 * Turns a text tuning config into paylines, a payout table, symbol groups and weighted reel
 * strips, then scores a finished board of reels by rows into a list of winning results.
 * LoadDataNew has to run before either ProcessSpinResult variant, because both read the _payLines,
 * _payoutTable and _symbolsGroups that parsing fills. ProcessSpinResult scores fixed paylines. It
 * first scores certain symbols counted anywhere on the board. Then, for each line, it weighs a
 * left-anchored run (with wilds substituted), symbol-group runs and "any"-position payouts, and
 * keeps the best one. ProcessSpinResult1024Paylines instead multiplies, per ordinary symbol, the
 * counts on consecutive reels from the left. Both return results ordered by payout, highest first.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class SlotMachineSpinResolverModel {
	public const int NUM_UNIQUE_SYMBOLS = 20;

	public int _numReels;
	public int _numVisibleSymbolsPerReel;
	public int _highestSymbol = 9;
	/// <summary>
	/// Set by LoadDataNew: the number of parsed paylines, or a fixed 1024 or 243 when the config
	/// uses ways evaluation.
	/// </summary>
	public float _numPayLines;

	/// <summary>
	/// A named set of symbols read from a symbol_group entry. A payout entry whose symbol name
	/// equals a group name points at the group instead of a single symbol, and HandleGroups scores
	/// lines made only of members and wilds.
	/// </summary>
	public class SymbolsGroup
	{
		public string _name;
		public List<SymbolValue> _symbols = new List<SymbolValue>();

		public SymbolsGroup()
		{

		}

		public bool Contains(SymbolValue sym)
		{
			return _symbols.Contains(sym);
		}
	}

	/// <summary>
	/// Each array holds one zero-based row index per reel, so element j is the row read on reel j;
	/// the parser subtracts 1 from the values in the config.
	/// </summary>
	public List<int[]> _payLines = new List<int[]>();
	// List
	// of reels and which symbols on them are to award point bonus
	// for example, { "A", 75 } for reel 0, 75 coins if detected after reaching this reels stop.
	public List<Dictionary<SymbolValue, int[]>> _reels = new List<Dictionary<SymbolValue, int[]>>();

	// List of all the sequential dictionaries of SymbolValues and ints //one for each reel.
	public List<Dictionary<SymbolValue, int[]>> _spinningReels = new List<Dictionary<SymbolValue, int[]>>();

	/// <summary>
	/// Filled by ParsePayouts. OnLeft entries are looked up for left-anchored runs, and OnAny
	/// entries are scanned position-free in HandleScatter.
	/// </summary>
	public PayoutTable _payoutTable = new PayoutTable();

	/// <summary>
	/// One strip per reel, in the order the config lists them; the parallel weight list for the
	/// same reel has one weight per strip entry.
	/// </summary>
	public List<List<SymbolValue>> _reelsOrder = new List<List<SymbolValue>>();
	/// <summary>
	/// Rotated by ShiftWeights right after parsing, so weight index i no longer lines up with strip
	/// index i in _reelsOrder.
	/// </summary>
	public List<List<int>> _reelsOrderWeights = new List<List<int>>();
	/// <summary>
	/// When the config has no free_reel entries, this holds one empty list per base reel, so reel
	/// indexes stay aligned with _reelsOrder.
	/// </summary>
	public List<List<SymbolValue>> _reelsOrderFreeSpins = new List<List<SymbolValue>>();
	public List<List<int>> _reelsOrderFreeSpinsWeights = new List<List<int>>();
	public List<SymbolsGroup> _symbolsGroups =  new List<SymbolsGroup>();

	/// <summary>
	/// Symbols that ProcessSpinResult scores by counting them anywhere on the board rather than
	/// along a payline.
	/// </summary>
	protected HashSet<SymbolValue> _globalMatchSymbols = new HashSet<SymbolValue>()
	{
		SymbolValue.Hi_Bonus,
		SymbolValue.Hi_Scatter,
		SymbolValue.Xp_Star		
	};
	/// <summary>
	/// Symbols that can form left-to-right runs. HandleWilds lets the first of these on a line
	/// stand in for wilds, and GetPayoutForPayline builds a run result for them even without an
	/// OnLeft entry. The ways evaluation walks the enum range Low1..Mid7 instead of reading this
	/// set.
	/// </summary>
	protected HashSet<SymbolValue> _symbolsForMatchInARow = new HashSet<SymbolValue>()
	{
		SymbolValue.Low1,
		SymbolValue.Low2,
		SymbolValue.Low3,
		SymbolValue.Low4,
		SymbolValue.Low5,
		SymbolValue.Low6,
		SymbolValue.Low7,
		SymbolValue.Mid1,
		SymbolValue.Mid2,
		SymbolValue.Mid3,
		SymbolValue.Mid4,
		SymbolValue.Mid5,
		SymbolValue.Mid6,
		SymbolValue.Mid7
	};
	/// <summary>
	/// References copied from the Brain in the constructor. Of these, only _slotMachineModel is
	/// read in this class: it supplies the scatter threshold and the visible row count, and every
	/// PaylineResult is built with it.
	/// </summary>
	protected TournamentDataManager _tdm;
	protected Brain _brain;
	protected SlotMachineModel _slotMachineModel;
	protected SlotMachine _slotMachine;
// The constructor for the SpinResolverModel.
	public SlotMachineSpinResolverModel (Brain brain) {
		// The brain's members must already be assigned, since the constructor copies the current
		// references once; replacing them on the brain later is not seen here.
		_brain = brain;

		_tdm = brain._tdm;

		_slotMachineModel = brain._slotMachineModel;

		_slotMachine = brain._slotMachine;
	}

	// Evaluate the non-weighted score configuration.
	// no freespins, no bonuses, no special anything
	// this will evaluate the simple Reel/PayLine/PayTable case
	public List<PaylineResult> ProcessSpinResult(SymbolSpriteData[, ] board) {

		// Board-wide results go in first, then at most one result per payline.
		List<PaylineResult> returnWinnings = new List<PaylineResult>();

		// Maps each global-match symbol to its {column,row} cells. Columns are the outer loop, so
		// cells are listed reel by reel and top to bottom within a reel.
		Dictionary<SymbolValue,List<int[]>> posSymbolBoard = new Dictionary<SymbolValue, List<int[]>>();
		// Dimension 0 of the board is the reel (column), dimension 1 the row.
		int colCount = board.GetLength(0);
		int rowCount = board.GetLength(1);
		for(int col = 0; col < colCount; col++)
		{
			for(int row = 0; row < rowCount; row++)
			{
				SymbolValue symbolValue = board[col, row]._symbolValue;
				if(_globalMatchSymbols.Contains(symbolValue))
				{
					if(!posSymbolBoard.ContainsKey(symbolValue))
					{
						posSymbolBoard.Add( symbolValue , new List<int[]>() );
					}
					posSymbolBoard[ symbolValue ].Add(  new int[]{col, row} );
				}
			}	
		}

		// Only symbols that appeared at least once have a key here, so every list has one or more
		// cells.
		foreach (var kvp in posSymbolBoard)
		{
			bool isWin = false;
			// Hi_Scatter needs _scatterWinCount cells. Xp_Star wins with any count, even one. Any
			// other global symbol, here Hi_Bonus, needs three: two Hi_Bonus cells give no result,
			// while a single Xp_Star does.
			if(kvp.Key == SymbolValue.Hi_Scatter &&
				kvp.Value.Count >= _slotMachineModel._scatterWinCount)
			{ 
				isWin = true;
			}
			else 
			if(kvp.Key == SymbolValue.Xp_Star)
			{ 
				isWin = true;
			}
			else if(kvp.Value.Count >= 3)
			{
				isWin = true;
			}

			if(isWin)
			{
				// Splits the cell pairs into parallel arrays. For example, cells (0,2),(2,1),(4,0)
				// give reels {0,2,4} and rows {2,1,0}.
				int[] reelPositions = new int[kvp.Value.Count];
				int[] symbolPos = new int[kvp.Value.Count];	

				for(int i = 0; i < kvp.Value.Count; i++)
				{
					reelPositions[i] = kvp.Value[i][0];
					symbolPos[i] = kvp.Value[i][1];
				}

				PaylineResult res5 = new PaylineResult(_slotMachineModel, 
						 PaylineResultMatchType.Scatter,
						 kvp.Value.Count, 
						 false,
						 kvp.Key,
						 string.Empty,
						 0,
						 1,
						 1);

				res5._symbolPositions = symbolPos;
				res5._reelPositions = reelPositions;
				returnWinnings.Add(res5);
			}
		}

		// One list of candidate results per payline index; every key is new, so the ContainsKey
		// check always adds it.
		Dictionary<int, List<PaylineResult>> multiWinPerPayline = new Dictionary<int, List<PaylineResult>>();
		for (int i = 0; i < _payLines.Count; ++i) 
		{
			if(!multiWinPerPayline.ContainsKey(i))
			{
				multiWinPerPayline[i] = new List<PaylineResult>();
			}
			// Each payLine value must be a valid row and the line must not be longer than the reel
			// count, or the board lookup below throws.
			int [] payLine = _payLines[i];
			
			SymbolValue[] symbols = new SymbolValue[payLine.Length];
			int wildsCount = 0;
			for (int j = 0; j < payLine.Length; ++j) 
			{
				symbols[j] = board[j, payLine[j]]._symbolValue;
					
				if(symbols[j] == SymbolValue.Hi_Wild)
				{
					wildsCount++;
				}
			}

			// Both branches return exactly one result, which may be a non-matching one. With
			// wilds, the line is scored after substitution; without them, the raw left run is
			// scored.
			PaylineResult winPayline = wildsCount > 0 ? HandleWilds(symbols, wildsCount) : GetPayoutForPayline(symbols);
			multiWinPerPayline[i].Add(winPayline);

			// Group and any-position candidates join the same list, so all three kinds compete for
			// this line.
			List<PaylineResult> resultsGroups = HandleGroups ( symbols );
			multiWinPerPayline[i].AddRange(resultsGroups);

			List<PaylineResult> resultsScatter = HandleScatter( symbols, payLine );
			multiWinPerPayline[i].AddRange(resultsScatter);

			// Keeps the highest _payOut among matching candidates. On a tie the earlier one stays,
			// so list order (left run, groups, any-position) decides: a left run and a group both
			// paying 10 keep the left run.
			PaylineResult winner = null;
			for(int k = 0; k < multiWinPerPayline[i].Count; k++)
			{
				PaylineResult winPayline2 = multiWinPerPayline[i][k];
				if(winPayline2._match != PaylineResultMatchType.None)
				{
					if(winner == null)
					{
						winner = winPayline2;
					}
					else if(winPayline2._payOut > winner._payOut)
					{
						winner = winPayline2;
					}
				}
			}
			
			
			if(winner != null)
			{
				returnWinnings.Add(winner);
				// Line id and wild count are set only on the chosen result. The wild count covers
				// every wild on the line, whether or not the winning match used it.
				winner._paylineId = i;
				winner._wildsCount = wildsCount;
				// Left-run and group results carry no positions, so they get the payline's row
				// array. This is the same array object stored in _payLines, so changing it changes
				// the payline.
				if(winner._symbolPositions == null)
				{
					winner._symbolPositions = payLine;
				}
			}

		}// end of for each pay line

		// Sorts by payout and then moves a lone Hi_Scatter result to the front.
		SortWinnings(ref returnWinnings);
		return returnWinnings;
	}


	private void SortWinnings(ref List<PaylineResult> winnings)
	{
		// List.Sort is not stable, so results with equal payouts may come back in any order.
		winnings.Sort (SortResults);
		// Indexes are taken after sorting, so they refer to the sorted positions.
		List<int> foundScatters = new List<int>();

		for(int i = 0; i < winnings.Count; i++)
		{
			PaylineResult win = winnings[i];
			if(win._symbol == SymbolValue.Hi_Scatter)
			{
				foundScatters.Add(i);
			}
		}

		// Exactly one Hi_Scatter result goes to index 0, ahead of any higher payout.
		if(foundScatters.Count == 1)
		{
			//%move this result to the top
			PaylineResult result = winnings[ foundScatters[0] ];
			
			winnings.RemoveAt( foundScatters[0] );
			
			winnings.Insert(0, result);
		}
		else if(foundScatters.Count > 1)
		{
			// With more than one, only an error is logged and the payout order is left as sorted.
			FC.Debug.LogError("More than one 'Scatter' symbol winning.");

		}
	}

// Evaluate the non-weighted score configuration.
// no freespins, no bonuses, no special anything
// this will evaluate the simple Reel/PayLine/PayTable case
	public List<PaylineResult> ProcessSpinResult1024Paylines(SymbolSpriteData[,] board) {

		// Ways evaluation: no paylines are read. Each ordinary symbol is scored by how many of its
		// cells, or wilds, sit on consecutive reels from the left.
		List<PaylineResult> returnWinnings = new List<PaylineResult>();
		// wilds[reel] ends up as the number of Hi_Wild cells on that reel.
		List<int> wilds = new List<int>();
		List < KeyValuePair<int, int> > wildpositions = new List< KeyValuePair<int, int> >();
		List < KeyValuePair<int, int> > scatterPositions = new List< KeyValuePair<int, int> >();
		List < KeyValuePair<int, int> > bonusPositions = new List< KeyValuePair<int, int> >();	
		List < KeyValuePair<int, int> > starPositions = new List< KeyValuePair<int, int> >();		

		// A single pass sorts each cell into at most one of the position lists, since the checks
		// are exclusive.
		for(int reel = 0; reel < board.GetLength(0); reel++)
		{
			wilds.Add(0);
			for(int row = 0; row < board.GetLength(1); row++)
			{
				SymbolValue sym = board[reel, row]._symbolValue;
				if(sym ==  SymbolValue.Hi_Wild)
				{
					wildpositions.Add( new KeyValuePair<int, int>(reel, row) );
					wilds[reel] ++;
				}
				else if(sym == SymbolValue.Hi_Scatter)
				{
					scatterPositions.Add( new KeyValuePair<int, int>(reel, row) );
				}
				else if(sym == SymbolValue.Hi_Bonus)
				{
					bonusPositions.Add( new KeyValuePair<int, int>(reel, row) );
				}
				else if(sym == SymbolValue.Xp_Star)
				{
					starPositions.Add(  new KeyValuePair<int, int>(reel, row) );
				}
				
			}	
		}

		// Same thresholds as ProcessSpinResult: the model's count for scatters, three for bonus,
		// any count for stars.
		if(scatterPositions.Count >= _slotMachineModel._scatterWinCount)
		{
			int[] reelPositions = new int[scatterPositions.Count];
			int[] symbolPos = new int[scatterPositions.Count];			
			for(int i = 0; i < scatterPositions.Count; i++)
			{
				KeyValuePair<int, int> kvp = scatterPositions[i];
				reelPositions[i] = kvp.Key;
				symbolPos[i] = kvp.Value;
			}
			
			PaylineResult res5 = new PaylineResult(_slotMachineModel, 
			                                       PaylineResultMatchType.Scatter,
			                                       scatterPositions.Count, 
			                                       false,
			                                       SymbolValue.Hi_Scatter,
			                                       string.Empty,
			                                       0,
			                                       1,
			                                       1);

			res5._symbolPositions = symbolPos;
			res5._reelPositions = reelPositions;
			returnWinnings.Add(res5);
		}

		if(bonusPositions.Count >= 3 )
		{
			int[] reelPositions = new int[bonusPositions.Count];
			int[] symbolPos = new int[bonusPositions.Count];			
			for(int i = 0; i < bonusPositions.Count; i++)
			{
				KeyValuePair<int, int> kvp = bonusPositions[i];
				reelPositions[i] = kvp.Key;
				symbolPos[i] = kvp.Value;
			}
			
			PaylineResult res = new PaylineResult(_slotMachineModel, 
			                                       PaylineResultMatchType.Scatter,
			                                       bonusPositions.Count, 
			                                       false,
			                                       SymbolValue.Hi_Bonus,
			                                       string.Empty,
			                                       0,
			                                       1,
			                                       1);

			res._symbolPositions = symbolPos;
			res._reelPositions = reelPositions;
			returnWinnings.Add(res);
		}


		if(starPositions.Count > 0) 
		{
			int[] reelPositions = new int[starPositions.Count];
			int[] symbolPos = new int[starPositions.Count];			
			for(int i = 0; i < starPositions.Count; i++)
			{
				KeyValuePair<int, int> kvp = starPositions[i];
				reelPositions[i] = kvp.Key;
				symbolPos[i] = kvp.Value;
			}
			
			PaylineResult res = new PaylineResult(_slotMachineModel, 
			                                      PaylineResultMatchType.Scatter,
			                                      starPositions.Count, 
			                                      false,
			                                      SymbolValue.Xp_Star,
			                                      string.Empty,
			                                      0,
			                                      1,
			                                      1);
			
			res._symbolPositions = symbolPos;
			res._reelPositions = reelPositions;
			returnWinnings.Add(res);
		}

		// Walks enum values numerically from Low1 to Mid7, so every value between them is
		// evaluated, whether or not it is in _symbolsForMatchInARow.
		for(SymbolValue sym = SymbolValue.Low1; sym <= SymbolValue.Mid7; sym++)
		{
			int symCount = 0;
			int wildCount = 0;
			List<int> wayspay = new List<int>();
			List < KeyValuePair<int, int> > symPositions = new List< KeyValuePair<int, int> >();
			for(int reel = 0; reel < board.GetLength(0); reel++)
			{
				// Each reel's way count starts at its wild count, and matching cells are added
				// below.
				wayspay.Add(wilds[reel]);
				wildCount += wilds[reel];
				
				// This reel's wild cells are recorded before its symbol cells, so positions mix
				// wilds and real symbols reel by reel.
				for(int i = 0; i <  wildpositions.Count; i++)
				{
					KeyValuePair<int, int> kvp = wildpositions[i];
					if(kvp.Key == reel)
					{
						symPositions.Add(kvp);
					}
				}
				
				for(int row = 0; row < board.GetLength(1); row++)
				{
					SymbolValue sobj = board[reel, row]._symbolValue;
					if(sobj == sym)
					{
						symCount++;
						wayspay[reel]++;
						symPositions.Add( new KeyValuePair<int, int>(reel, row));
					}
				}
				
				// A reel with neither the symbol nor a wild ends the run and is dropped, so
				// wayspay holds counts for an unbroken run starting at reel 0.
				if(wayspay[wayspay.Count-1] == 0)
				{
					wayspay.RemoveAt( wayspay.Count-1 );
					break;
				}
				
			}
			
			// Needs one real symbol and a run of at least two reels. A run made only of wilds has
			// symCount 0 and is skipped for every symbol.
			if(symCount > 0 && wayspay.Count >= 2)
			{
				// Product of the per-reel counts (symbol plus wild). Counts {2,1,3} give 6.
				int minLines = 1;
				for(int i = 0; i < wayspay.Count; i++)
				{
					int wayCount = wayspay[i];
					if(wayCount == 0)
					{
						FC.Debug.LogError("why zero is here!!!");
					}
					minLines *= wayCount;
				}

				// Same product, but any reel holding wilds contributes only its wild count. With
				// wayspay {2,2,1} and wilds {0,1,0}, minLines is 4 and maxLines is 2*1*1 = 2.
				int maxLines = 1;
				for(int i = 0; i < wayspay.Count; i++)
				{
					int wayCount = wayspay[i];
					if(wilds[i] > 0)
					{
						wayCount = wilds[i];
					}
					maxLines *= wayCount;
				}

				int[] reelPositions = new int[symPositions.Count];
				int[] symbolPos = new int[symPositions.Count];
				for(int i = 0; i < symPositions.Count; i++)
				{
					KeyValuePair<int, int> kvp = symPositions[i];
					reelPositions[i] = kvp.Key;
					symbolPos[i] = kvp.Value;
				}

				// The match count is the run length in reels, and minLines and maxLines are passed
				// as the last two arguments.
				PaylineResult result = new PaylineResult(_slotMachineModel, 
				                                         PaylineResultMatchType.InARow,
				                                         wayspay.Count, 
				                                         false,
				                                         sym,
				                                         string.Empty,
				                                         0,
				                                         minLines,
				                                         maxLines);

				result._symbolPositions = symbolPos;
				result._reelPositions = reelPositions;

				result._wildsCount = wildCount;
				// The payout is whatever the PaylineResult constructor derived; only positive ones
				// are kept.
				if(result._payOut > 0)
				{
					returnWinnings.Add(result);
				}
			}

		}

		// Unlike ProcessSpinResult, no Hi_Scatter result is moved to the front here.
		returnWinnings.Sort (SortResults);
		return returnWinnings;
	}


	/// <summary>
	/// Comparer for descending payout: a paying 50 against b paying 20 returns -1, so a sorts
	/// first.
	/// </summary>
	private int SortResults(PaylineResult a, PaylineResult b)
	{
		if (a._payOut > b._payOut) 
		{
			return -1;			
		} 
		else if (a._payOut < b._payOut) 
		{
			return 1;
		} 
		else 
		{
			return 0;
		}
	}
	/// <summary>
	//%This function takes the symbol values for a payline as well the number of wilds on that payline 
	//%and returns a PaylineResult() that tells what the previously mentioned params were worth.
	/// </summary>
	/// <param name="symbolsOriginal">Symbols original.</param>
	/// <param name="wildsCount">Wilds count.</param>
	protected virtual PaylineResult HandleWilds(SymbolValue[] symbolsOriginal, int wildsCount)
	{
		// Works on a copy so the caller's array, also used for group and any-position scoring,
		// keeps its wilds.
		SymbolValue[] symbols = (SymbolValue[]) symbolsOriginal.Clone();

		SymbolValue symToPlayFor = SymbolValue.None;
		if(wildsCount > 0 && symbols[0] == SymbolValue.Hi_Wild)
		{
			PayoutTable.Entry entryWild = _payoutTable.GetPayoutWithDetectionMode(SymbolValue.Hi_Wild, PayoutTable.DetectionMode.OnLeft);
			if(entryWild != null)
			{
				symToPlayFor = SymbolValue.Hi_Wild;//just to trigger the next ifs;
			}
		}

		// An all-wild line plays for Hi_Wild, so substitution leaves it unchanged.
		if(symbols.Length == wildsCount)
		{
			symToPlayFor = SymbolValue.Hi_Wild; //just to trigger the next ifs;
		}
		else
		{
			// Takes the first eligible symbol anywhere on the line, not the leftmost run.
			// W,W,K,Q,A becomes K,K,K,Q,A, a run of 3. W,S,K,K,A becomes K,S,K,K,A, a run of 1.
			for(int i = 0; i < symbols.Length; i++)
			{
				if(_symbolsForMatchInARow.Contains( symbols[i]))
				{
					symToPlayFor =  symbols[i];
					break;
				}
			}
		}

		// Every wild takes the chosen symbol. If none was chosen, they become None, and symbols[0]
		// may then be None.
		for(int i = 0; i < symbols.Length; i++)
		{
			if(symbols[i] == SymbolValue.Hi_Wild)
			{
				symbols[i] = symToPlayFor;
			}
		} 
		return GetPayoutForPayline(symbols);
	}

	protected virtual PaylineResult GetPayoutForPayline(SymbolValue[] symbols)
	{	
		// The run is anchored on reel 0, so symbols must be non-empty. K,K,K,Q,K counts 3, because
		// the run stops at the first different symbol.
		SymbolValue symToTestFor = symbols[0];

		int symbolCount = 0;
		while(symbolCount < symbols.Length && symbols[symbolCount] == symToTestFor)
		{
			symbolCount++;
		}

		PayoutTable.Entry outTableEntry = _payoutTable.GetPayoutWithDetectionMode(symToTestFor, PayoutTable.DetectionMode.OnLeft);
	
		// Symbols with no OnLeft entry that are not run-eligible (scatter, bonus, None and
		// similar) get a default-constructed result, which the caller treats as no match.
		if(outTableEntry == null && !_symbolsForMatchInARow.Contains(symToTestFor))
		{

			return new PaylineResult();			
		}

		PaylineResult result = new PaylineResult(_slotMachineModel, 
		                                         PaylineResultMatchType.InARow,
		                                         symbolCount, 
		                                         false,
		                                         symToTestFor,
		                                         string.Empty,
		                                         0,
		                                         1,
		                                         1);
		
		return result;
	}

	private List<PaylineResult> HandleGroups(SymbolValue[] symbolsOriginal)
	{
		List<PaylineResult> results = new List<PaylineResult>();

		for(int i = 0; i < _symbolsGroups.Count; i++)
		{
			// A fresh copy per group, so wild substitutions for one group do not carry into the
			// next.
			SymbolValue[] symbols = (SymbolValue[]) symbolsOriginal.Clone();
			SymbolsGroup group = _symbolsGroups[i];
			
			
			SymbolValue symToTestFor = SymbolValue.None;
			bool groupError = false;

			// The group applies only if every position is a member or a wild; a single outside
			// symbol skips the group.
			for(int j = 0; j < symbols.Length; j++)
			{
				if(!group.Contains(symbols[j]) && symbols[j] != SymbolValue.Hi_Wild)
				{ //% if it is not in the symbol group and it is not a wild symbol we move to next symbol group
					groupError = true;
					break;
				}
			}

			if(groupError)
			{
				continue;
			}
			
			
			for(int j = 0; j < group._symbols.Count; j++)
			{  
				//%% we search and compare this group against the original symbol configuration  
				SymbolValue sym = group._symbols[j];
				for(int k = 0; k < symbols.Length; k++)
				{
					if(symbols[k] == sym )
					{
						symToTestFor = sym;
						break;
					}
				}
				if(symToTestFor != SymbolValue.None)
				{
					break;
				}
			}
			
			
			if(symToTestFor == SymbolValue.None)
			{
				continue; //I wen tthis row with all Wilds.
			}
			
			for(int j = 0; j < symbols.Length; j++)
			{
				if(symbols[j] == SymbolValue.Hi_Wild)
				{
					symbols[j] = symToTestFor;
				}
			}


			int symbolCount = 0;
			SymbolValue  symbol = symToTestFor;
			// Only run-eligible symbols are scored. The check comes after substitution but touches
			// only the local copy.
			if(!_symbolsForMatchInARow.Contains(symbol))
			{
				continue;
			}

			//%% we (again) search and compare this group against the original symbol configuration  
			for(int j = 0; j < symbols.Length; j++)
			{
				if(group.Contains( symbols[j] )) //% so here we look for how many times the group matched with the original symbol payline configuration
				{
					symbolCount++;
				} 
				else 
				{							
					break; //% once we don't hit one, we stop counting
				}
			}
			
			PaylineResult res = new PaylineResult(_slotMachineModel, 
			                                      PaylineResultMatchType.InARow,
			                                      symbolCount, 
			                                      true,
			                                      symbol,
			                                      group._name,
			                                      0,
			                                      1,
			                                      1);
			results.Add(res);
		}
		return results;
	}

	private List<PaylineResult> HandleScatter ( SymbolValue[] symbols, int[] positions)
	{
		List<PaylineResult> results = new List<PaylineResult>();
		
		for(int i = 0; i < _payoutTable._payOuts.Count; i++)
		{
			// Only OnAny entries count, so the symbol may sit anywhere on the payline rather than
			// in a run from reel 0.
			PayoutTable.Entry entry = _payoutTable._payOuts[i];
			
			if( entry._detectionMode != PayoutTable.DetectionMode.OnAny )
			{
				continue;
			}
			
			
			// Group-sourced entries are logged and skipped here.
			if(entry._source._type != PayoutTable.Source.Type.SymbolValue)
			{
				FC.Debug.LogError("Source type not supported.");
				continue;
			}
			
			int count = 0;
			int wildsCount = 0;
			List<int> positions2 = new List<int>();
			List<int> positionsSymbol = new List<int>();
			List<int> positionsWild = new List<int>();
			List<int> indexesSymbol = new List<int>();
			// Wilds count toward the symbol. positions2 and positionsWild hold payline rows, while
			// positionsSymbol and indexesSymbol hold reel indexes.
			for(int j = 0; j < symbols.Length; j++)
			{
				if(symbols[j] == entry._source._symbol)
				{
					count++;
					positions2.Add(positions[j]);
					positionsSymbol.Add(j);
				}	
				else if(symbols[j] == SymbolValue.Hi_Wild)
				{
					count ++;
					wildsCount ++;
					positionsWild.Add(positions[j]);
					positions2.Add(positions[j]);
					indexesSymbol.Add(j);
					positionsSymbol.Add(j);
				}
			}
			
			// count includes every wild, so this skips only lines with neither the symbol nor a
			// wild.
			if(count == 0 && wildsCount == 0)
			{
				continue;
			}

			float pay = 0;
			int countResults = 0;
			int[] reelPositions = null;
			int[] symbolPos = null;

			//%% wilds case
			if((wildsCount-1) >= 0 && (wildsCount-1) < entry._payouts.Length)
			{
				pay = entry._payouts[wildsCount -1];
				if(pay > 0)
				{
					countResults = wildsCount;					
					reelPositions = positionsWild.ToArray();
					symbolPos = indexesSymbol.ToArray();
				}
			}

			//%% symbol case
			if(pay <= 0 && count-1 >= 0 && count-1 < entry._payouts.Length)
			{
				pay = entry._payouts[count -1];
				if(pay > 0)
				{
					countResults = count;
					reelPositions = positions2.ToArray();
					symbolPos = positionsSymbol.ToArray();					
				}
			}

			// The result's _payOut is replaced with the entry's value passed through
			// NormalizePayout, whatever the constructor set.
			if(pay > 0 )
			{
				PaylineResult res5 = new PaylineResult(_slotMachineModel, 
				                                       PaylineResultMatchType.Scatter,
				                                       countResults, 
				                                       false,
				                                       entry._source._symbol,
				                                       string.Empty,
				                                       0,
				                                       1,
				                                       1);
				results.Add(res5);
				res5._showPayline = true;
				res5._payOut = res5.NormalizePayout(pay);

				if(reelPositions == null || symbolPos == null)
				{
					FC.Debug.LogError("Bad array data.");
				}

				// The fields end up with payline rows in _symbolPositions and reel indexes in
				// _reelPositions, the same layout ProcessSpinResult uses.
				res5._symbolPositions = reelPositions;
				res5._reelPositions = symbolPos;
			}
		}
		
		return results;
	}

	/// <summary>
	/// Loads the data new.
	/// </summary>
	/// <param name="config">Config.</param>
	public void LoadDataNew(SlotMachineThemeConfig config)
	{
		// The whole tuning config is parsed from this one text.
		string input = config._tuningConfig.text;

		// On failure only an error is logged. With empty input the parser returns before clearing
		// anything, so earlier data stays in place.
		if ( ! ParseNewTuningConfig( input, GetDefaultPaylinesStr(),
		                             ref _payLines, 
		                             ref _payoutTable, 
		                             ref _reels, 
		                             ref _reelsOrder,
		                             ref _reelsOrderWeights,
		                             ref _reelsOrderFreeSpins, 
		                             ref _reelsOrderFreeSpinsWeights, 
		                             ref _symbolsGroups, 
		                             config._use1024Paylines) )
		{
			FC.Debug.LogError("Failed to parse NEW tuning config file.");
		}

		// Weights are rotated only after parsing has rebuilt the lists.
		ShiftWeights(_reelsOrderWeights);
		ShiftWeights(_reelsOrderFreeSpinsWeights);

		if(config._use1024Paylines)
		{
			// In ways mode the count is fixed by reel layout: 1024 for Config4x5 and 243 for any
			// other layout.
			_numPayLines = config._reelConfigId == SlotReelModel.ReelConfigId.Config4x5 ? 
				(float)1024 : (float)243;
		}
		else
		{
			_numPayLines = (float)_payLines.Count;
		}
		
	}
	
	/// <summary>
	/// When we are in WD, we need all the Reel WEIGHTS to get shifted forward to compensate for real starting index value.
	/// In order to do that, we remove a weight and add to back.
	/// </summary>
	/// <param name="w">W.</param>
	private void ShiftWeights(List<List<int>> w)
	{
		for(int i = 0; i < w.Count; i++)
		{
			List<int> weights = w[i];
			
			// Lists that are empty, null or all 1s need no rotation. Such a list is skipped, and
			// reels after it are still shifted.
			bool shiftsNeeded = weights != null &&  weights.Count > 0 && weights.IsAny<int>( (int a) => { return a != 1; } );
			
			if(!shiftsNeeded) //%we added this case for when is a free spin we dont get '1' as the weights values for free spins reels.
			{
				continue;
			}
			
			// Every reel is rotated by an amount set by reel 0's visible count, using integer
			// division: 3 visible gives 1+1 = 2 shifts, 4 gives 3. This requires
			// _slotMachineModel._reels to be non-empty.
			int numShifts = 1 + (_slotMachineModel._reels[0]._numSymbolsVisible/2);
			for(int j = 0; j < numShifts; j++)
			{
				// A left rotation: {a,b,c,d} shifted twice becomes {c,d,a,b}. Lists shorter than
				// numShifts simply wrap.
				int val = weights[0];
				weights.RemoveAt(0);
				weights.Add(val);
			}
		}
	}

	private static string GetDefaultPaylinesStr()
	{
		// Returns empty when no default payline file is loaded, so the payline retry then adds
		// nothing.
		if(GameLoadingManager.instance._defaultPaylineFile == null)
		{
			return string.Empty;
		}
		
		// The leading newline keeps appended text from running into the config's last line.
		return "\n" + GameLoadingManager.instance._defaultPaylineFile.text;
	}

// Parse a Tuning Configuration.
	static bool ParseNewTuningConfig(string input, string defaultPaylinesStr, 
	                                 ref List<int[]> payLines, 
	                                 ref PayoutTable payoutTable, 
	                                 ref List<Dictionary<SymbolValue, int[]>> reels, 
	                                 ref List<List<SymbolValue>> reelsOrder,
	                                 ref List<List<int>> reelsOrderWeights,
	                                 ref List<List<SymbolValue>> reelsOrderFreeSpins,
	                                 ref List<List<int>> reelsOrderFreeSpinsWeights,
	                                 ref List<SymbolsGroup> symbolGroups,
	                                 bool use1024Paylines) {

		// Empty input returns false before any output list is cleared.
		if (input.Length == 0) {
			return false;
		}

		// match paylines first
		ParseGroups(input, ref symbolGroups);
		// Paylines failing to parse are only logged inside ParsePaylines and do not change this
		// method's return value.
		ParsePaylines(input, ref payLines, use1024Paylines, GetDefaultPaylinesStr() );
		// Runs after ParseGroups because it needs the group names to tell group sources from
		// single symbols.
		ParsePayouts(input, ref payoutTable, symbolGroups);

		if (reels != null) {
			// match reel information
			string reelRegExMatchString = "reel (?<reel_id>\\d+):\\s+{\\s+(?<symbols>[0-9a-zA-Z*]+(,[0-9a-zA-Z*]+)*)\\s+}";
		
			// Rebuilt from scratch, so a second load replaces, rather than appends to, the reel
			// data.
			reels.Clear();
			reelsOrder.Clear();
			reelsOrderWeights.Clear();

			Regex reelRegEx = new Regex(reelRegExMatchString);
			// Each regex match adds one strip, in text order; the captured reel number is not
			// used.
			MatchCollection reelMatchesInSomeOrder = reelRegEx.Matches(input);
		
			List<string> symbolStrings = new List<string>();
		
			foreach(Match match in reelMatchesInSomeOrder) {
				string symbols = match.Groups["symbols"].Value;
				symbolStrings.Add(symbols);
			}

			// parse out weighting info
			List<Dictionary<SymbolValue, int>> reelDictionaries = new List<Dictionary<SymbolValue, int>>();
			

			// detect of the reel has any multipliers, given by INT*

			foreach(string reelSymbolString in symbolStrings) {
			
				// allocate return value and also reelorder storage
				List<SymbolValue> newSymbolsList = new List<SymbolValue>();
				reelsOrder.Add(newSymbolsList);

				List<int> newSymbolsListWeights = new List<int>();
				reelsOrderWeights.Add(newSymbolsListWeights);

				// create dictionary

				Dictionary<SymbolValue, int> reelDictionary = new Dictionary<SymbolValue, int>();

				// A token is either SYMBOL or WEIGHT*SYMBOL. "3*K" adds K with weight 3, and a
				// plain "K" gets weight 1.
				string[] splits = reelSymbolString.Split(HelperMethods.SPLIT_COMMA, System.StringSplitOptions.RemoveEmptyEntries);
				foreach(string split in splits) {

					string runningSplit = split;
					int weightValue = 1;

					string[] rawValueSplit = split.Split(HelperMethods.SPLIT_STAR, System.StringSplitOptions.RemoveEmptyEntries);
					if(rawValueSplit.Length == 2) {
						runningSplit = rawValueSplit[1];

						// When the weight fails to parse, TryParse leaves weightValue at 0, so the
						// symbol is kept with weight 0.
						if(!int.TryParse(rawValueSplit[0], out weightValue)) {
							FC.Debug.LogErrorFormat("Failed to parse: {0} in {1} ", runningSplit, split);
						}
					}

					SymbolValue insertSymVal = StringToSymbolValue(runningSplit);

					// Repeats on one reel sum their weights. "2*K,A,3*K" gives K 5 and A 1, while
					// the order list keeps K,A,K with weights 2,1,3.
					if(!reelDictionary.ContainsKey(insertSymVal)) {
						reelDictionary.Add(insertSymVal, weightValue);
					}
					else {
						reelDictionary[insertSymVal] += weightValue;
					}

					// order;
					newSymbolsList.Add(insertSymVal);
					newSymbolsListWeights.Add(weightValue);
				}

				reelDictionaries.Add(reelDictionary);
			}

			// invert data
			Dictionary<SymbolValue, int[]> returnReelConfiguration = new Dictionary<SymbolValue, int[]>();
			// Inverts the per-reel totals into one map covering integer symbol values from None
			// through 22. K with reel totals {5,0,2} maps to that array. Symbols with zero total
			// weight are left out.
			for(int i=(int)SymbolValue.None; i<=22; ++i) {
			
				SymbolValue testVal = (SymbolValue)i;
			
				int totalWeightForVal = 0;
			
				int[] weightForVal = new int[reelDictionaries.Count];
			
				for(int j=0; j<reelDictionaries.Count; ++j) {
				
					Dictionary<SymbolValue, int> reelDictionary = reelDictionaries[j];

					if(reelDictionary.ContainsKey(testVal)) {
						totalWeightForVal += reelDictionary[testVal];
						weightForVal[j] = reelDictionary[testVal];
					}
				
				}

				if(totalWeightForVal > 0) {
					returnReelConfiguration.Add(testVal, weightForVal);
				}

			}

			// Only one inverted dictionary is added, covering all reels.
			reels.Add(returnReelConfiguration);
		}

		// Free-spin strips use the same token format but get no inverted weight dictionary.
		if (reelsOrderFreeSpins != null) {
		
			// match reel information
			string reelRegExMatchString = "free_reel (?<reel_id>\\d+):\\s+{\\s+(?<symbols>[0-9a-zA-Z*]+(,[0-9a-zA-Z*]+)*)\\s+}";
		
			reelsOrderFreeSpins.Clear();
			reelsOrderFreeSpinsWeights.Clear();
		
			Regex reelRegEx = new Regex(reelRegExMatchString);
			MatchCollection reelMatchesInSomeOrder = reelRegEx.Matches(input);
		
			List<string> symbolStrings = new List<string>();
		
			foreach(Match match in reelMatchesInSomeOrder) {
				string symbols = match.Groups["symbols"].Value;
				symbolStrings.Add(symbols);
			}
		
			foreach(string reelSymbolString in symbolStrings) {
			
				// allocate return value and also reelorder storage
				List<SymbolValue> newSymbolsList = new List<SymbolValue>();
				reelsOrderFreeSpins.Add(newSymbolsList);

				List<int> newSymbolsListWeights = new List<int>();
				reelsOrderFreeSpinsWeights.Add(newSymbolsListWeights);

				string[] splits = reelSymbolString.Split(HelperMethods.SPLIT_COMMA, System.StringSplitOptions.RemoveEmptyEntries);
				foreach(string split in splits) {

					string runningSplit = split;
					int weightValue = 1;

					string[] rawValueSplit = split.Split(HelperMethods.SPLIT_STAR, System.StringSplitOptions.RemoveEmptyEntries);
					if(rawValueSplit.Length == 2) {
						runningSplit = rawValueSplit[1];
						
						if(!int.TryParse(rawValueSplit[0], out weightValue)) {
							FC.Debug.LogErrorFormat("Failed to parse: {0} in {1} ", runningSplit, split);
						}
					}
					
					SymbolValue insertSymVal = StringToSymbolValue(runningSplit);
					
					// order;
					newSymbolsList.Add(insertSymVal);
					newSymbolsListWeights.Add(weightValue);

				}

			}

			if(reelsOrderFreeSpins.Count > 0) {
				FC.Debug.Log("FREE SPINS REELS CONFIG FOUND");
			}
			else {
				// With no free-spin strips, empty placeholders keep one entry per base reel.
				for(int i=0; i<reelsOrder.Count; ++i) {
					reelsOrderFreeSpins.Add(new List<SymbolValue>());
					reelsOrderFreeSpinsWeights.Add(new List<int>());
				}
			}
		}
		
		return true;
	}


	static bool ParsePayouts(string input, ref PayoutTable payoutTable, List<SymbolsGroup> groups) {
		if (payoutTable == null) {
			return false;
		}

		// Payout numbers are read from the 5-count down: the first number is match5, and the last
		// two are optional. The remaining groups read the detection word and the symbol or group
		// name.
		string payoutRegex = "pay\\s+(?<match5>\\d+),\\s*(?<match4>\\d+),\\s*(?<match3>\\d+),?\\s*(?<match2>\\d+)?,?\\s*(?<match1>\\d+)?\\s+on (?<detection>\\w+) ([0-9_.,]+)\\s*(?<symbol>\\w+)";
		// Clears old entries, so each parse replaces the table.
		payoutTable._payOuts.Clear();
		Regex payOutRegEx = new Regex(payoutRegex);

		MatchCollection payOutMatches = payOutRegEx.Matches(input);
		foreach(Match payOutMatch in payOutMatches) {
			string match5 = payOutMatch.Groups["match5"].Value;
			string match4 = payOutMatch.Groups["match4"].Value;
			string match3 = payOutMatch.Groups["match3"].Value;
			string match2 = payOutMatch.Groups["match2"].Value;
			string match1 = payOutMatch.Groups["match1"].Value;
			string symbol = payOutMatch.Groups["symbol"].Value;
			string detection = payOutMatch.Groups["detection"].Value;
			
			// Reversed so index = count-1. Numbers 100, 50, 10 give {0,0,10,50,100}.
			float[] payouts = new float[5];
			payouts[0] = string.IsNullOrEmpty(match1)? 0: float.Parse(match1);
			payouts[1] = string.IsNullOrEmpty(match2)? 0: float.Parse(match2);
			payouts[2] = float.Parse(match3);
			payouts[3] = float.Parse(match4);
			payouts[4] = float.Parse(match5);
			
			float totalPayoutValue = 0;
			for(int i=0; i<payouts.Length; ++i) {
				totalPayoutValue += payouts[i];
			}
			
			// Entries that pay nothing for any count are not stored.
			if (totalPayoutValue <= 0) {
				continue;
			}

			// Checked before symbol conversion, because an unknown name would otherwise turn into
			// Low7.
			bool isGroup = false;
			for(int i=0; i<groups.Count; ++i) {
				if(groups[i]._name == symbol) {
					isGroup = true;
					break;
				}
			}

			PayoutTable.Entry newEntry = new PayoutTable.Entry();
			payoutTable._payOuts.Add(newEntry);
			newEntry._payouts = payouts;
			if(isGroup) {
				newEntry._source = new PayoutTable.Source(symbol);
			}
			else {
				newEntry._source = new PayoutTable.Source(SlotMachineSpinResolverModel.StringToSymbolValue(symbol));
			}

			// Any detection word other than "any" ends up as OnLeft.
			PayoutTable.DetectionMode detectionModeVal = PayoutTable.DetectionMode.OnLeft;
			// convert values
			switch(detection) {
			case "left":
				detectionModeVal = PayoutTable.DetectionMode.OnLeft;
				break;
			case "any":
				detectionModeVal = PayoutTable.DetectionMode.OnAny;
				break;
			}

			newEntry._detectionMode = detectionModeVal;
		}

		return true;
	}

	static bool ParsePaylines(string input, ref List<int[]> payLines, bool use1024Paylines, string defaultPaylinesStr) {
		if(payLines == null) {
			return false;
		}

		// Line values are 1-based rows in the text and stored zero-based: "2,2,2,2,2" becomes
		// {1,1,1,1,1}.
		string paylineRegExMatchString = "payline line(?<line_num>\\d+)\\s+{\\s+(?<payline>[0-9]+(,[0-9]+)*)\\s+}";
		
		payLines.Clear();
		
		// In ways mode no paylines are read and the list stays empty.
		if(use1024Paylines) {
			FC.Debug.Log("Using Ways To Pay (also incorrectly referred to as 1024 paylines)");
		}
		else {
			int runs = 0;
			
			begin:
			
			Regex payLineRegEx = new Regex(paylineRegExMatchString);
			MatchCollection paylineMatches = payLineRegEx.Matches(input);
			
			foreach(Match paylineMatch in paylineMatches) {
				string payLineString = paylineMatch.Groups["payline"].Value;
				
				string[] paylineSplit = payLineString.Split(HelperMethods.SPLIT_COMMA, System.StringSplitOptions.RemoveEmptyEntries);
				int[] newPayLine = new int[paylineSplit.Length];
				
				for(int i=0; i<paylineSplit.Length; ++i) {
					string splitStr = paylineSplit[i];
					newPayLine[i] = int.Parse(splitStr);
					
					// readable to array
					newPayLine[i] -= 1;
				}
				
				payLines.Add(newPayLine);
			}
			
			// If nothing matched, the default payline text is appended and parsing runs once more;
			// runs limits this to a single retry.
			if(payLines.Count == 0 && runs == 0) {
				input = input + defaultPaylinesStr;
				runs += 1;
				goto begin;
			}
		}
		
		if(!use1024Paylines) {
			FC.Debug.Log("processed " + payLines.Count + " payLines.");
			// Still empty after the retry: logged and false is returned, though _payLines stays
			// empty.
			if(payLines.Count == 0) {
				FC.Debug.LogError("HUGE PROBLEM!  No paylines processed!");
				return false;
			}
		}

		return true;
	}
	
	public static bool ParseGroups(string input, ref List<SymbolsGroup> symbolGroups) {
		if(symbolGroups == null) {
			return false;
		}
		
		symbolGroups.Clear();
		
		// Matches "symbol_group NAME: { S1,S2,... }". Names and symbols use letters, digits or
		// '*'.
		string groupRegEx = "symbol_group (?<group_name>[0-9a-zA-Z*]+):\\s+{\\s+(?<symbols>[0-9a-zA-Z*]+(,[0-9a-zA-Z*]+)*)\\s+}";
		Regex regEx = new Regex(groupRegEx);
		MatchCollection matches = regEx.Matches(input);
		
		foreach(Match match in matches) {
			string groupName = match.Groups["group_name"].Value;
			string symbols = match.Groups["symbols"].Value;
			
			
			SymbolsGroup newSymbolGroup = new SymbolsGroup();
			newSymbolGroup._name = groupName;
			
			string[] symbolSplits = symbols.Split(HelperMethods.SPLIT_COMMA, System.StringSplitOptions.RemoveEmptyEntries);
			foreach(string split in symbolSplits) {
				// Unknown codes become Low7 through StringToSymbolValue, so a typo silently joins
				// that symbol.
				SymbolValue symVal = StringToSymbolValue(split);
				
				newSymbolGroup._symbols.Add(symVal);
			}
			
			if(newSymbolGroup._symbols.Count > 0 && newSymbolGroup._name != string.Empty) {
				symbolGroups.Add(newSymbolGroup);
			}
			else {
				FC.Debug.LogError("Error parsing group");
			}
			
		}

		return true;
	}

	public static SymbolValue StringToSymbolValue (string val) 
	{
		// Matching is exact and case-sensitive after trimming; any string not listed returns Low7,
		// the same as "A".
		val = val.Trim();
		if (val == "E") {
			return SymbolValue.Low1;
		} else 	
		if (val == "N") {
			return SymbolValue.Low2;
		} else 	
		if (val == "T") {
			return SymbolValue.Low3;
		} else 	
		if (val == "J") {
			return SymbolValue.Low4;
		} else 	
		if (val == "Q") {
			return SymbolValue.Low5;
		} else 	
		if (val == "K") {
			return SymbolValue.Low6;
		} else 	
		if (val == "A") {
			return SymbolValue.Low7;
		} else 	
			
		if (val == "SG") {
			return SymbolValue.Mid1;
		} else 	
		if (val == "SF") {
			return SymbolValue.Mid2;
		} else 	
		if (val == "SE") {
			return SymbolValue.Mid3;
		} else 	
		if (val == "SD") {
			return SymbolValue.Mid4;
		} else 	
		if (val == "SC") {
			return SymbolValue.Mid5;
		} else 	
		if (val == "SB") {
			return SymbolValue.Mid6;
		} else 	
		if (val == "SA") {
			return SymbolValue.Mid7;
		} else 	
			
		if (val == "S") {
			return SymbolValue.Hi_Scatter;
		} else 	
		if (val == "W") {
			return SymbolValue.Hi_Wild;
		} else 	
		if (val == "B") {
			return SymbolValue.Hi_Bonus;
		} else 	
		if(val == "ES") {
		   return SymbolValue.Hi_Expanding_Scatter;
		}else
			if(val == "EW") {
				return SymbolValue.Hi_Expanding_Wild;
			}else
				if(val == "BL"){
					// "BL" maps to None, which run and group scoring treat as no symbol.
					return SymbolValue.None;
				}else
				if(val == "SP1"){
					return SymbolValue.Hi_Special1;
				}
				else
				if(val == "SP2"){
					return SymbolValue.Hi_Special2;
				}
				else
					if(val == "S0")
		{
			return SymbolValue.Xp_Star;
		}
	
				
		return SymbolValue.Low7;	 
		
	}
	
	
	/// <summary>
	/// The inverse of StringToSymbolValue for every listed code, so each listed value survives a
	/// round trip; any other value returns "A".
	/// </summary>
	public static string SymbolValueToString(SymbolValue val) {
		
		if (val == SymbolValue.Low1) {
			return "E";
		} else if(val == SymbolValue.Low2) {
			return "N";
		} else if(val == SymbolValue.Low3) {
			return "T";
		} else if(val == SymbolValue.Low4) {
			return "J";
		} else if(val == SymbolValue.Low5) {
			return "Q";
		} else if(val == SymbolValue.Low6) {
			return "K";
		} else if(val == SymbolValue.Low7) {
			return "A";
		} else if(val == SymbolValue.Mid1) {
			return "SG";
		} else if(val == SymbolValue.Mid2) {
			return "SF";
		} else if(val == SymbolValue.Mid3) {
			return "SE";
		} else if(val == SymbolValue.Mid4) {
			return "SD";

		} else if(val == SymbolValue.Mid5) {
			return "SC";
		} else if(val == SymbolValue.Mid6) {
			return "SB";
		} else if(val == SymbolValue.Mid7) {
			return "SA";
		} else if(val == SymbolValue.Hi_Scatter) {
			return "S";
		} else if(val == SymbolValue.Hi_Wild) {
			return "W";
		} else if(val == SymbolValue.Hi_Bonus) {
			return "B";
		}else if(val == SymbolValue.Hi_Expanding_Scatter) {
			return "ES";
		}else if(val == SymbolValue.Hi_Expanding_Wild) {
			return "EW";
		}else if(val == SymbolValue.None) {
			return "BL";
		}else if(val == SymbolValue.Hi_Special1) {
			return "SP1";
		}else if(val == SymbolValue.Hi_Special2) {
			return "SP2";
		}
		
		else if(val == SymbolValue.Xp_Star) {
			return "S0";
		}else{
			return "A";
		}
	}
}
