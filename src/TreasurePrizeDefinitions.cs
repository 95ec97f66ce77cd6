using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The prize prefabs, one per prize type; LoadPrizes indexes them and makes this the shared
/// instance.
/// </summary>
public class TreasurePrizeDefinitions : MonoBehaviour
{
	public static TreasurePrizeDefinitions instance;

	public TreasurePrize[] _prizes;

	public Dictionary<TreasurePrizeType, TreasurePrize> _prizeDict = new Dictionary<TreasurePrizeType, TreasurePrize>();

	public void LoadPrizes()
	{
		instance = this;
		_prizeDict.Clear();
		if (_prizes == null)
		{
			return;
		}
		for (int i = 0; i < _prizes.Length; i++)
		{
			if (_prizes[i] != null)
			{
				_prizeDict[_prizes[i]._type] = _prizes[i];
			}
		}
	}
}
