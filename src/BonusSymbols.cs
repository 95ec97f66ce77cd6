/*
 * Pays a bonus after a spin when the special symbol shows in a visible row of both the first and
 * the fifth reel. It hooks the slot machine's post-result event and checks those two reels. On a
 * match it credits four times the last bet in two halves and sprays coins from each matching
 * symbol, then plays a label animation.
 */
using System.Collections.Generic;
using FC;
using UnityEngine;

public class BonusSymbols : MonoBehaviour
{
	public WildsMultiplierAnimation _animationPrefab = null;

	private SymbolValue _specialSymbol = SymbolValue.Mid3;

	void Start()
	{
		SlotMachine.instance.OnAfterSpinResultCalculation += OnAfterSpinResultCalculation;
	}

	void OnDestroy()
	{
		SlotMachine.instance.OnAfterSpinResultCalculation -= OnAfterSpinResultCalculation;
	}

	void OnAfterSpinResultCalculation(List<PaylineResult> results, SpinResultSummary summary)
	{
		SlotReelSymbol symbol1 = null;
		SlotReelSymbol symbol2 = null;

		if (BonusSymbolOnBoard(SlotMachine.instance, out symbol1, out symbol2))
		{
			double winAmount = SlotMachine.instance._model._lastBetAmount * 4.00;
			PlayAnimation(symbol1, symbol2, winAmount);
		}
	}

	bool BonusSymbolOnBoard(SlotMachine machine, out SlotReelSymbol s1, out SlotReelSymbol s2)
	{
		s1 = null;
		s2 = null;
		// Reel index 4 is read below, so machines with fewer than five reels never pay this bonus.
		if (machine._reels.Count < 5)
		{
			return false;
		}

		bool gotOne = false;

		for (int reelNum = 0; reelNum < 2; reelNum++)
		{
			SlotReelDistance reel = reelNum == 0 ? machine._reels[0] : machine._reels[4];
			for (int symNum = 0; symNum < reel._model._numSymbolsVisible; symNum++)
			{
				// Entry 0 of the list is skipped, so the visible rows map to indices 1 through
				// _numSymbolsVisible.
				SlotReelSymbol symbol = reel._symbolsFromTopToBottom[symNum + 1];

				if (reelNum == 0)
				{
					if (symbol._symbolValue == _specialSymbol)
					{
						gotOne = true;
						// The loop does not stop here, so if several rows match, s1 ends up as the
						// lowest matching symbol on the first reel.
						s1 = symbol;
					}
				}

				else
				{
					if (reelNum == 1)
					{
						if (gotOne) //have to have seen the first special
						{
							if (symbol._symbolValue == _specialSymbol)
							{
								s2 = symbol;
								return true;
							}
						}
					}
				}
			}
		}

		return false;
	}

	void PlayAnimation(SlotReelSymbol s1, SlotReelSymbol s2, double winAmount)
	{
		// For example, a last bet of 250 gives a winAmount of 1000, so each symbol credits and
		// sprays 500.
		float credits = (float)(winAmount / 2.0);
		Brain.instance._credits.AddCredits(credits);
		Brain.instance._credits.AddCredits(credits);
		SpewManager.instance.SpewFakeCoins(credits, 0.7f, s1._t, Vector3.zero, CreditBalance.instanceTotalCredits, 0.4f, false, null, CoinSpewType.Normal, null, true);
		SpewManager.instance.SpewFakeCoins(credits, 0.7f, s2._t, Vector3.zero, CreditBalance.instanceTotalCredits, 0.4f, false, null, CoinSpewType.Normal, null, true);

		if (_animationPrefab != null)
		{
			WildsMultiplierAnimation theAnim = GameObject.Instantiate(_animationPrefab) as WildsMultiplierAnimation;
			if (theAnim != null)
			{
				theAnim._t.parent = this.transform;
				Vector3 p = theAnim._t.position;
				// The animation is placed at a fixed world position and half scale, not relative
				// to the symbols.
				p.x = 512;
				p.y = 384;
				theAnim._t.position = p;
				theAnim._t.localScale = new Vector3(0.5f, 0.5f, 0.5f);
				theAnim.Animate(string.Format("BONUS COINS {0}", winAmount.ToString("N0")), true);
			}
		}
	}
}
