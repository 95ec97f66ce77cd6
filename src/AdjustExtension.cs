/*
 * Reads two Android device identifiers through Unity's Java bridge, and each read of a property
 * fetches the current activity from UnityPlayer again. Both properties catch any exception from
 * the bridge and return null instead, so callers get null off-device or when the lookup fails.
 */
using UnityEngine;

public static class AdjustExtension
{
	public static string AdvertisingId {
		get {
			try
			{
				AndroidJavaClass activity = new AndroidJavaClass( "com.unity3d.player.UnityPlayer" );
				AndroidJavaObject currentActivity = activity.GetStatic<AndroidJavaObject>("currentActivity");
				AndroidJavaClass client = new AndroidJavaClass( "com.google.android.gms.ads.identifier.AdvertisingIdClient" );
				// getAdvertisingIdInfo is called with the current activity as its context
				// argument.
				AndroidJavaObject adInfo = client.CallStatic<AndroidJavaObject>("getAdvertisingIdInfo", currentActivity);
				return adInfo.Call<string>("getId").ToString();
			}
			catch
			{
				return null;
			}
		}
	}

	public static string AndroidId {
		get {
			try
			{			
				AndroidJavaClass activity = new AndroidJavaClass( "com.unity3d.player.UnityPlayer" );
				AndroidJavaObject currentActivity = activity.GetStatic<AndroidJavaObject>("currentActivity");
				AndroidJavaObject contentResolver = currentActivity.Call<AndroidJavaObject> ("getContentResolver");
				AndroidJavaObject secure = new AndroidJavaObject ("android.provider.Settings$Secure");
				return secure.CallStatic<string> ("getString", contentResolver, "android_id");
			}
			catch
			{
				return null;
			}
		}
	}
}
