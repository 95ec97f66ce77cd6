using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The leaderboard rows beside the reels during a tournament: one row per rank around the player
/// (_rows, written "rank. name score"), the player's own score, a loading slot shown while the
/// ranking is on its way, the point the earned points fly to, and the button to the full ranking.
/// </summary>
public class TournamentGameUiRankingSection : MonoBehaviour
{
    public TextBoxProxy[] _rows = new TextBoxProxy[0];
    public TextBoxProxy _playerScore;
    public GameObject _loadingSlot;
    public Transform _pointsHitTarget;

    public void ResetUi()
    {
        for (int i = 0; i < _rows.Length; i++)
        {
            if (_rows[i] != null)
                _rows[i].text = string.Empty;
        }
        if (_playerScore != null)
            _playerScore.text = "0";
        if (_loadingSlot != null)
            _loadingSlot.SetActive(false);
    }

    public void UpdateUi(List<LeaderboardRank> ranks)
    {
        if (_loadingSlot != null)
            _loadingSlot.SetActive(false);
        for (int i = 0; i < _rows.Length; i++)
        {
            if (_rows[i] == null)
                continue;
            LeaderboardRank rank = i < ranks.Count ? ranks[i] : null;
            // TournamentDataManager has made the server's ranks count from one.
            _rows[i].text = rank != null ? string.Format("{0}. {1}  {2:N0}", rank.r, rank.n, rank.s) : string.Empty;
            if (rank != null && rank.IsCurrentPlayer())
                UpdatePlayerScore(rank.s);
        }
    }

    public void UpdatePlayerScore(double score)
    {
        if (_playerScore != null)
            _playerScore.text = score.ToString("N0");
    }

    public void RankingButtonPressed()
    {
        TournamentDataManager.instance.ShowRankingScreen();
    }

    public Transform GetPointsHitTransform()
    {
        return _pointsHitTarget != null ? _pointsHitTarget : transform;
    }
}
