using System.Collections.Generic;

/// <summary>
/// The server's answer to a posted score, in its short names: k tournament key, c number of
/// players, p prize pool, e seconds left, r the leaderboard rows around the player.
/// </summary>
public class LeaderboardResponse
{
	public string k;
	public long c;
	public double p;
	public long e;
	public List<LeaderboardRank> r;
}
