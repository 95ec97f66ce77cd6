/*
 * Each test boots a fresh player through GameBoot.Start, opens a window from UiManager or the
 * options screen, steps frames until its _shown flag is set, then drives its buttons and checks
 * what lands in persisted data, the persisted log, AudioPlayer's groups or the window's text.
 * OpenOptions is the shared way in, waiting up to 5 s of game time for the options screen to
 * finish opening.
 */
using UnityEngine;
using Xunit;

public class OptionsTests
{
	private static OptionsScreen OpenOptions()
	{
		UiManager.instance.OptionsButtonPressed();
		GameBoot.Until(() => OptionsScreen.instance != null && OptionsScreen.instance._shown, 5f);
		return OptionsScreen.instance;
	}

	[Fact]
	public void OptionsTogglesSaveAndSilenceTheGroupsAndTheReviewAsksOncePerVersion()
	{
		GameBoot.Start();
		OptionsScreen options = OpenOptions();
		// Booted in the lobby, neither the debug buttons nor the paytable button is active.
		Assert.False(options._debugButtons.activeSelf);
		Assert.False(options._paytableButton.activeSelf);

		// Each toggle starts on and one click turns it off; the asserts check the change reaches
		// both the saved settings and the AudioPlayer's sound groups.
		options._musicToggle.OnClick();
		options._soundEffectToggle.OnClick();
		Assert.False(DataPersister.instance._data.music);
		Assert.False(DataPersister.instance._data.sounds);
		Assert.False(AudioPlayer.instance.GetGroupEnabled(AudioPlayer.SoundGroup.Music));
		Assert.False(AudioPlayer.instance.GetGroupEnabled(AudioPlayer.SoundGroup.Sound));

		options.ReviewButtonPressed();
		GameBoot.Until(() => Object.FindObjectOfType<ReviewScreen>() != null && Object.FindObjectOfType<ReviewScreen>()._shown, 5f);
		GameBoot.Frames(1f);
		Object.FindObjectOfType<ReviewScreen>().RateClicked();
		GameBoot.Frames(2f);
		Assert.Null(Object.FindObjectOfType<ReviewScreen>());
		// After Rate, the log's interval is 3, and the next AskForReview, even with no delay,
		// shows no rating screen within a second.
		Assert.Equal(3, DataPersister.instance._log.currentReviewAppInterval);
		UiManager.instance.AskForReview(0f);
		GameBoot.Frames(1f);
		Assert.Null(Object.FindObjectOfType<ReviewScreen>());
	}

	[Fact]
	public void PaytableShowsTheMachinesPaysAndLinesPageByPage()
	{
		GameBoot.Start();
		UiManager.instance.HideLobbyAndLoadSlotMachine(GameSettings.instance._themes[0]);
		GameBoot.Until(() => UiManager.instance._state == UiState.SlotMachine && SlotMachine.instance._loaded, 20f);
		GameBoot.Frames(2f);
		OpenOptions().ShowPaytable();
		GameBoot.Until(() => Paytable.instance != null && Paytable.instance._shown, 10f);
		GameBoot.Frames(0.5f);

		Paytable paytable = Paytable.instance;
		// Passing true includes inactive pages, so the array holds every page in hierarchy order:
		// symbols first, paylines last.
		PaytablePage[] pages = paytable._rootPages.GetComponentsInChildren<PaytablePage>(true);
		Assert.Equal(PaytablePage.Layout.Symbols, pages[0]._currentLayout);
		Assert.True(pages[0].gameObject.activeSelf);
		// the high symbols other than wild, bonus and scatter come first: Pirate's Cove's Mystery Flag, which pays nothing
		Assert.False(pages[0].GetComponentsInChildren<PaytableSymbol>(true)[0]._panelPayouts.gameObject.activeSelf);
		PaytableSymbol top = pages[1].GetComponentsInChildren<PaytableSymbol>(true)[0];
		Symbol best = null;
		// The expected top entry of page 1 is the highest-valued symbol at or below Hi_Boss that
		// isn't hidden from the paytable.
		foreach (Symbol s in SlotMachine.instance._symbolCollectionManager._model._symbols)
			if (!s._paytableHints._hidden && s._value <= SymbolValue.Hi_Boss && (best == null || s._value > best._value)) best = s;
		float[] pays = SlotMachine.instance._spinResolver._payoutTable.GetPayout(best._value)._payouts;
		// The payouts array is indexed by match count minus one: index 4 is five of a kind, index
		// 2 three of a kind.
		Assert.Equal("5: " + pays[4], top._line1.text);
		Assert.Equal("3: " + pays[2], top._line3.text);
		Assert.Equal("This game plays 25 lines.", paytable._captionDetails.text);

		PaytablePage last = pages[pages.Length - 1];
		Assert.Equal(PaytablePage.Layout.Paylines, last._currentLayout);
		Assert.Equal(25, last.GetComponentsInChildren<PaytablePayline>(true).Length);
		// Back from the first page wraps round to the last, and Forward from the last wraps back
		// to the first.
		paytable.BackOnClick();
		Assert.True(last.gameObject.activeSelf);
		Assert.Equal("25 PAY LINES", paytable._caption.text);
		paytable.ForwardOnClick();
		Assert.True(pages[0].gameObject.activeSelf);
	}

	[Fact]
	public void PushAndAgeGateAnswersAreKeptAndAnUnderAgeAnswerHoldsForADay()
	{
		GameBoot.Start();
		PersistedDataLog log = DataPersister.instance._log;
		UiManager.instance.ShowIncentivizedPushWindow();
		GameBoot.Until(() => IncentivizedPushWindow.instance != null && IncentivizedPushWindow.instance._shown, 5f);
		// SendMessage calls NoButtonOnClick by name on the window's components, as its No button
		// does.
		IncentivizedPushWindow.instance.gameObject.SendMessage("NoButtonOnClick");
		GameBoot.Frames(1f);
		Assert.Equal(IncentivizedPush.IncentivizedPushStatus.No, log.incPuStatus);
		Assert.Equal(1, log.incPuSeenCount);

		UiManager.instance.ShowAgeGateScreen();
		GameBoot.Until(() => AgeGateScreen.instance != null && AgeGateScreen.instance._shown, 5f);
		// Escape doesn't dismiss the age gate; only an answer does.
		EngineHost.PressKey(KeyCode.Escape);
		GameBoot.Frames(1f);
		Assert.True(AgeGateScreen.instance._shown);
		AgeGateScreen.instance.UnderAgeClicked();
		GameBoot.Frames(1f);
		UiManager.instance.ShowAgeGateScreen();
		GameBoot.Until(() => AgeGateScreen.instance != null && AgeGateScreen.instance._shown, 5f);
		// After an under-age answer, an of-age answer is not taken: the gate stays up and isn't
		// recorded as seen.
		AgeGateScreen.instance.OfAgeClicked();
		GameBoot.Frames(1f);
		Assert.True(AgeGateScreen.instance._shown);
		Assert.False(log.seenAgeGateScreen);
	}

	[Fact]
	public void AForcedUpdateOpensOneNewVersionDialog()
	{
		GameBoot.Start();
		OpenOptions().ForceUpdate();
		// the check made once loaded and another answer before the dialog has shown
		RemoteSaves.instance.CheckConnection(null);
		GameBoot.Until(() => NewVersionAvailableDialog.instance != null && NewVersionAvailableDialog.instance.Shown(), 5f);
		Object.DestroyImmediate(GameObject.Find("New Version Available Dialog(Clone)"));
		Assert.Null(GameObject.Find("New Version Available Dialog(Clone)")); // none behind it
	}
}
