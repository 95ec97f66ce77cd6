/*
 * Change record holding the inputs of a timed bonus chest collection; its constructor marks it
 * non-asynchronous.
 */
using System;

using com.FenleRex.FromSlotsFw.DataPersistance;

public class PersistedDataChangeInfoCollectTimedBonusChest : PersistedDataChangeInfoBase
{
	public int numFriends;
	public bool fbLoggedIn;
	public System.DateTime collectionTime;
	public int collectionItems;
	public float bonusAmount;
	public PersistedDataChangeInfoCollectTimedBonusChest()
	{
		_isAsync = false;
	}
}
