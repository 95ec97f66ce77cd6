/*
 * Tests spinning in the first theme's machine: a spin's coin, XP and server records, bet stepping,
 * a bet above the balance, quick stop, and Space with no tuning data. EnterMachine boots, waits
 * for tuning and loads the machine, and SaveSyncTests reuses it. AssertReelsShowTheFinalBoard
 * compares each reel's shown symbols with the resolved board.
 */
using UnityEngine;
using Xunit;

public class SpinTests
{
	[Fact]
	public void SpaceInAMachineTakesTheBetAndRecordsTheSpin()
	{
		EnterMachine();
		PersistedData pd = DataPersister.instance._data;
		double coins = pd.numCoins;
		int spins = pd.numSpins;

		EngineHost.PressKey(KeyCode.Space);
		GameBoot.Until(() => pd.numSpins == spins + 1, 10f);
		GameBoot.Frames(6f);

		// The balance must equal the old balance minus the bet plus the payout, to three decimals;
		// e.g. 1000 − 100 + 250 = 1150.
		Assert.Equal(coins - SlotMachine.instance._model._lastBetAmount + SlotMachine.instance._model._currentSpinResultSummary._totalPayout, pd.numCoins, 3);
		Assert.True(pd.xpAmount > 0);
		AssertReelsShowTheFinalBoard();
		// A win message is shown exactly when the payout is above zero.
		Assert.Equal(SlotMachine.instance._model._currentSpinResultSummary._totalPayout > 0, !string.IsNullOrEmpty(RegularWinMessages.instance._text.text));
		PersistedDataChangeManager.instance.CommitAndVerifyChanges();
		GameBoot.Until(() => SaveSyncTests.ServerChanges(pd.guid).Contains("PersistedDataChangeInfoSpin"), 10f);
	}

	internal static SlotMachineModel EnterMachine()
	{
		GameBoot.Start();
		// A tile waits for the tuning data (the machine's random generator comes with it).
		GameBoot.Until(() => TuningDataManager.instance._tuningDataDownloaded, 10f);
		UiManager.instance.HideLobbyAndLoadSlotMachine(GameSettings.instance._themes[0]);
		GameBoot.Until(() => UiManager.instance._state == UiState.SlotMachine && SlotMachine.instance._loaded, 20f);
		GameBoot.Frames(3f);
		return SlotMachine.instance._model;
	}

	private static void AssertReelsShowTheFinalBoard()
	{
		SlotMachine sm = SlotMachine.instance;
		for (int r = 0; r < sm._reels.Count; r++)
			for (int row = 0; row < sm._reels[r]._model._numSymbolsVisible; row++)
				Assert.Equal(sm.GetFinalBoardSymbolData(r, row)._symbolValue, sm._reels[r]._symbolsFromTopToBottom[row + 1]._symbolValue);
	}

	[Fact]
	public void BetButtonsMoveThroughTheLevelsAmountsAndStopAtTheEnds()
	{
		SlotMachineModel model = EnterMachine();
		UiManager ui = UiManager.instance;
		Assert.Equal(new double[] { 100, 200, 500, 1000, 2000 }, model._betAmounts);

		// BetMax then BetIncrease stays at 2000, so the top end clamps; six decreases from the
		// fifth amount go two steps past the first and still give 100, and one increase then gives
		// 200.
		ui.BetMax();
		ui.BetIncrease();
		Assert.Equal(2000, model.GetBetAmount());
		Assert.Equal(2000, CreditBalance.instanceBetAmount.GetCredits());
		for (int i = 0; i < 6; i++) ui.BetDecrease();
		Assert.Equal(100, model.GetBetAmount());
		ui.BetIncrease();
		Assert.Equal(200, CreditBalance.instanceBetAmount.GetCredits());
	}

	[Fact]
	public void WithFewerCoinsThanTheBetSpaceShowsOutOfCoinsOpensTheStoreAndDoesNotSpin()
	{
		SlotMachineModel model = EnterMachine();
		PersistedData pd = DataPersister.instance._data;
		// Adds a possibly negative amount that leaves the balance one below the bet; e.g. bet 100
		// with 5000 coins adds −4901, leaving 99.
		Brain.instance._credits.AddCredits(model.GetBetAmount() - 1 - pd.numCoins, true);
		double coins = pd.numCoins;

		EngineHost.PressKey(KeyCode.Space);
		GameBoot.Until(() => IAPScreen.instance != null, 5f);
		GameBoot.Frames(1f);

		Assert.Equal(0, pd.numSpins);
		Assert.Equal(coins, pd.numCoins);
		Assert.StartsWith("You're out of coins", SlotMachine.instance._uiManagerSlotMachine._youWonX.text);
	}

	[Fact]
	public void SpaceWhileTheReelsTurnStopsThemAndWithoutTuningNothingSpins()
	{
		SlotMachineModel model = EnterMachine();
		PersistedData pd = DataPersister.instance._data;
		EngineHost.PressKey(KeyCode.Space);
		GameBoot.Frames(0.5f);
		// A second Space half a second in quick-stops the reels within a second, and it still
		// counts as one spin.
		EngineHost.PressKey(KeyCode.Space);
		GameBoot.Until(() => !SlotMachine.instance._isSpinning, 1f);
		Assert.True(SlotMachine.instance._didQuickStop);
		Assert.Equal(1, pd.numSpins);
		GameBoot.Frames(6f);
		AssertReelsShowTheFinalBoard();

		// The property is set through reflection to act as if no tuning was downloaded; Space must
		// then change neither the spin count nor the coins.
		typeof(TuningDataManager).GetProperty("_tuningDataDownloaded").SetValue(TuningDataManager.instance, false);
		double coins = pd.numCoins;
		EngineHost.PressKey(KeyCode.Space);
		GameBoot.Frames(3f);
		Assert.Equal(1, pd.numSpins);
		Assert.Equal(coins, pd.numCoins);
	}
}
