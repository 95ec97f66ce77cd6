/*
 * Picks and describes the prize of a weighted bonus wheel. LoadData must run first. It fills base
 * prizes per slice and day-based upgrades, and each upgrade replaces a slice's weight and prize
 * once the day count reaches it. InitializeSpin draws a winning slice via CalculateWinningSlice
 * and keeps it in persisted data.
 */
using UnityEngine;
using System.Collections.Generic;
using FeatherSdk;

public class BonusWheel3dModel
{
	public struct PrizeData
	{
		public TreasurePrizeType prizeType;
		public float value;
		public int sliceNum;
		public int upgradeNum;
		public int weight;
	} 
	
	public List< PrizeData > _prizeData;
	public List< PrizeData > _upgradeData;
	public int _numSlices;
	public string _slotMachineType;
	public int _daysPlayed;

	private PersistedData _data;
	private Brain _brain;

	public int _sliceToStop;
	
	public BonusWheel3dModel( int numSlices, BonusWheelModel windowModel, PersistedData data, Brain brain )
	{
		_brain = brain;
		_data = data;
		_numSlices = numSlices;
		_daysPlayed = windowModel._dayNumber;
		windowModel._wheelModel = this;
	}
	
	public void InitializeSpin ()
	{
		// Slices are numbered from 1, so a stored 0 means no result has been drawn yet.
		if (_data.bonusWheelSpinResult == 0)
		{
			_data.bonusWheelSpinResult = CalculateWinningSlice();
		}
		_sliceToStop = _data.bonusWheelSpinResult;
	}
	
	public int CalculateWinningSlice()
	{
		// Base weights are taken by list position, so base prize lines must appear in slice order,
		// and _prizeData needs at least _numSlices entries.
		int[] weights = new int[_numSlices];
		
		for( int i = 0; i < _numSlices; i++ )
		{
			weights[i] = (int)_prizeData[i].weight;		
		}

		for( int i = 0; i < _upgradeData.Count; i++)
		{
			// With 3 days played, a day-2 upgrade for slice 4 replaces that slice's weight and a
			// day-5 upgrade does not. When several upgrades match, later ones overwrite earlier
			// ones.
			if(_daysPlayed >= _upgradeData[i].upgradeNum)
			{
				weights[_upgradeData[i].sliceNum - 1] = (int)_upgradeData[i].weight;
			}
		}
		
		URandom.ShuffleBagCollection<int> bag = new URandom.ShuffleBagCollection<int>(_brain._secureRnd._rand);
		for( int i=0; i<_numSlices; ++i )
		{
			// Bag values are 1-based slice numbers, each added with its slice's weight.
			bag.Add(i+1, weights[i]);
		}

		// Only the last of 25 draws is kept.
		int winningSlice = 0;
		// clean random
		for( int i = 0; i < 25; ++i )
		{ 
			winningSlice = bag.Next();
		} 
		
		FC.Debug.Log(string.Format("Calculated new bonus wheel prize!  Slice to stop: {0} Prize amount: {1}", winningSlice, 
			                           GetPrizeDataForSliceNum(winningSlice).value));

		return winningSlice;
	}
	
	public PrizeData GetPrizeDataForBonusDayNumber ( int dayNum )
	{
		for (int i = 0; i < _upgradeData.Count; i++)
		{
			if(_upgradeData[i].upgradeNum == dayNum)
			{
				return _upgradeData[i];
			}
		}
		
		FC.Debug.Log ("DID NOT FIND ANY PRIZE DATA FOR A BONUS DAY.  THIS IS A PROBLEM!!!");
		
		// When no day matches, the first upgrade entry is returned; an empty list throws.
		return _upgradeData[0];
	}
	
	public PrizeData GetPrizeDataForSliceNum (int sliceNum)
	{
		// Days are scanned from 1 upward, so the earliest unlocked upgrade for the slice wins.
		// Otherwise the base prize at position sliceNum-1 is returned.
		for( int i = 0; i < _daysPlayed; i++)
		{
			for( int j = 0; j < _upgradeData.Count; j++)
			{
				if(_upgradeData[j].upgradeNum == i+1)
				{
					if(_upgradeData[j].sliceNum == sliceNum)
					{
						return _upgradeData[j];
					}
				}
			}
		}
		return _prizeData[sliceNum-1];
	}
	
	public void LoadData ( string prizeData )
	{
		string[] allLines = prizeData.Split(HelperMethods.SPLIT_NEWLINES, System.StringSplitOptions.RemoveEmptyEntries);
		_prizeData = new List<PrizeData>();
		_upgradeData = new List<PrizeData>();
		int lineNum = 0;
		for( int i = 0; i < allLines.Length; i++ )
		{
			// Lines starting with '#' are skipped and do not count toward lineNum.
			if (allLines[i][0] != '#')
			{
				var lineParts = allLines[i].Split(HelperMethods.SPLIT_COMMA_SPACE, System.StringSplitOptions.RemoveEmptyEntries);
				PrizeData newData;

				newData = new PrizeData();

				// The first _numSlices data lines are read as slice, type, value, weight. Later
				// lines are read as upgrade day, slice, type, value, weight.
				if(lineNum < _numSlices)
				{
					newData.sliceNum = int.Parse(lineParts[0]);
					newData.prizeType = getTypeFromString(lineParts[1]);
					newData.value = float.Parse(lineParts[2], System.Globalization.CultureInfo.InvariantCulture);
					newData.weight = int.Parse(lineParts[3]);
					_prizeData.Add (newData);
				}
				else 
				{
					newData.upgradeNum = int.Parse(lineParts[0]);
					newData.sliceNum = int.Parse(lineParts[1]);
					newData.prizeType = getTypeFromString(lineParts[2]);
					newData.value = float.Parse(lineParts[3], System.Globalization.CultureInfo.InvariantCulture);
					newData.weight = int.Parse(lineParts[4]);
					_upgradeData.Add (newData);
				}

				lineNum++;

			}
		}
	}
	
	private TreasurePrizeType getTypeFromString ( string type )
	{
		// Only "coin" maps to a prize type; anything else becomes Error.
		switch (type)
		{
		case "coin":
			return TreasurePrizeType.CoinVariableAmount;
		default:
			return TreasurePrizeType.Error;
		}
	}
}
