using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class LobbyTests
{
	private static UITile Tile(string theme)
	{
		return UILobby.instance._tiles.OfType<UITile>().First(t => t._theme == theme);
	}

	private static void Click(string theme)
	{
		Tile(theme).OnPointerClick(new PointerEventData(null));
	}

	private static bool InMachine(string theme)
	{
		return UiManager.instance._state == UiState.SlotMachine && SlotMachine.instance._loaded && SlotMachine.instance._themeConfig._id == theme;
	}

	[Fact]
	public void ATileDownloadsItsMachineOnceEntersItAndEscapeReturnsToTheLobby()
	{
		GameBoot.Start();
		GameBoot.Until(() => TuningDataManager.instance._tuningDataDownloaded, 10f);
		Assert.Equal(GameSettings.instance._themes.Select(t => t._id).OrderBy(t => t), UILobby.instance._tiles.OfType<UITile>().Select(t => t._theme).OrderBy(t => t));
		Assert.All(UILobby.instance._tiles, t => Assert.False(t._isLocked));

		Click("Zeus");
		Assert.True(Tile("Zeus")._waitingForDownload);
		GameBoot.Until(() => InMachine("Zeus"), 30f);
		Assert.Equal(20, SlotMachine.instance._model._spinResolver._payLines.Count);
		GameBoot.Frames(2f);

		EngineHost.PressKey(KeyCode.Escape);
		GameBoot.Until(() => UiManager.instance._state == UiState.Lobby && !UiManager.instance._inStateTransition, 10f);

		// The second visit takes the copy cached on disk: no download is waited for.
		Click("Zeus");
		Assert.False(Tile("Zeus")._waitingForDownload);
		GameBoot.Until(() => InMachine("Zeus"), 10f);
	}

	[Fact]
	public void ALockedMachineOpensOnlyWhenItsKeysArePaid()
	{
		GameBoot.Start();
		GameBoot.Until(() => TuningDataManager.instance._tuningDataDownloaded, 10f);
		KeyManager keys = Brain.instance._keyManager;
		DataPersister.instance._data.unlockedMachines.Remove("Zeus");
		UILobby.instance.ResetLockedStatus();
		Assert.True(Tile("Zeus")._lockObject.activeSelf);

		Click("Zeus");
		GameBoot.Frames(4f);
		Assert.Equal(UiState.Lobby, UiManager.instance._state);

		Assert.False(keys.PayAndUnlockTheme("Zeus"));
		Assert.Equal(1, keys._keys);
		Assert.True(Tile("Zeus")._isLocked);

		keys.SetKeys(7);
		Assert.True(keys.PayAndUnlockTheme("Zeus"));
		Assert.Equal(7 - 5, keys._keys);
		Assert.False(Tile("Zeus")._lockObject.activeSelf);
		Click("Zeus");
		GameBoot.Until(() => InMachine("Zeus"), 30f);
	}
}
