/*
 * Credits a prize by its _type, with SyncType choosing the model (balances kept by Brain), the
 * on-screen view, or both. SetQuantity sets the amount and whether coins reach the bank, and
 * onGiven runs once the prize is handled.
 */
using System;
using UnityEngine;

/// <summary>
/// A prize object (coins, experience, keys, VIP points) given at the end of a mini game or a
/// level up. GivePrize credits the model, animates the view, or both.
/// </summary>
public class TreasurePrize : MonoBehaviour
{
	public TreasurePrizeType _type;
	public double _quantity;
	public TreasurePrizeAnimator _view;

	private bool _addToBank = true;

	public void SetQuantity(double quantity, bool addToBank)
	{
		_quantity = quantity;
		_addToBank = addToBank;
	}

	public void GivePrize(Action onGiven, SyncType sync)
	{
		Brain brain = Brain.instance;
		// SyncType.View means view only, SyncType.Model means model only, and any other value does
		// both.
		bool model = sync != SyncType.View;
		bool view = sync != SyncType.Model;

		switch (_type)
		{
			case TreasurePrizeType.CoinVariableAmount:
				// With _addToBank off, or in view-only mode, coins only raise the total-credits
				// display, so the bank is left untouched.
				if (model && _addToBank)
				{
					brain._credits.AddCredits(_quantity, view);
				}
				else if (view && CreditBalance.instanceTotalCredits != null)
				{
					CreditBalance.instanceTotalCredits.AddCredits(_quantity);
				}
				break;

			case TreasurePrizeType.ExperienceVariableAmount:
				if (model)
				{
					brain._xp.AddExperienceRaw(_quantity, view);
				}
				else if (brain._xp._view != null)
				{
					brain._xp._view.AddExperienceToView(_quantity);
				}
				break;

			case TreasurePrizeType.Key:
				if (model && brain._keyManager != null)
				{
					// The cast truncates, so a quantity of 2.7 adds 2 keys.
					brain._keyManager.AddKeys((int)_quantity, view);
				}
				break;

			case TreasurePrizeType.VIPPoints:
				if (model)
				{
					// The VIP multiplier is skipped, and the points are tagged as a level-up at
					// server time.
					brain._vipManagerModel.AddPointsNoMult((int)_quantity, TrackingEventSub2.level_up, ServerTimeManager.instance.GetServerTimeUtcNow(false));
				}
				break;

			default:
				FC.Debug.LogWarning("TreasurePrize.GivePrize: nothing to give for " + _type);
				break;
		}

		// This runs even for a type with nothing to give.
		if (onGiven != null)
		{
			onGiven();
		}
	}
}
