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
		// Each commit counts one more session.
		pd.gameVersion = AppVersion.buildDateInt;
		pd.clientGameVersion = 51;
		pd.deviceId = HelperMethods.DeviceId;
		pd.platform = DataPersister.GetPlatform();
		pd.numSessions++;
	}	
}
