using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

public class MiniGameTests : System.IDisposable
{
	private readonly CultureInfo _culture = CultureInfo.CurrentCulture;

	public void Dispose()
	{
		CultureInfo.CurrentCulture = _culture;
	}

	// A new player in Pirate's Cove whose next spin is forced to a bonus result (as dynamic tuning
	// and force_results force one): the spin starts the theme's whack-a-mole.
	private static WhackAMoleGame BonusSpin(System.Action beforeSpin)
	{
		GameBoot.Start();
		GameBoot.Until(() => TuningDataManager.instance._tuningDataDownloaded, 10f); // seeds the reels' random
		UiManager.instance.HideLobbyAndLoadSlotMachine(GameSettings.instance._themes[0]);
		GameBoot.Until(() => UiManager.instance._state == UiState.SlotMachine && SlotMachine.instance._loaded, 20f);
		GameBoot.Frames(3f);
		beforeSpin();
		SlotMachine.instance._model._symbolCollectionManagerModel.ForceWin(ForcedWinType.Bonus);
		EngineHost.PressKey(KeyCode.Space);
		GameBoot.Until(() => WhackAMoleGame.instance != null, 15f);
		return WhackAMoleGame.instance;
	}

	private static void Click(Component target)
	{
		target.GetComponent<tk2dButton>().SimulateClick();
	}

	[Fact]
	public void ABonusSpinPlaysWhackAMoleAndCreditsItsWinningsWithTheSpins()
	{
		double coins = 0;
		WhackAMoleGame game = BonusSpin(() => coins = DataPersister.instance._data.numCoins);
		PersistedData pd = DataPersister.instance._data;
		int spins = pd.numSpins;
		Assert.Equal(1, SlotMachine.instance._model._currentSpinResultSummary._minigamePlays);

		for (float t = 0; !game._endingGame; t += 0.1f)
		{
			Assert.True(t < 120f, "the round did not end");
			foreach (WhackAMoleTarget target in game.GetComponentsInChildren<WhackAMoleTarget>().Where(x => x.isVisible))
				Click(target);
			GameBoot.Frames(0.1f);
		}
		GameBoot.Until(() => CongratsScreen.instance.Shown(), 10f);
		double won = game._totalCoinsCreditBalance.GetCredits();
		GameObject.Find("Collect Button").GetComponent<tk2dButton>().SimulateClick();
		GameBoot.Until(() => game == null && !SlotMachine.instance._isSpinning && !SlotMachine.instance._isHandlingEndOfSpin, 20f);

		Assert.True(won > 0);
		Assert.Equal(won, SlotMachine.instance._bonusGameWinnings);
		Assert.Equal(coins - SlotMachine.instance._model._lastBetAmount + SlotMachine.instance._model._currentSpinResultSummary._totalPayout + won, pd.numCoins, 3);
		Assert.Equal(1, pd.bonusGamesPlayed);
		EngineHost.PressKey(KeyCode.Space);
		GameBoot.Until(() => pd.numSpins == spins + 1, 10f);
		GameBoot.Frames(1f);
		new DataPersister().Start();
		Assert.Equal(1, DataPersister.instance._data.bonusGamesPlayed);
	}

	[Fact]
	public void OnlyATargetThatIsUpAndCanBeHitPaysFromThePayoutFile()
	{
		// on a device whose locale writes a decimal comma, while the payout file has points
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		WhackAMoleGame game = BonusSpin(() => { });
		GameBoot.Frames(0.1f);
		WhackAMoleTarget[] targets = game.GetComponentsInChildren<WhackAMoleTarget>();
		Assert.Equal(4, targets.Length);
		Click(targets[0]); // still down (the countdown runs): nothing
		GameBoot.Until(() => targets.Any(x => x.isVisible && !x._canBeHit), 30f);
		WhackAMoleTarget miss = targets.First(x => x.isVisible && !x._canBeHit);
		Click(miss); // up but not hittable: the ball misses
		GameBoot.Until(() => !miss.isVisible && miss._ball == null, 5f);
		Assert.Equal(0, game._totalCoinsCreditBalance.GetCredits());

		GameBoot.Until(() => targets.Any(x => x.isVisible && x._canBeHit), 30f);
		Click(targets.First(x => x.isVisible && x._canBeHit));
		GameBoot.Frames(1f);
		// whackamole_payout.txt: the first hit pays 0.2 bets (the built-in table 0.1)
		Assert.Equal(0.2 * SlotMachine.instance._model._lastBetAmount, game._totalCoinsCreditBalance.GetCredits(), 3);
	}
}
