/*
 * Change record holding a tracking objective id, with one named objective constant; it is marked
 * not async.
 */
using Com.JalteRio.DataPersistence;
using JsonFx.Json;

public class PersistedDataChangeInfoTrackingObjective : PersistedDataChangeInfoBase
{
	public const int TRACKING_OBJECTIVE_FACEBOOK_CONNECTED = 700;

	public int objective;

	public PersistedDataChangeInfoTrackingObjective()
	{
		_isAsync = false;
	}
}
