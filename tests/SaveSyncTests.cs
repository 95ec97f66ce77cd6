using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class SaveSyncTests
{
	/// <summary>
	/// Returns an empty string until the server has written a file for this guid, so a Contains
	/// check inside GameBoot.Until just stays false instead of throwing.
	/// </summary>
	internal static string ServerChanges(string guid)
	{
		string file = Path.Combine(Environment.GetEnvironmentVariable("GAME_SERVER_DATA"), "changes", guid + ".json");
		return File.Exists(file) ? File.ReadAllText(file) : "";
	}

	/// <summary>
	/// Opens the options screen and flips the music toggle, waiting one frame after the screen
	/// exists before clicking.
	/// </summary>
	private static void ToggleMusic()
	{
		UiManager.instance.OptionsButtonPressed();
		GameBoot.Until(() => OptionsScreen.instance != null, 5f);
		GameBoot.Frames(1f);
		OptionsScreen.instance._musicToggle.OnClick();
	}

	[Fact]
	public void SessionAndOptionChangesAreVerifiedByTheServer()
	{
		GameBoot.Start();
		PersistedData pd = DataPersister.instance._data;
		// numChanges reaching 1 marks the first change set after boot, which the server records as
		// the app-version change.
		GameBoot.Until(() => pd.numChanges == 1, 10f);
		Assert.Contains("PersistedDataChangeInfoSetAppVersion", ServerChanges(pd.guid));

		ToggleMusic();
		DataPersister.instance.SaveData();
		GameBoot.Until(() => pd.numChanges == 2, 10f);
		Assert.False(pd.music);
		// Line index 1 is the second change set; the option values sit in it as escaped JSON,
		// hence the backslash-quote pattern.
		Assert.Contains("\\\"_music\\\":false", ServerChanges(pd.guid).Split('\n')[1]);
	}

	[Fact]
	public void ChangeSetsStillQueuedAtQuitAreSentByTheNextStart()
	{
		// A fresh temp folder keeps this save apart from other tests, and the returned device id
		// lets the restart reuse it.
		string folder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		string device = GameBoot.Start(null, folder);
		PersistedData pd = DataPersister.instance._data;
		GameBoot.Until(() => pd.numChanges == 1, 10f);
		// two sets queued, the second at quit, before the server answers either
		ToggleMusic();
		// The first set is committed now, while the second toggle is only saved, so it is still
		// queued when the game restarts.
		PersistedDataChangeManager.instance.CommitAndVerifyChanges();
		OptionsScreen.instance._musicToggle.OnClick();
		DataPersister.instance.SaveData();

		GameBoot.Start(device, folder);
		pd = DataPersister.instance._data;
		// Three sets counted after the restart means the boot set plus both option sets, and the
		// server file must hold two ModifyOptions lines.
		GameBoot.Until(() => pd.numChanges == 3, 20f);
		Assert.Equal(2, ServerChanges(pd.guid).Split('\n').Count(l => l.Contains("PersistedDataChangeInfoModifyOptions")));
	}

	[Fact]
	public void ChangeSetWhoseChecksumTheServerRefusesBringsTheServerSaveBack()
	{
		GameBoot.Start();
		GameBoot.Until(() => DataPersister.instance._data.numChanges == 1, 10f);
		GameBoot.Frames(1f);
		double coins = DataPersister.instance._data.numCoins;
		Brain.instance._tuningData.strictPdcv = true;
		// Coins are changed directly with strictPdcv on; the test expects the next commit to be
		// refused and the coin count restored to its earlier value.
		DataPersister.instance._data.numCoins = 99999999;

		ToggleMusic();
		PersistedDataChangeManager.instance.CommitAndVerifyChanges();
		GameBoot.Until(() => DataPersister.instance._data.numCoins == coins, 15f);
	}

	[Fact]
	public void ARefusedChangeSetInFreeSpinsBringsTheServerSaveBackOnceTheyAreOver()
	{
		SpinTests.EnterMachine();
		GameBoot.Until(() => DataPersister.instance._data.numChanges == 1, 10f);
		double coins = DataPersister.instance._data.numCoins;
		Brain.instance._tuningData.strictPdcv = true;
		DataPersister.instance._data.numCoins = 99999999;
		SlotMachine.instance._model._numFreeSpins = 1;

		ToggleMusic();
		PersistedDataChangeManager.instance.CommitAndVerifyChanges();
		// With one free spin left, the player stays in the machine; the restore is expected only
		// after free spins reach zero.
		GameBoot.Frames(6f);
		Assert.Equal(UiState.SlotMachine, UiManager.instance._state);
		SlotMachine.instance._model._numFreeSpins = 0;
		GameBoot.Until(() => DataPersister.instance._data.numCoins == coins, 15f);
	}

	[Fact]
	public void SaveOfThisGuidFromAnotherDeviceAsksWhichDeviceKeepsIt()
	{
		GameBoot.Start("first-device-" + Guid.NewGuid().ToString("N"));
		GameBoot.Until(() => DataPersister.instance._data.numChanges == 1, 10f);
		string guid = DataPersister.instance._data.guid;
		string copy = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(copy);
		File.Copy(Path.Combine(Application.persistentDataPath, "player-data.json"), Path.Combine(copy, "player-data.json"));

		// Same save file, different device id: the second start carries the first device's guid.
		string second = GameBoot.Start("second-device-" + Guid.NewGuid().ToString("N"), copy);
		PersistedData pd = DataPersister.instance._data;
		ulong changes = pd.numChanges;
		Assert.Equal(guid, pd.guid);
		GameBoot.Until(() => DeviceGuidConflictDialog.instance != null, 10f);
		// The API stays locked while the conflict dialog is open; clicking the first button found
		// in it unlocks it and makes the server map the guid to the second device.
		Assert.True(RemoteSaves.instance._ApiLocked);
		DeviceGuidConflictDialog.instance.GetComponentInChildren<tk2dButton>().SimulateClick();
		GameBoot.Until(() => !RemoteSaves.instance._ApiLocked, 10f);
		Assert.Contains(guid + "\":{\"device\":\"" + second, File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("GAME_SERVER_DATA"), "guids.json")));
		GameBoot.Until(() => pd.numChanges > changes, 90f);
	}

	[Fact]
	public void OlderSaveIsMigratedOnce()
	{
		string folder = Path.Combine(Path.GetTempPath(), "save-tests-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		File.WriteAllText(Path.Combine(folder, "player-data.json"), "{\"guid\":\"old-" + Guid.NewGuid().ToString("N") + "\",\"numCoins\":5,\"unlockedMachines\":[\"0\",\"1\"],\"lastDayPlayed\":\"2026-01-10T00:00:00Z\"}");

		string device = GameBoot.Start(null, folder);
		// Ordinal ordering gives a culture-independent order for comparing the migrated machine
		// list.
		Assert.Equal(new[] { "Zeus", "piratescove" }, DataPersister.instance._data.unlockedMachines.OrderBy(t => t, StringComparer.Ordinal).ToArray());
		Assert.Equal(new DateTime(2026, 1, 9), DataPersister.instance._data.lastDayPlayed.Date);
		DataPersister.instance.SaveData();

		// Saving and restarting must not migrate again: the machine list and the stored day stay
		// as the first start left them.
		GameBoot.Start(device, folder);
		Assert.Equal(2, DataPersister.instance._data.unlockedMachines.Count);
		Assert.Equal(new DateTime(2026, 1, 9), DataPersister.instance._data.lastDayPlayed.Date);
	}
}
