/*
 * Spins Pirate's Cove at a lowered bet, up to six times, until one spin has both xp stars and
 * in-a-row payline wins; each spin's stars are checked against the model's count, the overlay
 * animations on the reels, the xp gained and the cells of the line wins.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class OverlayTests
{
	// Pirate's Cove lays up to four xp stars on each board (CustomOverlaySymbols): shown on the
	// reels, off the cells of the board's payline wins, each worth a fifth of the bet in xp.
	[Fact]
	public void PiratesCoveStarsShowOnTheReelsOffThePaylineWinsAndPayAFifthOfTheBetInXpEach()
	{
		GameBoot.Start();
		GameBoot.Until(() => TuningDataManager.instance._tuningDataDownloaded, 10f);
		UiManager.instance.HideLobbyAndLoadSlotMachine(GameSettings.instance._themes[0]);
		GameBoot.Until(() => UiManager.instance._state == UiState.SlotMachine && SlotMachine.instance._loaded, 20f);
		GameBoot.Frames(3f);
		SlotMachine sm = SlotMachine.instance;
		for (int i = 0; i < 4; i++) UiManager.instance.BetDecrease();
		bool starsBesideLineWins = false;
		for (int i = 0; i < 6 && !starsBesideLineWins; i++)
		{
			double xp = Brain.instance._xp._expAmount;
			int spins = DataPersister.instance._data.numSpins;
			EngineHost.PressKey(KeyCode.Space);
			GameBoot.Until(() => DataPersister.instance._data.numSpins > spins && !sm._isSpinning && !sm._isHandlingEndOfSpin, 20f);
			int stars = 0;
			for (int r = 0; r < 5; r++)
				for (int row = 0; row < 3; row++)
				{
					// row + 1 maps a visible row to the reel's symbol list, whose first entry
					// isn't one of the three rows checked.
					bool star = sm._reels[r]._finalOverlaySymbols[row] == SymbolValue.Xp_Star;
					stars += star ? 1 : 0;
					Assert.Equal(star, sm._reels[r]._symbolsFromTopToBottom[row + 1].GetComponentsInChildren<CustomOverlayAnimations>().Length == 1);
				}
			Assert.Equal(sm._model._amountStarsXp, stars);
			// Each star adds 0.2 * 100 = 20 xp times the VIP multiplier: two stars at multiplier 1
			// add 40 on top of the bet's xp.
			Assert.Equal(xp + sm._model._lastBetAmountXp + 0.2 * 100 * stars * Brain.instance._vipManagerModel.GetCurrentXpMultiplier(), Brain.instance._xp._expAmount, 3);
			PaylineResult[] lineWins = sm._model._currentPaylineResults.Where(w => w._match == PaylineResultMatchType.InARow).ToArray();
			foreach (PaylineResult win in lineWins)
				for (int c = 0; c < win._symbolPositions.Length; c++)
					Assert.Equal(SymbolValue.None, sm._reels[c]._finalOverlaySymbols[win._symbolPositions[c]]);
			starsBesideLineWins = stars > 0 && lineWins.Length > 0;
		}
		Assert.True(starsBesideLineWins);
	}
}
