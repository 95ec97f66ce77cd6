/*
 * Checks that a new player's save survives a restart, read back from the same local folder or,
 * with the local save gone, restored from the server once its dialog is accepted.
 */
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SaveTests
{
	[Fact]
	public void NewPlayerIsSavedAndReadBackByTheNextStart()
	{
		string device = GameBoot.Start();
		string folder = Application.persistentDataPath;
		PersistedData first = DataPersister.instance._data;
		GameBoot.Until(() => first.guid != null, 10f);
		first.numCoins += 1234;
		DataPersister.instance.SaveData();

		GameBoot.Start(device, folder);
		PersistedData second = DataPersister.instance._data;
		Assert.NotSame(first, second);
		Assert.Equal(first.guid, second.guid);
		Assert.Equal(first.numCoins, second.numCoins);
		Assert.Equal(first.unlockedMachines, second.unlockedMachines);
	}

	[Fact]
	public void SaveComesBackFromTheServerWhenTheLocalOneIsGone()
	{
		string device = GameBoot.Start();
		PersistedData played = DataPersister.instance._data;
		played.numCoins = 4321;
		DataPersister.instance.SaveData();
		GameBoot.Frames(1f);

		// Same device but a new, empty save folder: only the server has the save.
		GameBoot.Start(device);
		GameBoot.Until(() => DataPersister.instance._data.guid != null, 5f);
		Assert.Equal(played.guid, DataPersister.instance._data.guid);
		GameBoot.Until(() => DownloadingAndErrorDialog.instanceSave != null && DownloadingAndErrorDialog.instanceSave._onOneButtonPressed != null, 20f);
		DownloadingAndErrorDialog.instanceSave.GetComponentInChildren<tk2dButton>().SimulateClick();
		GameBoot.Until(() => DataPersister.instance._data.numCoins == 4321, 10f);
	}
}
