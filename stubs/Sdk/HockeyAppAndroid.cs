// Stand-in for the HockeyApp crash-reporting plug-in for Android, headless and offline: the
// component registers itself as _instance on Awake, and the crash manager only logs.
using UnityEngine;

public class HockeyAppAndroid : MonoBehaviour
{
	public static HockeyAppAndroid _instance;

	private void Awake()
	{
		_instance = this;
	}

	public void StartCrashManager(string appID)
	{
		Debug.Log("HockeyAppAndroid.StartCrashManager (offline: no crash reports sent)");
	}
}
