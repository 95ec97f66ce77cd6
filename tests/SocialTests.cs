/*
 * Runs the social features with no signed-in Facebook session: the options Facebook button, then
 * the lobby bar's friend tab and a bottom-bar notice.
 */
using UnityEngine;
using Xunit;

public class SocialTests
{
	[Fact]
	public void FacebookConnectFromOptionsRunsTheSignedOutPathAndCreditsNothing()
	{
		GameBoot.Start();
		double coins = DataPersister.instance._data.numCoins;
		UiManager.instance.OptionsButtonPressed();
		GameBoot.Until(() => OptionsScreen.instance != null && OptionsScreen.instance._shown, 5f);
		OptionsScreen.instance.FacebookButtonPressed();
		GameBoot.Frames(2f);

		Assert.True(SocialNetworkFacebook._init);
		Assert.False(SocialNetworkFacebook._loggedIn);
		// The options screen must be gone or hidden after the Facebook button.
		Assert.False(OptionsScreen.instance != null && OptionsScreen.instance._shown);
		Assert.Equal(coins, DataPersister.instance._data.numCoins);
	}

	[Fact]
	public void LobbyBarTabOpensAnEmptyFriendListAndClosesOnceTheLoginHasAnswered()
	{
		GameBoot.Start();
		DataPersister.instance._data.lastDayPlayed = System.DateTime.Now; // spun the wheel today
		GameBoot.Frames(2f);
		LobbyBottomBarUnified bar = LobbyBottomBarUnified.instance;
		int gifts = FreeGiftManager.instance._freeGifts.Count;
		// The gift tab's counter is expected to read one more than the free-gift count, for
		// example "4" with three gifts.
		Assert.Equal((gifts + 1).ToString(), bar._giftBoxTab._counterText.text);

		bar._friendBonusTab.OpenFriendButtonPressed();
		GameBoot.Frames(1f);
		Assert.True(bar._friendListController._go.activeSelf);
		Assert.True(bar._friendListController._unconnected.activeSelf);
		Assert.Empty(bar._friendListController._friendList._items);

		bar._friendListController.ConnectButtonOnPress();
		GameBoot.Frames(1f);
		EngineHost.PressKey(KeyCode.Escape);
		GameBoot.Frames(1f);
		Assert.False(bar._friendListController._go.activeSelf);
		// Escape after the connect attempt closes the friend list and leaves no GenericDialog
		// behind.
		Assert.Null(Object.FindObjectOfType<GenericDialog>());

		// a notice slides in, then out, and goes with its object
		bar.ShowCustomNotification("Sent");
		// The object is captured first; once it is destroyed, Unity's overloaded == makes it
		// compare equal to null, which is why the check uses == rather than Assert.Null.
		GameObject notice = LobbyBottomBarNotification.instance.gameObject;
		GameBoot.Frames(4f);
		Assert.True(notice == null);
	}
}
