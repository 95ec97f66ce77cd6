/*
 * Base for persisted data change records: result codes, an async flag, a change id, user data and
 * a PrepareChange hook that does nothing here.
 */
using JsonFx.Json;

public class PersistedDataChangeInfoBase
{
	public const int RESULT_UNSET = -5;
	public const int RESULT_OOS = -4;
	public const int RESULT_RETRY = -3;
	public const int RESULT_SUCCESS = 0;
	public bool _isAsync;
	
	public ulong _cid;
	public string _userData;

	public virtual void PrepareChange() {}
}
