/*
 * Change record holding the number of friends invited; it is marked not async.
 */
using JsonFx.Json;

public class PersistedDataChangeInfoFacebookInvite : PersistedDataChangeInfoBase
{
	public int friendsInvited;

	public PersistedDataChangeInfoFacebookInvite()
	{
		_isAsync = false;
	}
}
