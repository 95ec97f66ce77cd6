/*
 * Scores a payline by its first run of three or more equal paying symbols, and resolves wilds by
 * trying the nearest non-wild symbol on each side of every wild. HandleWilds gathers those
 * candidates and maps each wild to its slot. ProcessWilds then recurses one wild per level,
 * writing candidates into the shared symbols array and keeping the highest payout from
 * GetPayoutForPayline.
 */
using System.Collections.Generic;
using UnityEngine;

public class SlotMachineSpinResolverAnywhereMatchingModel : SlotMachineSpinResolverModel
{
    #region Constructor
    public SlotMachineSpinResolverAnywhereMatchingModel(Brain brain) : base(brain)
    {
    }
    #endregion


	#region Protected Functions
    protected override PaylineResult HandleWilds(SymbolValue[] symbols, int wildsCount)
    {
        // Holds one candidate list per wild, in left-to-right order. Each list has up to two
        // entries, the nearest non-wild symbol on the left and then on the right, skipping
        // adjacent wilds. For A,W,W,B,C both wilds get A and B.
        List<List<SymbolValue>> wildValues = new List<List<SymbolValue>>();
        // Maps a wild's position in wildValues to its slot in symbols; in the A,W,W,B,C example
        // that is 0→1 and 1→2.
        Dictionary<int, int> wildValuesIndexToPositionMap = new Dictionary<int, int>();

        int wildValuesIndex = 0;
        for (int i = 0; i < symbols.Length; i++)
        {
            if (symbols[i] == SymbolValue.Hi_Wild)
            {
                wildValues.Add(new List<SymbolValue>());
                wildValuesIndexToPositionMap.Add(wildValuesIndex, i);

                // add value from left of wild only if value != wild
                for (int j = i - 1; j >= 0; j--)
                {
                    if (symbols[j] != SymbolValue.Hi_Wild)
                    {
                        wildValues[wildValuesIndex].Add(symbols[j]);
                        break;  // stop seeking for other wild symbols
                    }
                }

                // add value from right of wild only if value != wild
                for (int j = i + 1; j < symbols.Length; j++)
                {
                    if (symbols[j] != SymbolValue.Hi_Wild)
                    {
                        wildValues[wildValuesIndex].Add(symbols[j]);
                        break;  // stop seeking for other wild symbols
                    }
                }

                wildValuesIndex++;
            }
        }

        // Starts the search at the first wild. Wild slots in symbols are overwritten in place.
        return ProcessWilds(wildValues, wildValuesIndexToPositionMap, 0, symbols);
    }


    /// <summary>
    /// Fixes each candidate for the current wild, scores the line, then recurses into the next
    /// wild, so every combination is scored. At outer levels, later wild slots still hold the last
    /// value written, or the wild itself on the first pass.
    /// </summary>
    private PaylineResult ProcessWilds(List<List<SymbolValue>> wildValues, Dictionary<int, int> wildValuesIndexToPositionMap, int currentWildValuesIndex, SymbolValue[] symbols)
    {
        PaylineResult selectedPaylineResult = null;
        float selectedPaylineResultCredits = 0;
        
        // use all values to get best payout
        for (int i = 0; i < wildValues[currentWildValuesIndex].Count; i++)
        {
            // set payline wild
            symbols[wildValuesIndexToPositionMap[currentWildValuesIndex]] = wildValues[currentWildValuesIndex][i];

            // get payout
            PaylineResult wildPaylineResult = GetPayoutForPayline(symbols);

            // The first candidate is always taken, even at zero payout. Later ones replace it only
            // when strictly higher, so ties keep the earlier candidate.
            if (selectedPaylineResult == null || wildPaylineResult._payOut > selectedPaylineResultCredits)
            {
                selectedPaylineResultCredits = wildPaylineResult._payOut;
                selectedPaylineResult = wildPaylineResult;
            }

            if (currentWildValuesIndex + 1 < wildValues.Count)
            {
                wildPaylineResult = ProcessWilds(wildValues, wildValuesIndexToPositionMap, currentWildValuesIndex + 1, symbols);

                if (wildPaylineResult._payOut > selectedPaylineResultCredits)
                {
                    selectedPaylineResultCredits = wildPaylineResult._payOut;
                    selectedPaylineResult = wildPaylineResult;
                }
            }
        }


        return selectedPaylineResult;
    }


    /// <summary>
    /// Returns the first run, from left to right, of three or more equal symbols that are in
    /// _symbolsForMatchInARow and are not Scatter. Any later runs are never examined.
    /// </summary>
    protected override PaylineResult GetPayoutForPayline(SymbolValue[] symbols)
    {
        SymbolValue selectedSymbol = symbols[0];
        int symbolsInARow = 1;

        for (int i = 1; i < symbols.Length; i++)
        {
            // if current symbol = selected symbol and is paying, increment count, else break and check if count >= 3
            if( symbols[i] == selectedSymbol &&
                _symbolsForMatchInARow.Contains(symbols[i]) && 
                symbols[i] != SymbolValue.Scatter)
            {
                symbolsInARow++;
            }
            else
            {
                // The run ended just before slot i, so it began at i - symbolsInARow. For
                // A,B,B,B,C the run ends at i=4 with a count of 3, so it starts at 1.
                if (symbolsInARow >= 3)
                {
                    return new PaylineResult(_slotMachineModel, PaylineResultMatchType.InARow, symbolsInARow, false, selectedSymbol, string.Empty, (i - symbolsInARow), 1, 1);
                }
                else
                {
                    symbolsInARow = 1;
                    selectedSymbol = symbols[i];
                }
            }
        }

        // Covers a run that reaches the last slot; for A,B,C,C,C the start is 5 - 3 = 2.
        if (symbolsInARow >= 3)
        {
            return new PaylineResult(_slotMachineModel, PaylineResultMatchType.InARow, symbolsInARow, false, selectedSymbol, string.Empty,  (symbols.Length - symbolsInARow), 1, 1);
        }
        else
        {
            return new PaylineResult();
        }
    }
	#endregion
}
