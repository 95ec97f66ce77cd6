using System.Text;
using UnityEngine;

/// <summary>
/// The player's past tournament results. TournamentDataManager requests them as it opens the
/// screen; they are written out (tournament and prizes) once they arrive.
/// </summary>
public class TournamentHistoryScreen : FullScreenWindow
{
    public TextBoxProxy _historyText;

    private TournamentUserScore[] _shownHistory;

    public override void Start()
    {
        base.Start();
        DoneLoading();
    }

    void Update()
    {
        TournamentUserScore[] history = TournamentDataManager.instance != null ? TournamentDataManager.instance._tournamentHistory : null;
        if (history == null || history == _shownHistory)
            return;
        _shownHistory = history;

        StringBuilder sb = new StringBuilder();
        foreach (TournamentUserScore score in history)
        {
            if (score != null)
                sb.AppendFormat("{0}: {1:N0} coins, {2:N0} XP\n", score.key, score.coinPrize, score.xpPrize);
        }
        if (_historyText != null)
            _historyText.text = sb.ToString();
    }
}
