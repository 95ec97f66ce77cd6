using UnityEngine;

/// <summary>
/// Sits beside the Brain and follows the application's pause and quit: saves the player when the
/// app goes to the background or quits, and tells downloads when the app is quitting.
/// </summary>
public class BrainForPausing : MonoBehaviour
{
	public static BrainForPausing instance;
	public static bool _appIsQuitting;

	private bool _afterLoaded;

	void Awake()
	{
		instance = this;
	}

	/// <summary>
	/// Called once the game is fully loaded; saving on pause only starts from then on.
	/// </summary>
	public void AfterLoaded()
	{
		_afterLoaded = true;
	}

	void OnApplicationPause(bool paused)
	{
		if (paused && _afterLoaded && DataPersister.instance != null)
		{
			DataPersister.instance.SaveData(true);
		}
	}

	void OnApplicationQuit()
	{
		_appIsQuitting = true;
		if (_afterLoaded && DataPersister.instance != null)
		{
			DataPersister.instance.SaveData(true);
		}
	}
}
