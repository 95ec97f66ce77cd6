using System.Collections.Generic;

/// <summary>
/// Sums up the spins of one stay on a slot machine and sends the summary as a play event, with
/// the feature wins (free spins, mini games) kept until then, when the player leaves the machine
/// or pauses the game.
/// </summary>
public class SpinTracking
{
	private ulong _spins;
	private double _totalBet;
	private ulong _wins;
	private double _totalPayout;
	private double _totalXp;
	private double _bestWinMultiple;
	private List<TrackingEvent> _featureWins = new List<TrackingEvent>();

	public void Reset()
	{
		_spins = 0;
		_totalBet = 0;
		_wins = 0;
		_totalPayout = 0;
		_totalXp = 0;
		_bestWinMultiple = 0;
		_featureWins.Clear();
	}

	/// <summary>
	/// A paid spin: its bet, coins won and xp earned.
	/// </summary>
	public void AddSpinResult(float bet, double payout, double xp)
	{
		_spins++;
		_totalBet += bet;
		_totalPayout += payout;
		_totalXp += xp;
		AddWinFrequency(bet, payout);
	}

	/// <summary>
	/// Counts a win (free spins report only this) and keeps the best win as a multiple of the bet.
	/// </summary>
	public void AddWinFrequency(float bet, double payout)
	{
		if (payout <= 0)
		{
			return;
		}
		_wins++;
		if (bet > 0 && payout / bet > _bestWinMultiple)
		{
			_bestWinMultiple = payout / bet;
		}
	}

	public void AddFeatureWin(TrackingEvent featureWin)
	{
		_featureWins.Add(featureWin);
	}

	/// <summary>
	/// Uploads the summary (why: the reason, e.g. "game paused") and the feature wins, if there
	/// was anything to report, and starts over.
	/// </summary>
	public void SendAndReset(string why)
	{
		if (_spins > 0 || _wins > 0)
		{
			TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.play)
			{
				sub3 = why,
				spins = _spins,
				bet = (ulong)_totalBet,
				wins = _wins,
				coin_source = (ulong)_totalPayout,
				exp_source = (ulong)_totalXp,
				win_multiple = (ulong)_bestWinMultiple
			}, true);
		}
		foreach (TrackingEvent featureWin in _featureWins)
		{
			TrackingEngine.UploadEvent(featureWin, true);
		}
		Reset();
	}
}
