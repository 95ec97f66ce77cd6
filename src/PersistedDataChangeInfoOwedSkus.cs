/*
 * Change record that adds or removes one owed sku; it is marked not async.
 */
using JsonFx.Json;

public class PersistedDataChangeInfoOwedSkus : PersistedDataChangeInfoBase
{
	public enum Action
	{
		Add,
		Remove
	}

	public string _sku;
	public Action _action;

	public PersistedDataChangeInfoOwedSkus()
	{
		_isAsync = false;
	}
}
