using System.Linq;
using UnityEngine;
using Xunit;

public class FeaturesTests
{
	private static SlotMachine EnterPiratesCove()
	{
		GameBoot.Start();
		GameBoot.Until(() => Brain.instance._secureRnd != null, 10f); // the tuning's seed has come
		UiManager.instance.HideLobbyAndLoadSlotMachine(GameSettings.instance._themes[0]);
		GameBoot.Until(() => UiManager.instance._state == UiState.SlotMachine && SlotMachine.instance._loaded, 20f);
		GameBoot.Frames(3f);
		return SlotMachine.instance;
	}

	// A dynamic tuning row (the file's tab-separated layout): the given columns set, the rest blank.
	private static string Row(params (int col, string value)[] cells)
	{
		string[] row = new string[71];
		row[0] = "1";
		row[1] = "Test";
		foreach ((int col, string value) in cells) row[col] = value;
		return string.Join("\t", row.Select(c => c ?? ""));
	}

	private const int SPINS_IN_SESSION = 15, FORCE_BIG_WIN = 55, FORCE_SCATTER = 57;

	private static void Spin(SlotMachine sm)
	{
		int spins = DataPersister.instance._data.numSpins;
		EngineHost.PressKey(KeyCode.Space);
		GameBoot.Until(() => DataPersister.instance._data.numSpins > spins, 10f);
		GameBoot.Until(() => !sm._isSpinning, 10f);
	}

	private static void Click(string name)
	{
		GameObject.Find(name).GetComponent<tk2dButton>().SimulateClick();
	}

	// The player taps the banner: once to skip the count-up, again to close it.
	private static void CloseBigWin()
	{
		while (BigWinText.instance._isBlockingFlow)
		{
			GameBoot.Until(() => BigWinText.instance._isWaitingForInput, 10f);
			Click("Custom Big Win Button");
			GameBoot.Frames(1f);
		}
	}

	[Fact]
	public void ScatterForcedByTheDynamicTuningFileGivesTheThemesFreeSpinsPaidAtTheEndThenNormalSpins()
	{
		SlotMachine sm = EnterPiratesCove();
		PersistedData pd = DataPersister.instance._data;
		for (int i = 0; i < 4; i++) Click("Bet Minus");
		Brain.instance._dtm.GotTuningData(new TuningData { dynamicTuning = Row((4, "piratescove"), (SPINS_IN_SESSION, "0"), (SPINS_IN_SESSION + 1, "0"), (FORCE_SCATTER, "1")) });
		double coins = pd.numCoins, bet = sm._model.GetBetAmount();

		Spin(sm);
		SpinResultSummary trigger = sm._model._currentSpinResultSummary;
		int scatters = trigger._freeSpinsPaylines[0]._count;
		Assert.Equal(scatters == 3 ? 8 : scatters == 4 ? 12 : 20, trigger._freeSpins);

		GameBoot.Until(() => sm._state == SlotMachine.State.FreeSpinsSummary && BigWinText.instance._isWaitingForInput, 120f);
		Assert.Equal(1 + trigger._freeSpins, pd.numSpins);
		Assert.Equal(coins - bet + trigger._totalPayout + sm._model._freeSpinPayout, pd.numCoins, 3);
		CloseBigWin();
		GameBoot.Frames(1f);

		Assert.False(sm._model._isFreeSpinning);
		Spin(sm);
		Assert.Equal(2 + trigger._freeSpins, pd.numSpins);
		Assert.Equal(0, sm._model._numFreeSpins);
	}

	[Fact]
	public void BigWinForcedByDynamicTuningShowsTheBannerUntilTappedAndTheNextLevelPaysItsPrizes()
	{
		SlotMachine sm = EnterPiratesCove();
		PersistedData pd = DataPersister.instance._data;
		Brain.instance._dtm.GotTuningData(new TuningData { dynamicTuning = Row((SPINS_IN_SESSION, "0"), (SPINS_IN_SESSION + 1, "0"), (FORCE_BIG_WIN, "1")) });

		Spin(sm);
		GameBoot.Until(() => BigWinText.instance._isWaitingForInput, 10f);
		Assert.True(BigWinText.instance._customBigWin._t.gameObject.activeSelf);
		Assert.True(sm._model._currentSpinResultSummary._totalPayout >= sm._model.bigWinAmount);
		Assert.Equal(1, pd.bigWins);
		CloseBigWin();
		Assert.False(BigWinText.instance._customBigWin._t.gameObject.activeSelf);

		while (!Brain.instance._xp.WillLevelUp()) Spin(sm);
		GameBoot.Until(() => GameObject.Find("Accept Button") != null, 10f);
		double coins = pd.numCoins;
		Click("Accept Button");
		GameBoot.Until(() => GameObject.Find("User Input Listener") != null, 10f);
		Click("User Input Listener");
		GameBoot.Until(() => pd.xpLevel == 2, 10f);
		Assert.Equal(coins + 2000 + 1000, pd.numCoins, 3); // level 1's two prizes in the tuning (jackpotPrizesPick2)
		Assert.Equal(2, Brain.instance._xp._expLevel);
	}
}
