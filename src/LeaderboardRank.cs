/// <summary>
/// One row of a tournament leaderboard, in the server's short names: r rank (zero-based from the
/// server), s score, g player guid, f Facebook id, n name; guestPicture is set on the client for
/// players without a Facebook picture.
/// </summary>
public class LeaderboardRank
{
	public long r;
	public double s;
	public string g;
	public string f;
	public string n;
	public string guestPicture;

	public bool IsCurrentPlayer()
	{
		return DataPersister.instance != null && DataPersister.instance._data != null
			&& !string.IsNullOrEmpty(g) && g == DataPersister.instance._data.guid;
	}
}
