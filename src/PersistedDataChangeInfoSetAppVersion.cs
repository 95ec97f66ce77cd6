using UnityEngine;

using com.FenleRex.FromSlotsFw.DataPersistance;

/// <summary>
/// Session record, applied synchronously.
/// </summary>
public class PersistedDataChangeInfoSetAppVersion : PersistedDataChangeInfoBase
{
	public int gameVersion;
	public int clientGameVersion;
	public string deviceId;		//device id
	public int numSessions;
	public int platform;

	public PersistedDataChangeInfoSetAppVersion()
	{
		_isAsync = false;
	}

	public static void Commit( PersistedData pd)
	{
		// Each commit counts one more session and adds the session record to the change log.
		pd.gameVersion = AppVersion.buildDateInt;
		pd.clientGameVersion = 51;
		pd.deviceId = HelperMethods.DeviceId;
		pd.platform = DataPersister.GetPlatform();
		pd.numSessions++;
		PersistedDataChangeManager.instance.AddChange(new PersistedDataChangeInfoSetAppVersion { gameVersion = pd.gameVersion, clientGameVersion = pd.clientGameVersion, deviceId = pd.deviceId, numSessions = pd.numSessions, platform = pd.platform });
	}	
}
