using System.Collections.Generic;

/// <summary>
/// The game's tuning, sent by the server (TuningDataManager): the seed of the secure random
/// generator that decides spins, the tables that are text (xp levels, hourly bonus by level,
/// forced results, dynamic tunings, level-up jackpot prizes) and the store and feature settings.
/// </summary>
public class TuningData
{
	public int rng;
	public string xpLevels = string.Empty;
	public string hourlyBonus = string.Empty;
	// BonusModel's progression bonus: [5] fixed, [6] Facebook extra, [7] level divisor, [8] per level, [9] curve, [10] friends cap
	public float[] bonusTuning;
	public string forceResults = string.Empty;
	public string dynamicTuning = string.Empty;
	public string jackpotPrizesPick2 = string.Empty;
	public List<float> coinPurchaseData;
	public List<string> promoSkus;
	public bool highDollarSku;
	public bool strictPdcv;
	public int tournaments;
}
