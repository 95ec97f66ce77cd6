using UnityEngine;
using JsonFx.Json;
using GameSpecific;
using CommonFramework;

public class ForcedWin
{
	public ForcedWinType _type;
	public int _objectiveCount;
	public int _maxSpins;
	public int _spinsSinceWin;

	public ForcedWin()
	{
	}
	public ForcedWin(int type, int objectiveCount, int maxSpins, int spinsSinceWin)
	{
		// conversion is needed because type is an enum by another name,
		// all enum values are represented as powers of two
		if (type > 0)
			type = Mathf.RoundToInt(Mathf.Pow(2, type-1));
		
		// For example, type 3 becomes 4 (2^2). Zero and negatives pass through unchanged.
		_type = (ForcedWinType)type;
		_objectiveCount = objectiveCount;
		_maxSpins = maxSpins;
		_spinsSinceWin = spinsSinceWin;
	}

	public bool AddSpin()
	{
		++_spinsSinceWin;

		FC.Debug.Log("ForcedWin: type(" + _type + ") spins(" + _spinsSinceWin + ") MaxSpin: " + _maxSpins);
		// Returns true once the spin count reaches the maximum. The counter is not reset here.
		return _spinsSinceWin >= _maxSpins;
	}

	public bool IsActiveForObjectiveCount(int objectiveCount)
	{
		return objectiveCount < _objectiveCount;
	}

	public override string ToString()
	{
		return JsonWriter.Serialize(this);
    }
}
