using System.Collections.Generic;

/// <summary>
/// Totals of one spin, built by SlotMachineModel.GetSpinResultSummary from the payline results
/// and adjusted by the custom mechanics: coins won (_totalPayout), xp, free spins and mini-game
/// plays awarded with the results that gave them, the star result and tournament points.
/// </summary>
public class SpinResultSummary
{
	public double _totalPayout;
	public double _totalXp;
	public int _freeSpins;
	public int _minigamePlays;
	public List<PaylineResult> _freeSpinsPaylines = new List<PaylineResult>();
	public List<PaylineResult> _minigamePaylines = new List<PaylineResult>();
	public PaylineResult _bonusXp;
	public double _tournamentPoints;
	public string _tournamentKey;

	public SpinResultSummary()
	{
	}

	/// <summary>
	/// A summary of just a win amount (free spins total, big win message).
	/// </summary>
	public SpinResultSummary(double totalPayout)
	{
		_totalPayout = totalPayout;
	}
}
