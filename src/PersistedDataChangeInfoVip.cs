/*
 * VIP change record holding a decay, point grant or shutdown action and its time, plus a
 * claimed-grant key; it is marked not async.
 */
using JsonFx.Json;

public class PersistedDataChangeInfoVip : PersistedDataChangeInfoBase
{
	public enum Action
	{
		Decay,
		GrantPoints,
		ShutDownAllThemesUnlocked
	}

	public const string VIP_POINT_GRANT_CLAIMED_KEY = "vip_point_grant_claimed";

	public Action _action;

	public System.DateTime _actionTime;

	public PersistedDataChangeInfoVip()
	{
		_isAsync = false;
	}
}
