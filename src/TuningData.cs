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
	public string forceResults = string.Empty;
	public string dynamicTuning = string.Empty;
	public string jackpotPrizesPick2 = string.Empty;
	public List<float> coinPurchaseData;
	public List<string> promoSkus;
	public bool highDollarSku;
	public bool strictPdcv;
	public int tournaments;
}
