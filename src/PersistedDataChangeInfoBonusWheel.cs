/*
 * Records a bonus wheel spin: boost type, slice count, spin time, time offset and Facebook stats;
 * it is marked not async. AdvanceOneDay stores a true flag under a fixed key in the Brain's
 * generic key-value collection, and RecetAdvance removes that key again.
 */
using System.Collections.Generic;
using Com.JalteRio.DataPersistence;
using JsonFx.Json;
using UnityEngine;

public class PersistedDataChangeInfoBonusWheel : PersistedDataChangeInfoBase
{
	private const string ADVANCE_ONE_DAY_KEY = "bonus_wheel_advanced_day";
	public TreasurePrizeType _boostType;
	public int _numSlices;
	public System.DateTime _spinningTime;
	public System.TimeSpan _timeOffset;

	// used to track Facebook stats
	public bool _fbLoggedIn;
	public int _numFriends;

	public PersistedDataChangeInfoBonusWheel()
	{
		_isAsync = false;
	}

	public static void AdvanceOneDay(Brain brain)
	{
		brain.GetGenericKeyValueCollection().Set<bool>(ADVANCE_ONE_DAY_KEY, true);
	}

	public static void RecetAdvance(Brain brain)
	{
		brain.GetGenericKeyValueCollection().Remove(ADVANCE_ONE_DAY_KEY);
	}
}
