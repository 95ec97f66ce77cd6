/*
 * Maps a player level, optionally with a payline count, to a list of bet amounts, and ranks the
 * current machine's amounts. A built-in range table is used until UpdateData swaps in loaded
 * entries. The level lookups scan that table. GetSuggestedBetIndex and GetBetDescription read the
 * amounts already set on the slot machine model.
 */
using UnityEngine;
using CommonFramework;

public static class BetAmountManager
{
	/// <summary>
	/// Ranges are inclusive and are checked in order, so the first entry that covers a level wins.
	/// These entries carry zero paylines.
	/// </summary>
	static BetAmount[] _betAmounts = new BetAmount[]{
		new BetAmount(1,20,new double[] 	{	200d,		500d,		750d,		1000d,		1200d,		1500d,		2000d,		3000d,		4000d,		6000d,		8000d,		10000d }),
		new BetAmount(21,40,new double[] 	{	1000d,		1500d,		2000d,		2500d,		3000d,		4000d,		5000d,		7500d,		10000d,		15000d,		20000d,		25000d,		30000d, 	40000d,		50000d }),
		new BetAmount(41,60,new double[] 	{	1000d,		2000d,		3000d,		5000d,		10000d,		15000d,		20000d,		30000d,		40000d,		50000d,		75000d, 	100000d }),
		new BetAmount(61,9999,new double[] 	{	1000d,		2000d,		3000d,		5000d,		10000d,		20000d,		30000d,		50000d,		75000d,		100000d,	250000d,	750000d,	1000000d,	1500000d,	2000000d, 	5000000d,	7500000d,	10000000d,	100000000d }),
	};

	public static double[] GetBetAmountsForLevel(int level)
	{
		if(_betAmounts==null)
		{
			return null;
		}
		if(_betAmounts.Length==0)
		{
			return null;
		}
		for(int i=0; i<_betAmounts.Length; i++)
		{
			BetAmount betAmt = _betAmounts[i];
			if(level>=betAmt._minLevel && level<=betAmt._maxLevel)
			{
				return betAmt._betAmounts;
			}
		}

		// Level 25 gets the second row. A level that no range covers, such as 0, falls back to the
		// last entry's amounts.
		return _betAmounts[_betAmounts.Length-1]._betAmounts;
	}

	public static double[] GetBetAmountsForLevel(int level, float numPaylines)
	{
		if(_betAmounts==null)
		{
			return null;
		}
		if(_betAmounts.Length==0)
		{
			return null;
		}
		for(int i=0; i<_betAmounts.Length; i++)
		{
			BetAmount betAmt = _betAmounts[i];
			// Payline counts must match exactly, so entries built without a count only match 0.
			// Unlike the other overload, there is no fallback.
			if(betAmt._numPaylines!=numPaylines)
			{
				continue;
			}
			if(level>=betAmt._minLevel && level<=betAmt._maxLevel)
			{
				return betAmt._betAmounts;
			}
		}
		
		FC.Debug.LogError("Bet Amount not found for : "+level+" and numpaylines="+numPaylines);
		return null;
	}

	public static void UpdateData(BetAmount[] betAmounts)
	{
		// Replaces the whole table with the given array, so the built-in rows no longer apply.
		_betAmounts = betAmounts;
	}

	public static int GetSuggestedBetIndex()
	{
		double[] betAmts = SlotMachine.instance._model._betAmounts;
		double balanceInCredits = CreditBalance.instanceTotalCredits._actualCredits * 0.1;
		bool isTotalCreditMaxed = false;
		// The effective target is 5% of actual credits, raised to at least 450.
		balanceInCredits = CreditBalance.instanceTotalCredits._actualCredits * 0.05;
		if(balanceInCredits <= 450d)
		{
			balanceInCredits =  450d;
			isTotalCreditMaxed = true;
		}
		if (betAmts==null || betAmts.Length==0)
		{
			return 0;
		}
		for(int i=betAmts.Length-1; i>=0; i--)
		{
			double betAmt = betAmts[i];
			if(balanceInCredits>=betAmt)
			{
				return i;
			}
			// This applies only when the floor was used, and it rounds up to the first amount
			// above 450. With 200, 500, 750 and so on, index 1 (500) is returned because 450
			// exceeds 200.
			if(isTotalCreditMaxed && i>0 && balanceInCredits> betAmts[i-1])
			{	
				return i;
			}
		}

		// Reached when even the smallest amount is above the target, for example a target of 600
		// against amounts that start at 1000.
		return 0;
	}

	public static string GetBetDescription(double betAmt)
	{
		if(SlotMachine.instance==null || SlotMachine.instance._model==null || SlotMachine.instance._model._betAmounts==null)
		{
			FC.Debug.LogError("BetAmounts.GetBetDescription: something is null!");
			return null;
		}
		double[] betAmounts = SlotMachine.instance._model._betAmounts;
		int betAmountLength = betAmounts.Length;
		if(betAmountLength==0)
		{
			FC.Debug.LogError("BetAmounts.GetBetDescription: 0 bet amounts. This should not happen!");
			return null;
		}

		// The match is exact, so only values taken from the same array get "min" or "max"; any
		// other value gives null.
		if(betAmt== betAmounts[0])
		{
			return "min";
		}
		if(betAmt == betAmounts[betAmountLength-1])
		{
			return "max";
		}

		return null;
	}
}

public class BetAmount
{
	public int _minLevel;
	public int _maxLevel;
	public double[] _betAmounts;
	public bool _dependsOnPaylinesCount;
	public float _numPaylines;

	public BetAmount()
	{
	}
	public BetAmount(int minLevel, int maxLevel, double[] betAmounts)
	{
		_minLevel = minLevel;
		_maxLevel = maxLevel;
		_betAmounts = betAmounts;
		_dependsOnPaylinesCount = false;
		_numPaylines = 0;
	}
	public BetAmount(int minLevel, int maxLevel, double[] betAmounts, float numPaylines)
	{
		_minLevel = minLevel;
		_maxLevel = maxLevel;
		_betAmounts = betAmounts;
		_dependsOnPaylinesCount = true;
		_numPaylines = numPaylines;
	}

}
