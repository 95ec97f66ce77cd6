/*
 * Daily gift collection record holding a collection time and time offset; it is marked not async.
 */
using JsonFx.Json;

public class PersistedDataChangeInfoDailyGift : PersistedDataChangeInfoBase
{
	public System.DateTime _collectionTime;
	public System.TimeSpan _timeOffset;

	public PersistedDataChangeInfoDailyGift()
	{
		_isAsync = false;
	}
}
