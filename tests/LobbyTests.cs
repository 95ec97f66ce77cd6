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

	// A locked tile's click opens the key window; the player reads it before pressing.
	private static void OpenKeyWindow(string theme)
	{
		Click(theme);
		GameBoot.Until(() => UiManager.instance._currentFullScreenWindow is KeyManagerWindow, 5f);
		GameBoot.Frames(1f);
	}

	private static bool InMachine(string theme)
	{
		return UiManager.instance._state == UiState.SlotMachine && SlotMachine.instance._loaded && SlotMachine.instance._themeConfig._id == theme;
	}

	[Fact]
	public void ATileDownloadsItsMachineOnceEntersItAndEscapeReturnsToTheLobby()
	{
		GameBoot.Start();
		DataPersister.instance._data.lastDayPlayed = System.DateTime.Now; // spun the wheel today
		GameBoot.Until(() => TuningDataManager.instance._tuningDataDownloaded, 10f);
		Assert.Equal(GameSettings.instance._themes.Select(t => t._id).OrderBy(t => t), UILobby.instance._tiles.OfType<UITile>().Select(t => t._theme).OrderBy(t => t));
		Assert.All(UILobby.instance._tiles, t => Assert.False(t._isLocked));

		Click("Zeus");
		Assert.True(Tile("Zeus")._waitingForDownload);
		GameBoot.Until(() => InMachine("Zeus"), 30f);
		Assert.Equal(20, SlotMachine.instance._model._spinResolver._payLines.Count);
		GameBoot.Frames(2f);
		EngineHost.PressKey(KeyCode.Escape); // closes Zeus's tournament bet offer
		GameBoot.Frames(1f);

		EngineHost.PressKey(KeyCode.Escape);
		GameBoot.Until(() => UiManager.instance._state == UiState.Lobby && !UiManager.instance._inStateTransition, 10f);

		// The second visit takes the downloaded copy: no download is waited for.
		Click("Zeus");
		Assert.False(Tile("Zeus")._waitingForDownload);
		GameBoot.Until(() => InMachine("Zeus"), 10f);
	}

	[Fact]
	public void ALockedMachineOpensOnlyWhenItsKeysArePaid()
	{
		GameBoot.Start();
		DataPersister.instance._data.lastDayPlayed = System.DateTime.Now; // spun the wheel today
		GameBoot.Until(() => TuningDataManager.instance._tuningDataDownloaded, 10f);
		KeyManager keys = Brain.instance._keyManager;
		DataPersister.instance._data.unlockedMachines.Remove("Zeus");
		UILobby.instance.ResetLockedStatus();
		Assert.True(Tile("Zeus")._lockObject.activeSelf);

		// Four keys, five needed (an unlock below the initial themes' count costs 5): the key window
		// says so and paying is refused; the machine stays shut.
		keys.SetKeys(4);
		OpenKeyWindow("Zeus");
		Assert.Equal("Requires 5 keys", KeyManagerWindow.instance._lockedTitle.text);
		Assert.False(keys.PayAndUnlockTheme("Zeus"));
		Assert.Equal(4, keys._keys);
		EngineHost.PressKey(KeyCode.Escape);
		GameBoot.Until(() => UiManager.instance._state == UiState.Lobby, 5f);
		Assert.True(Tile("Zeus")._isLocked);

		keys.SetKeys(5);
		OpenKeyWindow("Zeus");
		KeyManagerWindow.instance.BuyOnClick();
		Assert.Equal(0, keys._keys);
		GameBoot.Until(() => UiManager.instance._state == UiState.Lobby && !Tile("Zeus")._lockObject.activeSelf, 10f);
		Click("Zeus");
		GameBoot.Until(() => InMachine("Zeus"), 30f);
	}
}
