/*
 * Level-up change record carrying tournament data, plus a key for a pending collection item; it is
 * marked not async.
 */
using JsonFx.Json;
using UnityEngine;

public class PersistedDataChangeInfoLevelUp : PersistedDataChangeInfoBase
{
	public const string KEY_PENDING_COLLECTION_ITEM = "pdcv_levelup_pending_collection_item";
	public Tournament _tournamentData;

	public PersistedDataChangeInfoLevelUp()
	{
		_isAsync = false;
	}
}
