using System.Text;
using UnityEngine;

/// <summary>
/// The leaderboard around the player in a tournament. TournamentDataManager requests the rows as
/// it opens the screen; they are written out (rank, name, score) once they arrive.
/// </summary>
public class TournamentRankingScreen : FullScreenWindow
{
    public TextBoxProxy _ranksText;

    private LeaderboardRank[] _shownRanks;

    public override void Start()
    {
        base.Start();
        DoneLoading();
    }

    void Update()
    {
        LeaderboardRank[] ranks = TournamentDataManager.instance != null ? TournamentDataManager.instance._leaderboardRanks : null;
        if (ranks == null || ranks == _shownRanks)
            return;
        _shownRanks = ranks;

        StringBuilder sb = new StringBuilder();
        foreach (LeaderboardRank rank in ranks)
        {
            if (rank == null)
                continue;
            // The server counts ranks from zero.
            sb.AppendFormat("{0}{1}. {2}  {3:N0}\n", rank.IsCurrentPlayer() ? "> " : string.Empty, rank.r + 1, rank.n, rank.s);
        }
        if (_ranksText != null)
            _ranksText.text = sb.ToString();
    }
}
