/*
 * Drives slot machine themes headlessly through GameBoot and checks their payouts. Each test
 * enters a theme, lowers the bet, and can feed the dynamic tuning a row built by Row that forces a
 * scatter or a big win. Spin presses Space and steps frames until the spin is counted and the
 * reels stop. Settle then waits out the end of the spin, tapping away any big win banner. Handlers
 * added to OnPostProcessSpinResults read each later spin's final board, so they collect data only
 * from the spins that follow the point where they are added.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class FeaturesTests
{
	// Piratescove (0) is in Resources, Zeus (1) is downloaded.
	private static SlotMachine Enter(int theme)
	{
		GameBoot.Start();
		GameBoot.Until(() => Brain.instance._secureRnd != null, 10f); // the tuning's seed has come
		UiManager.instance.HideLobbyAndLoadSlotMachine(GameSettings.instance._themes[theme]);
		GameBoot.Until(() => UiManager.instance._state == UiState.SlotMachine && SlotMachine.instance._loaded, 30f);
		GameBoot.Frames(3f);
		if (UiManager.instance._currentFullScreenWindow != null) // a window the machine opens (a tournament's bet): Escape closes it
		{
			EngineHost.PressKey(KeyCode.Escape);
			GameBoot.Until(() => UiManager.instance._currentFullScreenWindow == null, 10f);
		}
		return SlotMachine.instance;
	}

	// A dynamic tuning row (the file's tab-separated layout): the given columns set, the rest blank.
	private static string Row(params (int col, string value)[] cells)
	{
		// Every row gets the same first two columns; the last test finds its activation stored
		// under "Test1".
		string[] row = new string[71];
		row[0] = "1";
		row[1] = "Test";
		// A column of 71 or more throws, and a repeated column keeps its last value; for example,
		// Row((4, "piratescove")) gives "1\tTest\t\t\tpiratescove" and then blank fields.
		foreach ((int col, string value) in cells) row[col] = value;
		// Unset cells become empty strings, so every row has 71 fields joined by 70 tabs.
		return string.Join("\t", row.Select(c => c ?? ""));
	}

	/// <summary>
	/// Tests set SPINS_IN_SESSION and the column after it to the same value: 0 targets the first
	/// spin and 1 the second.
	/// </summary>
	private const int SPINS_IN_SESSION = 15, FORCE_BIG_WIN = 55, FORCE_SCATTER = 57;

	private static void Spin(SlotMachine sm)
	{
		int spins = DataPersister.instance._data.numSpins;
		EngineHost.PressKey(KeyCode.Space);
		// Waiting on the spin count first matters: checking only _isSpinning could pass before the
		// spin has begun.
		GameBoot.Until(() => DataPersister.instance._data.numSpins > spins, 10f);
		GameBoot.Until(() => !sm._isSpinning, 10f);
	}

	// The end of a spin: a big win banner shown until tapped away, or a level up begun.
	private static void Settle(SlotMachine sm)
	{
		// A pending level up also ends the wait, which leaves the level-up screen for the caller's
		// loop to handle.
		GameBoot.Until(() => !sm._isHandlingEndOfSpin || BigWinText.instance._isBlockingFlow || Brain.instance._xp.WillLevelUp(), 20f);
		if (BigWinText.instance._isBlockingFlow)
		{
			GameBoot.Until(() => BigWinText.instance._isWaitingForInput, 10f);
			Assert.True(BigWinText.instance._customBigWin._t.gameObject.activeSelf);
			CloseBigWin();
		}
		// After the banner closes, handling must still finish, unless a level up holds it.
		GameBoot.Until(() => !sm._isHandlingEndOfSpin || Brain.instance._xp.WillLevelUp(), 20f);
	}

	private static void Click(string name)
	{
		GameObject.Find(name).GetComponent<tk2dButton>().SimulateClick();
	}

	// The player taps the banner: once to skip the count-up, again to close it (the next spin may start while it closes).
	private static void CloseBigWin()
	{
		// One tap may only skip the count-up, so the loop taps again until the banner stops
		// blocking the flow.
		while (BigWinText.instance._isBlockingFlow)
		{
			GameBoot.Until(() => BigWinText.instance._isWaitingForInput, 10f);
			Click("Custom Big Win Button");
			GameBoot.Frames(GameBoot.FRAME);
		}
	}

	[Fact]
	public void ScatterForcedByTheDynamicTuningFileGivesTheThemesFreeSpinsPaidAtTheEndThenNormalSpins()
	{
		SlotMachine sm = Enter(0);
		PersistedData pd = DataPersister.instance._data;
		// Four clicks lower the bet, which keeps the spins cheap.
		for (int i = 0; i < 4; i++) Click("Bet Minus");
		// Targets this theme and the first spin, and forces a scatter on it.
		Brain.instance._dtm.GotTuningData(new TuningData { dynamicTuning = Row((4, "piratescove"), (SPINS_IN_SESSION, "0"), (SPINS_IN_SESSION + 1, "0"), (FORCE_SCATTER, "1")) });
		double coins = pd.numCoins, bet = sm._model.GetBetAmount();

		Spin(sm);
		SpinResultSummary trigger = sm._model._currentSpinResultSummary;
		int scatters = trigger._freeSpinsPaylines[0]._count;
		// Three scatters give 8 free spins, four give 12, and more give 20; for example, 4
		// scatters expects 12.
		Assert.Equal(scatters == 3 ? 8 : scatters == 4 ? 12 : 20, trigger._freeSpins);

		// in free spins every wild expands over its reel, mystery flags are replaced, tens or jacks on the first and last reels pay a coin reward
		double coinRewards = 0;
		bool wildsExpanded = true, mysteryReplaced = true;
		CustomCoinRewards rewards = sm._model.GetCustomMechanics<CustomCoinRewards>();
		sm._model.OnPostProcessSpinResults += (results, summary) =>
		{
			SymbolSpriteData[,] board = sm._model._symbolCollectionManagerModel._finalBoard;
			for (int reel = 0; reel < 5; reel++)
			{
				// Each reel shows three rows, so a reel passes only with no wilds or with wilds on
				// all three rows.
				int wilds = Enumerable.Range(0, 3).Count(r => board[reel, r]._symbolValue == SymbolValue.Hi_Wild);
				wildsExpanded &= wilds == 0 || wilds == 3;
				mysteryReplaced &= Enumerable.Range(0, 3).All(r => board[reel, r]._symbolValue != SymbolValue.Hi_Special1);
			}
			coinRewards += rewards._triggered ? rewards._winAmount : 0;
		};
		GameBoot.Until(() => sm._state == SlotMachine.State.FreeSpinsSummary && BigWinText.instance._isWaitingForInput, 120f);
		// The trigger spin and each free spin add one to the count; for example, 8 free spins make
		// 9.
		Assert.Equal(1 + trigger._freeSpins, pd.numSpins);
		Assert.True(wildsExpanded);
		Assert.True(mysteryReplaced);
		// Only the trigger spin costs a bet. The free spins' total is paid at the end, on top of
		// the trigger's payout and any coin rewards.
		Assert.Equal(coins - bet + trigger._totalPayout + sm._model._freeSpinPayout + coinRewards, pd.numCoins, 3);
		CloseBigWin();
		GameBoot.Frames(1f);

		Assert.False(sm._model._isFreeSpinning);
		Spin(sm);
		Assert.Equal(2 + trigger._freeSpins, pd.numSpins);
		Assert.Equal(0, sm._model._numFreeSpins);
	}

	[Fact]
	public void TheShippedBigWinDroughtForcesABigWinShownUntilTappedAndTheNextLevelPaysItsPrizes()
	{
		SlotMachine sm = Enter(0);
		PersistedData pd = DataPersister.instance._data;
		for (int i = 0; i < 4; i++) Click("Bet Minus");

		// the dynamic tuning file forces a big win on the 9th spin without one
		for (int i = 0; i < 9 && pd.bigWins == 0; i++)
		{
			Spin(sm);
			Settle(sm);
		}
		Assert.Equal(1, pd.bigWins);
		Assert.True(sm._model._currentSpinResultSummary._totalPayout >= sm._model.bigWinAmount);
		// A big win before the 9th spin may come naturally; one on the 9th must be forced.
		Assert.True(pd.numSpins < 9 || sm._model._symbolCollectionManagerModel._forcedWin);
		// five in a row flies its own banner by; any other big win waits for a tap, and goes when the next spin starts
		Assert.True(sm._model._gotBigWin5InARow ? BigWinText.instance._bigText5InARow.gameObject.activeSelf : !BigWinText.instance._isBlockingFlow);

		// The bet goes back up before the level-up run.
		for (int i = 0; i < 4; i++) Click("Bet Plus");
		Spin(sm);
		Assert.False(BigWinText.instance._customBigWin._t.gameObject.activeSelf);
		Settle(sm);
		while (!Brain.instance._xp.WillLevelUp())
		{
			Spin(sm);
			Settle(sm);
		}
		GameBoot.Until(() => GameObject.Find("Accept Button") != null, 10f);
		double coins = pd.numCoins;
		Click("Accept Button");
		GameBoot.Until(() => GameObject.Find("User Input Listener") != null, 10f);
		Click("User Input Listener");
		GameBoot.Until(() => pd.xpLevel == 2, 10f);
		Assert.Equal(coins + 2000 + 1000, pd.numCoins, 3); // level 1's two prizes in the tuning (jackpotPrizesPick2)
		Assert.Equal(2, Brain.instance._xp._expLevel);
	}

	[Fact]
	public void ZeusScatterOpensThePickScreenWhoseOptionSetsTheFreeSpinsAndTheirWildMultipliers()
	{
		SlotMachine sm = Enter(1);
		PersistedData pd = DataPersister.instance._data;
		for (int i = 0; i < 4; i++) Click("Bet Minus");
		Brain.instance._dtm.GotTuningData(new TuningData { dynamicTuning = Row((SPINS_IN_SESSION, "0"), (SPINS_IN_SESSION + 1, "0"), (FORCE_SCATTER, "1")) });

		EngineHost.PressKey(KeyCode.Space);
		// The pick screen opens mid-spin, so Space is pressed directly instead of calling Spin,
		// which would wait for the spin to end.
		GameBoot.Until(() => GameObject.Find("Option x3x5x8") != null, 20f);
		Click("Option x3x5x8");
		GameBoot.Until(() => sm._model._isFreeSpinning, 10f);
		Assert.Equal(FreeSpinsWithMultipliers.Multipliers.x3x5x8, sm._model.GetCustomMechanics<FreeSpinsWithMultipliers>()._startingOption);
		// Free spins left plus free spins counted gives the option's total of 20.
		Assert.Equal(20, sm._model._numFreeSpins + sm._model._freeSpinCnt);

		System.Collections.Generic.List<int> multipliers = new System.Collections.Generic.List<int>();
		sm._model.OnPostProcessSpinResults += (results, summary) => multipliers.AddRange(results.Where(r => r._wildsMultiplier > 1).Select(r => r._wildsMultiplier));
		GameBoot.Until(() => sm._state == SlotMachine.State.FreeSpinsSummary, 200f);
		// The trigger spin plus 20 free spins makes 21.
		Assert.Equal(21, pd.numSpins);
		Assert.NotEmpty(multipliers);
		Assert.All(multipliers, m => Assert.Contains(m, new[] { 3, 5, 8 }));
	}

	[Fact]
	public void ZeusBonusCoinsOnBothOuterReelsPayFourBetsBesidesTheLines()
	{
		SlotMachine sm = Enter(1);
		PersistedData pd = DataPersister.instance._data;
		// An empty tuning replaces any forcing rows, so these spins land naturally.
		Brain.instance._dtm.GotTuningData(new TuningData());
		for (int i = 0; i < 4; i++) Click("Bet Minus");
		int paid = 0;
		for (int i = 0; i < 30 && paid == 0; i++)
		{
			double coins = pd.numCoins;
			Spin(sm);
			Settle(sm);
			SymbolSpriteData[,] board = sm._model._symbolCollectionManagerModel._finalBoard;
			bool both = Enumerable.Range(0, 3).Any(r => board[0, r]._symbolValue == SymbolValue.Mid3) && Enumerable.Range(0, 3).Any(r => board[4, r]._symbolValue == SymbolValue.Mid3);
			// The bonus is the coin change plus the bet, minus the line payout; for example, +350
			// coins with a bet of 100 and a payout of 50 gives 400, which is four bets.
			double bonus = pd.numCoins - coins + sm._model._lastBetAmount - sm._model._currentSpinResultSummary._totalPayout;
			Assert.Equal(both ? 4 * sm._model._lastBetAmount : 0, bonus, 3);
			if (both) paid++;
		}
		// The loop stops at the first payout, so exactly one payout is expected.
		Assert.Equal(1, paid);
	}

	[Fact]
	public void DynamicTuningRowsForceOnlyWhereTheirThemeAndSpinCountMatch()
	{
		SlotMachine sm = Enter(0);
		SymbolCollectionManagerModel board = sm._model._symbolCollectionManagerModel;
		string otherTheme = Row((4, "Zeus"), (FORCE_SCATTER, "1"));
		string secondSpin = Row((SPINS_IN_SESSION, "1"), (SPINS_IN_SESSION + 1, "1"), (FORCE_BIG_WIN, "1"));
		string promo = Row((3, "1"), (FORCE_SCATTER, "1")); // a promo row is marked shown, its columns force nothing
		// An empty line sits between the rows and a trailing newline follows them, so blank lines
		// are part of the feed too.
		Brain.instance._dtm.GotTuningData(new TuningData { dynamicTuning = promo + "\n" + otherTheme + "\n\n" + secondSpin + "\n" });

		Spin(sm);
		// On the first spin, one row targets Zeus, the promo row forces nothing, and secondSpin
		// waits for spin 1, so nothing is forced.
		Assert.False(board._forcedWin);
		Assert.Equal(1, DataPersister.instance._data.dynamicTuningActivations["Test1"]);
		Settle(sm);

		Spin(sm);
		Assert.True(board._forcedWin);
		// The forced big win arrives without free spins.
		Assert.Equal(0, sm._model._currentSpinResultSummary._freeSpins);
		Assert.True(sm._model._currentSpinResultSummary._totalPayout >= sm._model.bigWinAmount);
	}
}
