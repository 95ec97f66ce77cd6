/*
 * Computes hourly bonus amounts, cooldowns and gift values. The constructor registers
 * GotTuningData with TuningDataManager. That callback stores the tuning data and parses its
 * hourlyBonus text into a per-level table, so methods that read bonusTuning or that table work
 * only after it has run. GetBonusAmount and GetBonusTime read Brain instead.
 */
using UnityEngine;
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

using Facebook.MiniJSON;
using Json = Facebook.MiniJSON;

using FeatherSdk;

using com.FenleRex.FromSlotsFw.DataPersistance;
using ClientModel;

using UILoad = FCUILoadCommon;

public class BonusModel
{	
	[XmlIgnore]
	private static float BONUS_TIME = 60 * 60 * 4;  // 4 hours
	[XmlIgnore]
	private static float BONUS_TIME_PAYER = 60*60*3; // 3 hours for the payer

	/// <summary>
	/// Serves as the fallback per-level amount and as the rounding step in GetProgressionBonus.
	/// </summary>
	const float _DEFAULT_BONUS_AMOUNT = 100f;
	
	const float BONUS_COINS = 2000f;
	public const float BONUS_COINS_PER_COLLECTION_ITEM = 1000f;

	public const float COIN_GIFT_AMT_MOD = 0.10f; // 10%
	public const float COIN_FEEDGIFTBACK_AMT_MOD = 0.075f; // 7.5%

	/// <summary>
	/// Rebuilt by ParseBonusAmountsForLevels, and null until tuning data first arrives.
	/// </summary>
	private Dictionary<int, float> _bonusAmountForLevel;

	private TuningData _tuningData;

	private Brain _brain;

	public BonusModel(Brain brain)
	{
		_brain = brain;
		TuningDataManager.instance.AddOnGotTuningDataCallback(GotTuningData);
	}

	private void GotTuningData(TuningData tuningData)
	{
		_tuningData = tuningData;
		
		ParseBonusAmountsForLevels(tuningData.hourlyBonus);
	}

	public int GetTotalFriends()
	{
		int totalFriends = 0;

		return totalFriends;
	}

	private float[] GetTuning()
	{
		return _tuningData.bonusTuning;
	}

	public bool GetFbLoggedIn()
	{
		return SocialNetworkFacebook._loggedIn;
	}

	public int GetCollectionItems()
	{
		int numCollItems = 0;

		return numCollItems;
	}

	public int GetTotalFriendsCapped()
	{
		return Mathf.Min(GetTotalFriends(), Mathf.RoundToInt(GetTuning()[10]));
	}

	public string GetTotalFriendsCappedStr()
	{
		float[] tuning = GetTuning();
		int friends = GetTotalFriends();
		int cap = Mathf.RoundToInt(tuning[10]);
		// With a cap of 50, 49 friends shows "49" and 50 shows "MAX".
		if (friends < cap)
		{
			return friends.ToString();
		}else
		{
			return "MAX";
		}
	}

    public float GetFriendBonus()
    {
        return 0;
    }

	/// <summary>
	/// Example: level 10, divisor 5, curve 1234, 50 per level, fixed 500 and a Facebook part of
	/// 200. (10/5)^2*1234 = 4936 rounds to 4900, and adding 500 + 500 + 200 gives 6100. The
	/// Facebook part is zero when logged out.
	/// </summary>
	public float GetProgressionBonus(int collxLevelMod = 0)
	{
		float level = (float) GetCollectionItems() + (float) collxLevelMod;
		bool fbLoggedIn = GetFbLoggedIn();
		float[] tuning = GetTuning();
		float fixedBonus = tuning[5];
		int fbBonus = fbLoggedIn ? Mathf.RoundToInt(tuning[6]) : 0;
		float levelDivisor = tuning[7];
		float bonusPerLevel = tuning[8];
		float curveFactor = tuning[9];

		// round the curve part to the nearest 100
		return Mathf.Round(Mathf.Round(Mathf.Pow(level / levelDivisor, 2f) * curveFactor / _DEFAULT_BONUS_AMOUNT) * _DEFAULT_BONUS_AMOUNT
		                   + bonusPerLevel * level + fixedBonus + fbBonus);
	}

	public float GetBonusAmount(int collxLevelMod = 0)
	{
        // Reads only Brain's fixed hourly bonus times the current VIP point multiplier.
        float bonusAmount = _brain._gameConsts.FIXED_HOURLY_BONUS * _brain._vipManagerModel.GetCurrentVipPointMultiplier();
        return bonusAmount;
    }

	public float GetFreeCoinReqGiftAmount()
	{
		// Gift amounts are shares of GetProgressionBonus: 6100 gives 610 at 0.10 and 457.5 at
		// 0.075.
		return (float) GetProgressionBonus () * COIN_GIFT_AMT_MOD;
	}

	public float GetFreeCoinFeedGiftAmount()
	{
		return (float) GetProgressionBonus () *  COIN_GIFT_AMT_MOD;
	}

	public float GetFreeCoinFeedGiftBackAmount()
	{
		return (float) GetProgressionBonus () * COIN_FEEDGIFTBACK_AMT_MOD;
	}

	public static float GetBonusTime(Brain brain)
	{
        // Payers with VIP supported wait 10800 seconds; everyone else waits 14400.
        if (brain._vipManagerModel.IsVipSupported() && brain.IsPayer()) //do this only for the payers
        {
            return BONUS_TIME_PAYER;
        }
        
        return BONUS_TIME;
	}

	/// <summary>
	/// Get the amount of coins a user will receive for their hourly bonus.  This amount could differ per level.
	/// </summary>
	/// <returns>Amount of coins to give to the user</returns>
	/// <param name="level">Level number of the user</param>
	public float GetBonusAmountForLevel(int level)
	{
		// Missing levels fall back to 100. A null table, before any tuning data has arrived,
		// throws here.
		float amountToReturn = _DEFAULT_BONUS_AMOUNT;

		if (_bonusAmountForLevel.ContainsKey(level))
		{
			amountToReturn = _bonusAmountForLevel[level];
		}

		return amountToReturn;
	}

	public void ParseBonusAmountsForLevels(string data)
	{
		_bonusAmountForLevel = new Dictionary<int, float>();

		// Empty lines are removed, so str[0] below always exists.
		string[] lines = data.Split(new string[] { "\r\n", "\n" }, 
		                                    StringSplitOptions.RemoveEmptyEntries);
		foreach (string str in lines)
		{
			// commented out lines!
			if (str[0] == '#' || str[0] == '/')
			{
				continue;
			}

			// Lines are "level:amount" or "min-max:amount"; other shapes are logged and skipped.
			string[] vals = str.Split(new string[] {":"}, StringSplitOptions.RemoveEmptyEntries);

			if (vals.Length != 2)
			{
				FC.Debug.LogError("Bad bonus amount value input: " + str);
				continue;
			}

			int minVal, maxVal;

			if (vals[0].Contains("-"))
			{
				string[] levels = vals[0].Split(new string[] {"-"}, StringSplitOptions.RemoveEmptyEntries);
				minVal = int.Parse(levels[0]);
				maxVal = int.Parse(levels[1]);
			}
			else
			{
				minVal = int.Parse(vals[0]);
				maxVal = minVal;
			}

			// Invariant culture makes "1.5" parse the same in every locale. Malformed numbers
			// throw from Parse and abort the rest of the parse, while non-positive amounts or a
			// zero bound are only logged.
			float c = float.Parse(vals[1], System.Globalization.CultureInfo.InvariantCulture);

			// zero levels are rejected
			if (c > 0 && minVal != 0 && maxVal != 0)
			{
				// "5-10:250" sets levels 5 to 10 to 250, and a later line overwrites earlier
				// values for the same level.
				for (int i = minVal; i <= maxVal; i++)
				{
					if(_bonusAmountForLevel.ContainsKey(i))
					{
						_bonusAmountForLevel[i] = c;
					}
					else
					{
						_bonusAmountForLevel.Add(i, c);
					}
				}
			}
			else 
			{
				FC.Debug.LogError("Bad input: " + str);
			}
		}

		FC.Debug.Log("processed bonus amounts " + lines.Length);
	}
}
