/*
 * Turns one row of a tuning table into player-state filters and a forced spin outcome for the slot
 * machine. The constructor parses the row into optional low/high ranges and flags.
 * MeetsLimitFilters compares those ranges against persisted player data, session counters in
 * DynamicTuningManager and the tournament manager, and returns false at the first range that
 * fails. Activate then either opens a multi-spin respin window or forces a single win or deny
 * through the symbol collection model. MarkActivated stores activation counts and timestamps in
 * persisted data, keyed by experiment name plus any positive promo number, and later filter calls
 * read them to enforce one-time, timed and daily-capped triggering.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using FC;

public class DynamicTuning {
	private int idx;
	/// <summary>
	/// Each limit array holds [low, high] from two adjacent columns. It is null when either column
	/// is empty, which turns that filter off. A negative bound turns off only its own side.
	/// </summary>
	private int[] limitLevel;
	private double[] limitCredits;
	private double[] limitTotalCoinsBet;
	private float[] limitTimeInSession;
	private int[] limitSpinsInSession;
	private double[] limitTotalCoinsBetInSession;
	private double[] limitTodayYesterdayMaxCoins;
	private double[] limitCurrentCoinsOverYesterdayTodayMaxCoins;
	private double[] limitCurrentCoinsOverTodayMaxCoins;
	private double[] limitCurrentCoinsOverSessionStart;
	private string[] limitSlotMachineTheme;
	private string limitSlotMachineThemeString;
	private int[] limitSpinsSinceLastWin;
	private int[] limitSpinsSinceLastBigWin;
	private int[] limitSpinsSinceLastBonus;
	private int[] limitSpinsSinceLastScatter;
	private int[] limitTimeSinceLastWin;
	private int[] limitTimeSinceLastBigWin;
	private int[] limitTimeSinceLastBonus;
	private int[] limitTimeSinceLastScatter;
	private int[] limitUSDSpend;

	private int[] limitNumPlayersInTournament;
	private float[] limitTournamentRankPercentage;
	/// <summary>
	/// Single-column tri-state: -1 (an empty cell) ignores tournament status, 0 requires not being
	/// in a tournament, and 1 or more requires being in one.
	/// </summary>
	private int limitInTournament;

	private int[] limitUSDSpendToday;
	private int[] limitSpinsSinceSpend;

	// This is alittle confusing, but means to play the theme with this tournament. The plan is to have a single theme with a tournament algorithm
	// turned on, so associate it with a promotion here. There's probably a better system, but this is our first time with Dynamic tuning.
	private bool playingThemeWithTournament;

	private bool instantPopPromo = false;

	// Prevents standard promotions that aren't instant pop promotions from popping
	private bool promoBlock = false;

	//RespinUntilWinSpins
	private int numberOfSpinsToApplyTuning = 0;
	/// <summary>
	/// Passed together with improveSpin to ForceOdds when the respin roll in Activate succeeds.
	/// </summary>
	private int numberOfRespins = 0;
	/// <summary>
	/// Activate compares this against a roll divided by 100, so the value is a fraction: 0.25 means
	/// about a quarter of the spins in the window.
	/// </summary>
	private float percentChanceRespin = 0;
	private bool improveSpin = false;

	//ForceBigWinOneInNSpins
	private int timeBetweenTriggers = 0;
	/// <summary>
	/// timeBetweenTriggers above is the number of minutes between activations, and -1 means trigger
	/// once. ParseInt returns -1 for an empty cell, so a blank column also selects the one-time
	/// mode. maxTriggersPerDay caps the stored activation count, and 0 or less turns the cap off.
	/// </summary>
	private int maxTriggersPerDay = 0;
	private int promoToDisplay = 0;

	private string resultPayout;
	private string resultReel;
	private ForcedWinType resultForcedWin;
	private ForcedWinType resultForcedDeny;
	private string experimentName;
	private string experimentVariant;
	/// <summary>
	/// Spins left in the current respin window. While this is above zero, MeetsLimitFilters passes
	/// without checking anything, and each Activate call decrements it.
	/// </summary>
	private int _numberOfSpinsToApplyTuningCounter = 0;

	private Brain _brain;
	private DynamicTuningManager _dtm;
	private TournamentDataManager _tdm;

	/// <summary>
	/// cols is read by pre-increment, so cols[0] is skipped and the row needs at least 71 entries,
	/// up to cols[70] for promoBlock. Columns are positional: moving any line here shifts every
	/// field after it.
	/// </summary>
	public DynamicTuning(Brain brain, int idx, string[] cols) {
		_brain = brain;
		_dtm = DynamicTuningManager.instance;
		_tdm = _brain._tdm;
		
		this.idx			= idx;

		int i = 0;
		experimentName = cols[++i];
		experimentVariant = cols[++i];
		promoToDisplay = ParseInt(cols[++i]);
		limitSlotMachineThemeString = cols[++i];
		// An empty theme cell leaves the list null. MeetsLimitFilters then skips theme filtering,
		// because it tests the raw string first.
		if(!string.IsNullOrEmpty(limitSlotMachineThemeString)) {
			string[] themes = limitSlotMachineThemeString.Split(HelperMethods.SPLIT_COMMA);
			if(themes != null && themes.Length > 0)
				limitSlotMachineTheme = themes;
			else
				limitSlotMachineTheme = null;
		}
		else {
			limitSlotMachineTheme = null;
		}
		resultPayout	    = cols[++i];
		resultReel		    = cols[++i];
		// C# evaluates arguments left to right, so each pair takes its low bound from the first
		// column and its high bound from the next one; here those are cols[7] and cols[8].
		limitLevel			= ParseInt(cols[++i], cols[++i]);
		limitCredits		= ParseDouble(cols[++i], cols[++i]);
		limitTotalCoinsBet	= ParseDouble(cols[++i], cols[++i]);
		limitTimeInSession	= ParseFloat(cols[++i], cols[++i]);
		limitSpinsInSession = ParseInt(cols[++i], cols[++i]);
		limitTotalCoinsBetInSession = ParseDouble(cols[++i], cols[++i]);
		limitTodayYesterdayMaxCoins = ParseDouble(cols[++i], cols[++i]); 
		limitCurrentCoinsOverYesterdayTodayMaxCoins = ParseDouble(cols[++i], cols[++i]);
		limitCurrentCoinsOverTodayMaxCoins = ParseDouble(cols[++i], cols[++i]);
		limitCurrentCoinsOverSessionStart = ParseDouble(cols[++i], cols[++i]);

		limitSpinsSinceLastWin		= ParseInt(cols[++i], cols[++i]);
		limitSpinsSinceLastBigWin	= ParseInt(cols[++i], cols[++i]);
		limitSpinsSinceLastBonus	= ParseInt(cols[++i], cols[++i]);
		limitSpinsSinceLastScatter	= ParseInt(cols[++i], cols[++i]);

		limitTimeSinceLastWin		= ParseInt(cols[++i], cols[++i]);
		limitTimeSinceLastBigWin	= ParseInt(cols[++i], cols[++i]);
		limitTimeSinceLastBonus		= ParseInt(cols[++i], cols[++i]);
		limitTimeSinceLastScatter	= ParseInt(cols[++i], cols[++i]);

		limitUSDSpend = ParseInt(cols[++i], cols[++i]);
		limitUSDSpendToday = ParseInt(cols[++i], cols[++i]);
		limitSpinsSinceSpend = ParseInt(cols[++i], cols[++i]);

		limitNumPlayersInTournament	= ParseInt(cols[++i], cols[++i]);
		limitTournamentRankPercentage = ParseFloat(cols[++i], cols[++i]);
		// Single column: an empty cell gives -1, which MeetsLimitFilters treats as no tournament
		// requirement.
		limitInTournament			= ParseInt(cols[++i]);

		// Each mask uses four columns (win, big win, bonus, scatter). Forced wins come from
		// cols[54] to cols[57] and forced denies from cols[58] to cols[61].
		resultForcedWin		= ParseForcedWinType(cols[++i], cols[++i], cols[++i], cols[++i]);
		resultForcedDeny	= ParseForcedWinType(cols[++i], cols[++i], cols[++i], cols[++i]);

		// A flag is on only for the exact integer 1. Empty cells parse to -1 and read as off.
		playingThemeWithTournament = ParseInt(cols[++i]) == 1 ? true : false;
		instantPopPromo = ParseInt(cols[++i]) == 1 ? true : false;

		// Empty cells here give -1, so a blank spin count sends Activate down the forced win/deny
		// path instead of the respin window.
		numberOfSpinsToApplyTuning 	= ParseInt(cols[++i]);
		numberOfRespins 			= ParseInt(cols[++i]);
		percentChanceRespin 		= ParseFloat(cols[++i]);
		improveSpin					= ParseInt(cols[++i]) == 1 ? true : false;

		timeBetweenTriggers = ParseInt(cols[++i]);
		maxTriggersPerDay = ParseInt(cols[++i]);

		promoBlock = ParseInt(cols[++i]) == 1 ? true : false;

		FC.Debug.Log("New Dynamic Tuning: " + ToString());
	}

	public override string ToString () {
		// Arguments are positional, and the format string uses them out of order: idx is {45} and
		// experimentName is {52}. A new field must be appended as {53}, not inserted. Null ranges
		// print as empty text.
		return string.Format(@"DynamicTuning {52} idx({45}) " +
		                     "level({0}-{1}) " +
		                     "credits({2}-{3}) " +
		                     "totalCoinsBet({4}-{5}) " +
		                     "timeInSession({6}-{7}) " +
		                     "spinsInSession({8}-{9}) " +
		                     "coinsBetInSession({10}-{11}) " +
		                     "todayYesterdayMaxCoins({12}-{13}) " +
		                     "currentCoinsOverTodayYesterdayMaxCoins({14}-{15}) " +
		                     "theme({16}) " +
		                     "spins({17}-{18}, {19}-{20}, {21}-{22}, {23}-{24}) " +
		                     "time({25}-{26}, {27}-{28}, {29}-{30}, {31}-{32}) " +
		                     "usdSpend({37}-{38}) " +
		                     "numPlayersTourney({39}-{40}) " +
		                     "tourneyRankP({41}-{42}) " +
		                     "inTourney({43}) " +
		                     "spendToday({46}-{47}) " +
		                     "spinsSinceSpend({48}-{49}) " +
		                     "promo({44}) " +
		                     "payout({33}) " +
		                     "reel({34}) " +
		                     "forcedWins({35}) " +
		                     "forcedDeny({36}) " +
		                     "playingThemeWithTournament({50}) " +
		                     "instantPopPromo({51})", 
									limitLevel != null ? limitLevel[0].ToString() : string.Empty,
									limitLevel != null ? limitLevel[1].ToString() : string.Empty,
									limitCredits != null ? limitCredits[0].ToString() : string.Empty,
									limitCredits != null ? limitCredits[1].ToString() : string.Empty,
									limitTotalCoinsBet != null ? limitTotalCoinsBet[0].ToString() : string.Empty,
									limitTotalCoinsBet != null ? limitTotalCoinsBet[1].ToString() : string.Empty,
									limitTimeInSession != null ? limitTimeInSession[0].ToString() : string.Empty,
									limitTimeInSession != null ? limitTimeInSession[1].ToString() : string.Empty,
									limitSpinsInSession != null ? limitSpinsInSession[0].ToString() : string.Empty,
									limitSpinsInSession != null ? limitSpinsInSession[1].ToString() : string.Empty,
									limitTotalCoinsBetInSession != null ? limitTotalCoinsBetInSession[0].ToString() : string.Empty,
									limitTotalCoinsBetInSession != null ? limitTotalCoinsBetInSession[1].ToString() : string.Empty,
									limitTodayYesterdayMaxCoins != null ? limitTodayYesterdayMaxCoins[0].ToString() : string.Empty,
									limitTodayYesterdayMaxCoins != null ? limitTodayYesterdayMaxCoins[1].ToString() : string.Empty,
									limitCurrentCoinsOverYesterdayTodayMaxCoins != null ? limitCurrentCoinsOverYesterdayTodayMaxCoins[0].ToString() : string.Empty,
									limitCurrentCoinsOverYesterdayTodayMaxCoins != null ? limitCurrentCoinsOverYesterdayTodayMaxCoins[1].ToString() : string.Empty,
									limitSlotMachineThemeString,
									limitSpinsSinceLastWin != null ? limitSpinsSinceLastWin[0].ToString() : string.Empty, 
									limitSpinsSinceLastWin != null ? limitSpinsSinceLastWin[1].ToString() : string.Empty, 
									limitSpinsSinceLastBigWin != null ? limitSpinsSinceLastBigWin[0].ToString() : string.Empty, 
									limitSpinsSinceLastBigWin != null ? limitSpinsSinceLastBigWin[1].ToString() : string.Empty, 
									limitSpinsSinceLastBonus != null ? limitSpinsSinceLastBonus[0].ToString() : string.Empty, 
									limitSpinsSinceLastBonus != null ? limitSpinsSinceLastBonus[1].ToString() : string.Empty, 
									limitSpinsSinceLastScatter != null ? limitSpinsSinceLastScatter[0].ToString() : string.Empty, 
									limitSpinsSinceLastScatter != null ? limitSpinsSinceLastScatter[1].ToString() : string.Empty,
									limitTimeSinceLastWin != null ? limitTimeSinceLastWin[0].ToString() : string.Empty,
									limitTimeSinceLastWin != null ? limitTimeSinceLastWin[1].ToString() : string.Empty,
									limitTimeSinceLastBigWin != null ? limitTimeSinceLastBigWin[0].ToString() : string.Empty,
									limitTimeSinceLastBigWin != null ? limitTimeSinceLastBigWin[1].ToString() : string.Empty,
									limitTimeSinceLastBonus	!= null ? limitTimeSinceLastBonus[0].ToString() : string.Empty,
									limitTimeSinceLastBonus	!= null ? limitTimeSinceLastBonus[1].ToString() : string.Empty,
									limitTimeSinceLastScatter != null ? limitTimeSinceLastScatter[0].ToString() : string.Empty,
									limitTimeSinceLastScatter != null ? limitTimeSinceLastScatter[1].ToString() : string.Empty,
									resultPayout,
									resultReel,
									resultForcedWin,
									resultForcedDeny,
									limitUSDSpend != null ? limitUSDSpend[0].ToString() : string.Empty,
									limitUSDSpend != null ? limitUSDSpend[1].ToString() : string.Empty,
									limitNumPlayersInTournament != null ? limitNumPlayersInTournament[0].ToString() : string.Empty,
									limitNumPlayersInTournament != null ? limitNumPlayersInTournament[1].ToString() : string.Empty,
									limitTournamentRankPercentage != null ? limitTournamentRankPercentage[0].ToString() : string.Empty,
									limitTournamentRankPercentage != null ? limitTournamentRankPercentage[1].ToString() : string.Empty,
									limitInTournament,
									promoToDisplay,
									idx,
									limitUSDSpendToday != null ? limitUSDSpendToday[0].ToString() : string.Empty,
									limitUSDSpendToday != null ? limitUSDSpendToday[1].ToString() : string.Empty,
									limitSpinsSinceSpend != null ? limitSpinsSinceSpend[0].ToString() : string.Empty,
									limitSpinsSinceSpend != null ? limitSpinsSinceSpend[1].ToString() : string.Empty,
									playingThemeWithTournament,
									instantPopPromo,
									experimentName
		                     );
	}

	/// <summary>
	/// Empty or null input gives the -1 sentinel, not 0. Any other text that is not an integer
	/// makes int.Parse throw, which stops construction of the row.
	/// </summary>
	private int ParseInt(string str) {
		if(string.IsNullOrEmpty(str))
			return -1;
		return int.Parse(str);
	}

	/// <summary>
	/// Returns null unless both bounds are present. A range with only one end set must put -1 in
	/// the other column rather than leave it blank.
	/// </summary>
	private int[] ParseInt(string strLow, string strHigh) {
		if(string.IsNullOrEmpty(strLow) ||
		   string.IsNullOrEmpty(strHigh))
			return null;
		return new int[2]{int.Parse(strLow), int.Parse(strHigh)};
	}

	private double[] ParseDouble(string strLow, string strHigh) {
		if(string.IsNullOrEmpty(strLow) ||
		   string.IsNullOrEmpty(strHigh))
			return null;
		// The invariant culture makes a decimal point parse the same way on devices whose locale
		// uses a comma.
		return new double[2]{double.Parse(strLow, System.Globalization.CultureInfo.InvariantCulture), double.Parse(strHigh, System.Globalization.CultureInfo.InvariantCulture)};
	}

	private float ParseFloat (string str) {
		if(string.IsNullOrEmpty(str))
			return -1f;
		return float.Parse(str, System.Globalization.CultureInfo.InvariantCulture);
	}

	private float[] ParseFloat (string strLow, string strHigh) {
		if(string.IsNullOrEmpty(strLow) ||
		   string.IsNullOrEmpty(strHigh))
			return null;
		return new float[2]{float.Parse(strLow, System.Globalization.CultureInfo.InvariantCulture), float.Parse(strHigh, System.Globalization.CultureInfo.InvariantCulture)};
	}

	/// <summary>
	/// Builds a flag mask by adding each member whose column is exactly "1". Any other text, such
	/// as "true" or "01", leaves that member out. With all four columns blank the result is 0, and
	/// Activate forces nothing from this mask.
	/// </summary>
	private ForcedWinType ParseForcedWinType(string strWin, string strBigWin, string strBonus, string strScatter) {
		int total = 0;
		if(!string.IsNullOrEmpty(strWin) && strWin == "1") total += (int)ForcedWinType.Win; 
		if(!string.IsNullOrEmpty(strBigWin) && strBigWin == "1") total += (int)ForcedWinType.BigWin;
		if(!string.IsNullOrEmpty(strBonus) && strBonus == "1") total += (int)ForcedWinType.Bonus;
		if(!string.IsNullOrEmpty(strScatter) && strScatter == "1") total += (int)ForcedWinType.Scatter;
		return (ForcedWinType)total;
	}

	public bool IsJoinThemeTuning () {
		return playingThemeWithTournament;
	}

    public string GetExperimentName()
    {
        return experimentName;
    }

    public string GetExperimentVariant()
    {
        return experimentVariant;
    }

	public bool BlocksNormalPromos () {
		// Blocks only for one-time tunings (timeBetweenTriggers == -1) that have promoBlock set,
		// and only until an activation time exists. When the key is absent, TryGetValue leaves
		// MinValue, which reads as never activated. For a positive promoToDisplay the key matches
		// the one MarkActivated writes, so the block lifts after the first recorded activation.
		if(promoBlock && _brain._pd != null && timeBetweenTriggers == -1 && _brain._pd.lastDynamicTuningActivationTime != null) {
			DateTime tempPurchaseDate = DateTime.MinValue;
			_brain._pd.lastDynamicTuningActivationTime.TryGetValue(experimentName + promoToDisplay.ToString(), out tempPurchaseDate);
			if(tempPurchaseDate == DateTime.MinValue) {
				FC.Debug.Log("NORMAL PROMOS ARE BEING BLOCKED BY DYNAMIC TUNING");
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Returns true only when every configured filter passes. The checks run in order and return
	/// false at the first failure. A null range, or a single-column limit of -1, skips its check.
	/// </summary>
	public bool MeetsLimitFilters(string theme, float usdSpentToday, float usdSpentTotal, float timeSinceSessionStart) {
		PersistedData pd = _brain._pd;

		// An open respin window bypasses every filter, including the timer and the daily cap. The
		// remaining spins of a window still fire even if the player's state no longer matches.
		if(_numberOfSpinsToApplyTuningCounter > 0) { 
			FC.Debug.Log("Dynamic Tuning " + experimentName + " Returning because we have more spin counters left! Left: " + _numberOfSpinsToApplyTuningCounter);
			return true;
		}

		if(timeBetweenTriggers > 0 || timeBetweenTriggers == -1) {
			// tempPurchaseDate is filled only when promoToDisplay > 0, because the && below
			// short-circuits. With no promo number it stays MinValue, and the timer check below
			// compares against MinValue and passes.
			DateTime tempPurchaseDate = DateTime.MinValue;
			if(pd.lastDynamicTuningActivationTime == null) {
				// Creating the dictionary here changes persisted data. MarkActivated writes into
				// this dictionary without creating it.
				pd.lastDynamicTuningActivationTime = new Dictionary<string, DateTime>();
			}

			// If we have a promoToDisplay, then we need to append both the experimentName and promoToDisplay for the check
			string name = experimentName;
			if(promoToDisplay > 0) {
				name += promoToDisplay.ToString();
			}

			// If we are trigger 1 time, and we have already triggered before, return out early
			if(promoToDisplay > 0 && pd.lastDynamicTuningActivationTime.TryGetValue(name, out tempPurchaseDate) && timeBetweenTriggers == -1) {
				// One-time mode: with a positive promo number, any recorded activation time rules
				// the tuning out permanently.
				return false;
			}

			// If we are triggering a promo on a timer, check to see if its time to activate again
			if(timeBetweenTriggers > 0 && tempPurchaseDate.AddMinutes(timeBetweenTriggers) > DateTime.UtcNow) {
				// Timed mode: the tuning stays blocked until the interval has passed since the
				// stored UTC time. For example, a last activation at 10:00 with 30 minutes stays
				// blocked until 10:30.
				return false;
			}
		}
		if(maxTriggersPerDay > 0) {
			if(pd.dynamicTuningActivations == null) {
				pd.dynamicTuningActivations = new Dictionary<string, int>();
			}
			string countName = experimentName;
			if(promoToDisplay > 0) {
				countName += promoToDisplay.ToString();
			}
			int count = 0;
			// A missing key leaves count at 0. With a cap of 3 and 3 stored activations the filter
			// fails. Nothing in this class resets the count.
			pd.dynamicTuningActivations.TryGetValue(countName, out count);
			if(count >= maxTriggersPerDay) {
				return false;
			}
		}
		// Every pair below uses the same range rule. A value fails if low >= 0 and value < low, or
		// if high >= 0 and value > high, so both bounds are inclusive. For example, level range
		// [10, -1] rejects level 9 and accepts 10 and above with no ceiling.
		if(limitLevel != null) {
			if((limitLevel[0] >= 0 && (limitLevel[0] > pd.xpLevel)) ||
			   (limitLevel[1] >= 0 && (limitLevel[1] < pd.xpLevel)))
				return false;
		}

		if(limitCredits != null) {
			if((limitCredits[0] >= 0 && (limitCredits[0] > pd.numCoins)) ||
			   (limitCredits[1] >= 0 && (limitCredits[1] < pd.numCoins)))
				return false;
		}

		if(limitTotalCoinsBet != null) {
			if((limitTotalCoinsBet[0] >= 0 && (limitTotalCoinsBet[0] > pd.totalCoinsBet)) ||
			   (limitTotalCoinsBet[1] >= 0 && (limitTotalCoinsBet[1] < pd.totalCoinsBet)))
				return false;
		}

		if(limitTimeInSession != null) {
			// timeSinceSessionStart is divided by 60 and floored, so 150 gives 2, and the range is
			// compared in whole units of 60.
			float minutesInSession = Mathf.Floor(timeSinceSessionStart / 60);
			if((limitTimeInSession[0] >= 0 && (limitTimeInSession[0] > minutesInSession)) ||
			   (limitTimeInSession[1] >= 0 && (limitTimeInSession[1] < minutesInSession)))
				return false;
		}

		if(limitSpinsInSession != null) {
			int totalSpins = _dtm._totalSpinsInSession;
			if((limitSpinsInSession[0] >= 0 && (limitSpinsInSession[0] > totalSpins)) ||
			   (limitSpinsInSession[1] >= 0 && (limitSpinsInSession[1] < totalSpins)))
				return false;
		}

		if(limitTotalCoinsBetInSession != null) {
			double totalBet = _dtm._totalBetInSession;
			if((limitTotalCoinsBetInSession[0] >= 0 && (limitTotalCoinsBetInSession[0] > totalBet)) ||
			   (limitTotalCoinsBetInSession[1] >= 0 && (limitTotalCoinsBetInSession[1] < totalBet)))
				return false;
		}

		if(limitTodayYesterdayMaxCoins != null) {
			double maxCoins = _dtm._maxCoinsTodayYesterday;

			if((limitTodayYesterdayMaxCoins[0] >= 0 && (limitTodayYesterdayMaxCoins[0] > maxCoins)) ||
			   (limitTodayYesterdayMaxCoins[1] >= 0 && (limitTodayYesterdayMaxCoins[1] < maxCoins)))
				return false;
		}

		if(limitCurrentCoinsOverYesterdayTodayMaxCoins != null) {
			// This filter and the next two compare the current balance as a ratio of a reference
			// value (the today/yesterday peak, today's peak, or the balance at session start), not
			// as an absolute amount.
			double maxCoins = pd.numCoins / _dtm._maxCoinsTodayYesterday;
			if((limitCurrentCoinsOverYesterdayTodayMaxCoins[0] >= 0 && (limitCurrentCoinsOverYesterdayTodayMaxCoins[0] > maxCoins)) ||
			   (limitCurrentCoinsOverYesterdayTodayMaxCoins[1] >= 0 && (limitCurrentCoinsOverYesterdayTodayMaxCoins[1] < maxCoins)))
				return false;
		}

		if(limitCurrentCoinsOverTodayMaxCoins != null) {
			double maxCoins = pd.numCoins / pd.maxCoinsToday;
			if((limitCurrentCoinsOverTodayMaxCoins[0] >= 0 && (limitCurrentCoinsOverTodayMaxCoins[0] > maxCoins)) ||
			   (limitCurrentCoinsOverTodayMaxCoins[1] >= 0 && (limitCurrentCoinsOverTodayMaxCoins[1] < maxCoins)))
				return false;
		}

		if(limitCurrentCoinsOverSessionStart != null) {
			double maxCoins = pd.numCoins / _brain._credits._startCredits;
			if((limitCurrentCoinsOverSessionStart[0] >= 0 && (limitCurrentCoinsOverSessionStart[0] > maxCoins)) ||
			   (limitCurrentCoinsOverSessionStart[1] >= 0 && (limitCurrentCoinsOverSessionStart[1] < maxCoins)))
				return false;
		}

		// Any occurrence of Global in the theme cell turns theme filtering off. Otherwise the
		// theme must pass a substring test on the raw cell and then an exact match against the
		// split list. For example, with entries Dragon and Tiger, the theme Tig passes the first
		// test but fails the second.
		if(!string.IsNullOrEmpty(limitSlotMachineThemeString) && !limitSlotMachineThemeString.Contains("Global")) {
			if(!limitSlotMachineThemeString.Contains(theme))
				return false;
			if(limitSlotMachineTheme != null && limitSlotMachineTheme.Length > 0) {
				bool themeFound = false;
				for(int i = 0; i < limitSlotMachineTheme.Length; i++) {
					if(limitSlotMachineTheme[i] == theme) {
						themeFound = true;
						break;
					}
				}
				if(!themeFound) {
					return false;
				}
			}
		}

		// Spins and time since XXXX
		if(limitSpinsSinceLastWin != null &&
			((limitSpinsSinceLastWin[0] >= 0 && (limitSpinsSinceLastWin[0] > _dtm.GetSpinsSinceWinType(ForcedWinTypeArray.Win))) ||
			(limitSpinsSinceLastWin[1] >= 0 && (limitSpinsSinceLastWin[1] < _dtm.GetSpinsSinceWinType(ForcedWinTypeArray.Win)))))
			return false;
		if(limitSpinsSinceLastBigWin != null &&
			((limitSpinsSinceLastBigWin[0] >= 0 && (limitSpinsSinceLastBigWin[0] > _dtm.GetSpinsSinceWinType(ForcedWinTypeArray.BigWin))) ||
			(limitSpinsSinceLastBigWin[1] >= 0 && (limitSpinsSinceLastBigWin[1] < _dtm.GetSpinsSinceWinType(ForcedWinTypeArray.BigWin)))))
			return false;
		if(limitSpinsSinceLastBonus != null &&
			((limitSpinsSinceLastBonus[0] >= 0 && (limitSpinsSinceLastBonus[0] > _dtm.GetSpinsSinceWinType(ForcedWinTypeArray.Bonus))) ||
			(limitSpinsSinceLastBonus[1] >= 0 && (limitSpinsSinceLastBonus[1] < _dtm.GetSpinsSinceWinType(ForcedWinTypeArray.Bonus)))))
			return false;
		if(limitSpinsSinceLastScatter != null &&
			((limitSpinsSinceLastScatter[0] >= 0 && (limitSpinsSinceLastScatter[0] > _dtm.GetSpinsSinceWinType(ForcedWinTypeArray.Scatter))) ||
			(limitSpinsSinceLastScatter[1] >= 0 && (limitSpinsSinceLastScatter[1] < _dtm.GetSpinsSinceWinType(ForcedWinTypeArray.Scatter)))))
			return false;

		// Same range rule, this time against minutes since the last win of each type as reported
		// by DynamicTuningManager. The getter is called once for each bound.
		if(limitTimeSinceLastWin != null &&
			((limitTimeSinceLastWin[0] >= 0 && (limitTimeSinceLastWin[0] > _dtm.GetMinutesSinceWinType(ForcedWinTypeArray.Win))) ||
			(limitTimeSinceLastWin[1] >= 0 && (limitTimeSinceLastWin[1] < _dtm.GetMinutesSinceWinType(ForcedWinTypeArray.Win)))))
			return false;
		if(limitTimeSinceLastBigWin != null &&
			((limitTimeSinceLastBigWin[0] >= 0 && (limitTimeSinceLastBigWin[0] > _dtm.GetMinutesSinceWinType(ForcedWinTypeArray.BigWin))) ||
			(limitTimeSinceLastBigWin[1] >= 0 && (limitTimeSinceLastBigWin[1] < _dtm.GetMinutesSinceWinType(ForcedWinTypeArray.BigWin)))))
			return false;
		if(limitTimeSinceLastBonus != null &&
			((limitTimeSinceLastBonus[0] >= 0 && (limitTimeSinceLastBonus[0] > _dtm.GetMinutesSinceWinType(ForcedWinTypeArray.Bonus))) ||
			(limitTimeSinceLastBonus[1] >= 0 && (limitTimeSinceLastBonus[1] < _dtm.GetMinutesSinceWinType(ForcedWinTypeArray.Bonus)))))
			return false;
		if(limitTimeSinceLastScatter != null &&
			((limitTimeSinceLastScatter[0] >= 0 && (limitTimeSinceLastScatter[0] > _dtm.GetMinutesSinceWinType(ForcedWinTypeArray.Scatter))) ||
			(limitTimeSinceLastScatter[1] >= 0 && (limitTimeSinceLastScatter[1] < _dtm.GetMinutesSinceWinType(ForcedWinTypeArray.Scatter)))))
			return false;

		if(limitUSDSpend != null) {
			// Spend is rounded up, so 4.01 counts as 5 and passes a lower bound of 5. The same
			// rounding applies to today's spend below.
			int usdSpend = Mathf.CeilToInt(usdSpentTotal);
			if((limitUSDSpend[0] >= 0 && (limitUSDSpend[0] > usdSpend)) ||
			   (limitUSDSpend[1] >= 0 && (limitUSDSpend[1] < usdSpend)))
				return false;
		}

		if(limitNumPlayersInTournament != null) {
			int numPlayersInTournament = 0;
			if(_tdm != null && _tdm.InTournament()) {
				numPlayersInTournament = _tdm.NumPlayersInTournament();
			}
			// When a player-count range is set, not being in a tournament leaves the count at 0,
			// and that fails the filter outright, even if the lower bound is 0 or turned off.
			if(numPlayersInTournament == 0) return false;
			if((limitNumPlayersInTournament[0] >= 0 && (limitNumPlayersInTournament[0] > numPlayersInTournament)) ||
			   (limitNumPlayersInTournament[1] >= 0 && (limitNumPlayersInTournament[1] < numPlayersInTournament)))
				return false;
		}

		if(limitTournamentRankPercentage != null) {
			float tournamentRankPercentage = -1;
			if(_tdm != null && _tdm.InTournament()) {
				tournamentRankPercentage = _tdm.YourRankPercent();
			}
			// -1 marks that there is no tournament, and it fails the filter before the range is
			// checked.
			if(tournamentRankPercentage == -1) return false;
			if((limitTournamentRankPercentage[0] >= 0 && (limitTournamentRankPercentage[0] > tournamentRankPercentage)) ||
			   (limitTournamentRankPercentage[1] >= 0 && (limitTournamentRankPercentage[1] < tournamentRankPercentage)))
				return false;
		}

		if(limitInTournament >= 0) {
			bool inTournament = false;
			if(_tdm != null && _tdm.InTournament()) {
				inTournament = true;
			}
			if(limitInTournament >= 1) {
				if(!inTournament) return false;
			}
			else {
				if(inTournament) return false;
			}
		}

		if(limitUSDSpendToday != null) {
			int usdSpend = Mathf.CeilToInt(usdSpentToday);
			if((limitUSDSpendToday[0] >= 0 && (limitUSDSpendToday[0] > usdSpend)) ||
			   (limitUSDSpendToday[1] >= 0 && (limitUSDSpendToday[1] < usdSpend)))
				return false;
		}

		if(limitSpinsSinceSpend != null) {
			// A count of -1 from the manager fails the filter before the range comparison.
			if(_dtm._spinsSincePurchase == -1) return false;
			if((limitSpinsSinceSpend[0] >= 0 && (limitSpinsSinceSpend[0] > _dtm._spinsSincePurchase)) ||
			   (limitSpinsSinceSpend[1] >= 0 && (limitSpinsSinceSpend[1] < _dtm._spinsSincePurchase)))
				return false;
		}

		FC.Debug.Log("Dynamic Tuning + " + experimentName + " Returning true! Will apply tuning!");

		return true;
	}

	/// <summary>
	/// Unlike MeetsLimitFilters, this honours Global only when the split list is non-empty; a null
	/// or empty list returns false first.
	/// </summary>
	private bool HasTheme(string theme) {
		if(limitSlotMachineTheme == null || limitSlotMachineTheme.Length == 0)
			return false;
		if(limitSlotMachineThemeString.Contains("Global"))
			return true;
		for(int i = 0; i < limitSlotMachineTheme.Length; i++) {
			if(theme == limitSlotMachineTheme[i])
				return true;
		}
		return false;
	}

	/// <summary>
	/// An empty promo cell parses to -1, so only a positive promo number counts.
	/// </summary>
	public bool PromoTuning () {
		return promoToDisplay > 0;
	}

	public bool DisplayPromo (bool fromLobby = false) {
		return false;
	}

	/// <summary>
	/// Records one activation under the key that MeetsLimitFilters reads: experimentName, plus
	/// promoToDisplay when it is positive. Both persisted dictionaries are written directly.
	/// MeetsLimitFilters creates them when a timer or a daily cap is configured.
	/// </summary>
	public void MarkActivated () {
		// If we have a promoToDisplay, then we need to append both the experimentName and promoToDisplay for the check
		string name = experimentName;
		if(promoToDisplay > 0) {
			name += promoToDisplay.ToString();
		}

		// We track completions per day so we need to increment it
		int currCount = 0;
		if(_brain._pd.dynamicTuningActivations.TryGetValue(name, out currCount)) {
			_brain._pd.dynamicTuningActivations[name] = ++currCount;
		}
		else {
			_brain._pd.dynamicTuningActivations.Add(name, 1);
		}

		// Track the last time we showed this specific type of DT so we can have a timer in between occurances
		if(_brain._pd.lastDynamicTuningActivationTime.ContainsKey(name)) {
			// Stored in UTC to match the DateTime.UtcNow comparison in MeetsLimitFilters.
			_brain._pd.lastDynamicTuningActivationTime[name] = DateTime.UtcNow;
		}
		else {
			_brain._pd.lastDynamicTuningActivationTime.Add(name, DateTime.UtcNow);
		}
	}

	/// <summary>
	/// firstActivation set to true opens the respin window and records the activation. Later calls
	/// with false only use up spins from the window. When numberOfSpinsToApplyTuning is 0 or less,
	/// nothing is recorded here, so timers and daily caps see no activation from this path.
	/// </summary>
	public void Activate (bool firstActivation = true) {
		DisplayPromo();

		if(firstActivation && numberOfSpinsToApplyTuning > 0)
			_numberOfSpinsToApplyTuningCounter = numberOfSpinsToApplyTuning;

		if(firstActivation && numberOfSpinsToApplyTuning > 0) {
			MarkActivated();
		}

		SymbolCollectionManagerModel danSym = _brain._slotMachineModel._symbolCollectionManagerModel;
		
		// Handle respins
		if(numberOfSpinsToApplyTuning > 0 ) {
			// The first call also decrements. With N = 3 the counter goes from 3 to 2 here, and
			// two more calls with firstActivation false bring it to 0, after which
			// MeetsLimitFilters applies its filters again.
			_numberOfSpinsToApplyTuningCounter--;


			// The roll is divided by 100 so it can be compared with percentChanceRespin as a
			// fraction. It comes from the brain's _secureRnd.
			float randChance = _brain._secureRnd.Range(0, 100) / 100.0f;
			FC.Debug.Log("DynamicTuning: Potentially affecting spin. Rand: " + randChance + " Percent chance: " + percentChanceRespin);

			// The test uses <=, so a roll equal to the chance still fires: with a chance of 0.25,
			// a roll of 0.25 forces the odds.
			if(randChance <= percentChanceRespin) {
				danSym.ForceOdds(improveSpin, numberOfRespins);
			}
		}
		// Otherwise it's the first one, alter odds normally
		else {
			// Tests bits 1, 2, 4 and 8 in order and forces only the first bit that is set,
			// checking the win mask before the deny mask at each bit. For example, a win mask with
			// bits 2 and 4 and a deny mask with bit 1 forces a deny for bit 1 at i = 0 and stops.
			// With both masks at 0, nothing is forced.
			for(int i = 0; i < 4; i++) {
				int temp = Mathf.RoundToInt(Mathf.Pow(2, i));
				if((resultForcedWin & (ForcedWinType)temp) == (ForcedWinType)temp) {
					danSym.ForceWin((ForcedWinType)temp);
					break;
				}
				else if((resultForcedDeny & (ForcedWinType)temp) == (ForcedWinType)temp) {
					danSym.ForceWin((ForcedWinType)temp, true);
					break;
				}
			}
		}
	}
}
