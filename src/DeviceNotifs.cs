/// <summary>
/// Push notification registration. The device push service gives a token once registered; this
/// build has no push service, so registering is recorded and the token stays unset.
/// </summary>
public static class DeviceNotifs
{
	public static string _pushToken;

	private static bool _registered;

	public static void RegisterForPushNotifications()
	{
		if (_registered)
		{
			return;
		}
		_registered = true;
		FC.Debug.Log("DeviceNotifs.RegisterForPushNotifications: no push service on this platform, no token.");
	}
}
