using System;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class TournamentTests
{
	private static void Click(string name)
	{
		GameBoot.Until(() => GameObject.Find(name) != null, 10f);
		GameBoot.Frames(1f); // the window has opened
		GameObject.Find(name).GetComponent<tk2dButton>().SimulateClick();
	}

	// The player enters Zeus by its lobby tile; the machine joins Zeus's tournament and offers the bet.
	private static TournamentDataManager EnterZeus()
	{
		// The machine's reels are seeded from the tuning's generator, so the tuning is in first.
		GameBoot.Until(() => TuningDataManager._data != null && GameObject.Find("Zeus_02-Small") != null, 10f);
		GameObject.Find("Zeus_02-Small").GetComponent<UITile>().OnPointerClick(new PointerEventData(null));
		GameBoot.Until(() => TournamentBetInterstitial.instance != null && TournamentBetInterstitial.instance._shown, 30f);
		return TournamentDataManager.instance;
	}

	private static void Spin()
	{
		GameBoot.Frames(1f);
		PersistedData pd = DataPersister.instance._data;
		int spins = pd.numSpins;
		EngineHost.PressKey(KeyCode.Space);
		GameBoot.Until(() => pd.numSpins == spins + 1 && !SlotMachine.instance.IsSpinningOrEndOfSpin, 15f);
	}

	[Fact]
	public void ZeusTournamentScoresAMinimumBetRanksThePlayerAndPaysTheRoundEndedBeforeTheNextStartOnce()
	{
		string device = GameBoot.Start();
		DataPersister.instance._data.lastDayPlayed = System.DateTime.Now; // spun the wheel today
		TournamentDataManager tdm = EnterZeus();
		string key = TournamentDataManager._data.key;
		Assert.True(tdm.InTournament());
		Click("Min Bet Button");
		Click("Play As Guest Button");
		SlotMachineModel model = SlotMachine.instance._model;
		Assert.Equal(TournamentDataManager._data.minBetAmount, model.GetBetAmount());

		// The third spin of a new player is a forced win: points are its payout at 100 a minimum bet.
		double payout = 0;
		for (int i = 0; i < 3; i++)
		{
			Spin();
			payout += model._currentSpinResultSummary._totalPayout;
		}
		Assert.True(payout > 0);
		Assert.Equal(payout * 100 / TournamentDataManager._data.minBetAmount, tdm._pendingPoints, 3);
		Assert.Equal(3 * model.GetBetAmount(), tdm._pendingBet, 3);
		// The first score's answer ranks the player beside the reels: ranks from one, the player (no
		// score yet) last.
		long rank = tdm._currentPlayerRank.r;
		Assert.Equal(TournamentDataManager._data.numPlayers, rank);
		Assert.Contains(TournamentGameUiFCE.instance._rankingSection._rows, row => row.text.StartsWith(rank + ". Guest"));

		Click("Ranking Button");
		GameBoot.Until(() => UnityEngine.Object.FindObjectOfType<TournamentRankingScreen>()._ranksText.text.Contains("> " + rank + ". Guest"), 5f);
		Click("Close Button");
		GameBoot.Frames(1f);

		// Back in the lobby the score goes out, and the player stops. The round ends before the next
		// start (the server's clock a day on): that start shows the result, Collect pays the prize of
		// its rank (4th to 10th: 100,000 coins), once; the start after pays nothing more, and the
		// history has it.
		EngineHost.PressKey(KeyCode.Escape);
		GameBoot.Until(() => UiManager.IsInLobby() && !tdm.InTournament(), 10f);
		GameBoot.Frames(2f);
		DataPersister.instance.SaveData();
		string folder = Application.persistentDataPath;
		Environment.SetEnvironmentVariable("GAME_SERVER_CLOCK_HOURS", "24");
		try
		{
			GameBoot.Start(device, folder);
			PersistedData pd = DataPersister.instance._data;
			double coins = pd.numCoins;
			GameBoot.Until(() => TournamentResultsScreenFCE.instance != null && TournamentResultsScreenFCE.instance._coinPrizeText.text == "100,000", 10f);
			Click("Collect Button");
			GameBoot.Frames(2f);
			Assert.Equal(coins + 100000, pd.numCoins, 3);
			Assert.Null(GameObject.Find("Collect Button"));
			DataPersister.instance.SaveData();

			GameBoot.Start(device, folder);
			GameBoot.Frames(5f);
			Assert.Null(TournamentResultsScreenFCE.instance);
			Assert.False(TournamentDataManager.instance.TryShowTournamentResults());
			Assert.Equal(coins + 100000, DataPersister.instance._data.numCoins, 3);
			TournamentDataManager.instance.GetTournamentScores();
			GameBoot.Until(() => UnityEngine.Object.FindObjectOfType<TournamentHistoryScreen>()._historyText.text.Contains(key + ": 100,000 coins"), 5f);
		}
		finally
		{
			Environment.SetEnvironmentVariable("GAME_SERVER_CLOCK_HOURS", null);
		}
	}

	[Fact]
	public void BetUnderTheMinimumOrAfterTheEndScoresNothingAndUnlockingIsSeenOnce()
	{
		GameBoot.Start();
		TournamentDataManager tdm = TournamentDataManager.instance;
		GameBoot.Until(() => TuningDataManager._data != null, 10f);
		DataPersister.instance._data.xpLevel = TuningDataManager._data.tournaments;
		Assert.True(tdm.TryShowTournamentResults());
		Assert.True(DataPersister.instance._log.seenTournamentUnlockedDialog);
		Assert.False(tdm.TryShowTournamentResults());

		EnterZeus();
		SlotMachineModel model = SlotMachine.instance._model;
		Click("No Thanks Button");
		Assert.Equal(tdm.GetMinBetIndex() - 1, model._currentBetAmountIndex);
		Spin();
		Assert.Null(model._currentSpinResultSummary._tournamentKey);
		Assert.Equal(0d, tdm._pendingBet);

		// A minimum that isn't in the bet table takes the next bet up.
		double[] bets = model._betAmounts;
		double min = TournamentDataManager._data.minBetAmount;
		TournamentDataManager._data.minBetAmount = (bets[2] + bets[3]) / 2;
		Assert.Equal(3, tdm.GetMinBetIndex());
		TournamentDataManager._data.minBetAmount = min;

		SlotMachine.instance.ChangeBetIndex(tdm.GetMinBetIndex() - model._currentBetAmountIndex);
		Spin();
		string key = model._currentSpinResultSummary._tournamentKey;
		Assert.Equal(min, tdm._pendingBet);

		// The tournament ends: its last score goes out, and the answer under the ended key changes nothing.
		tdm.EndTournament(false);
		GameBoot.Frames(2f);
		Assert.False(tdm.IsTournamentKeyStillValid(key));
		Assert.Null(tdm._currentPlayerRank);
		Spin();
		Assert.Equal(0d, tdm._pendingBet);
	}
}
