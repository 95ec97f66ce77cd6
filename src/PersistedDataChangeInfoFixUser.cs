/*
 * Change record naming one user repair action, with a sku prefix used by one of them; it is marked
 * not async.
 */
using JsonFx.Json;

public class PersistedDataChangeInfoFixUser : PersistedDataChangeInfoBase
{
	public enum Action
	{
		RemovePurchasedSkuPrefixes,
		FixUserCollections,
		ResetFreeSpins,
	}

	public Action _action;

	// For RemovePurchasedSkuPrefixes
	public string _sku_prefix;

	public PersistedDataChangeInfoFixUser()
	{
		_isAsync = false;
	}
}
