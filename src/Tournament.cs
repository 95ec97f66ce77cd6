using System;

/// <summary>
/// A tournament as the server lists it. Its key is "theme:shard:id"; tournament gifts carry the
/// key of their tournament in giftSource.
/// </summary>
public class Tournament
{
	public string key;
	public string theme;
	public DateTime startTime;
	public DateTime endTime;
	public double minBetAmount;
	public long numPlayers;
	public double prizePool;
	public double yourScore;
	public double yourBet;
	public long yourRank;

	public bool IsTournamentValidForTheme(string themeId)
	{
		return string.Equals(theme, themeId, StringComparison.OrdinalIgnoreCase);
	}

	public static string GetShardFromKey(string key)
	{
		if (string.IsNullOrEmpty(key))
		{
			return string.Empty;
		}
		string[] parts = key.Split(':');
		return parts.Length > 1 ? parts[1] : string.Empty;
	}

	public static string GetTournamentKeyFromGift(FreeGifts gift)
	{
		return gift == null ? null : gift.giftSource;
	}

	public override string ToString()
	{
		return string.Format("key({0}) theme({1}) {2:u} - {3:u} minBet({4}) players({5}) pool({6}) score({7}) rank({8})",
			key, theme, startTime, endTime, minBetAmount, numPlayers, prizePool, yourScore, yourRank);
	}
}
