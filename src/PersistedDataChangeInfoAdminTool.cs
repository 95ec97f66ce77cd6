/*
 * Records an admin-tool action and its time, with a key amount or window id that some actions use;
 * it is marked not async.
 */
using JsonFx.Json;

public class PersistedDataChangeInfoAdminTool : PersistedDataChangeInfoBase
{
	public enum Action
	{
		NextTheme,
		IncreaseVipLevel,
		AddKeys,
		ResetKeys,
	}

	public Action _action;
	public System.DateTime _actionTime;

	// For 'AddKeys' action
	public int _keysAmount;

	// For 'ResetKeys' action	
	public int _maxCollectionWindowId;

	public PersistedDataChangeInfoAdminTool()
	{
		_isAsync = false;
	}
}
