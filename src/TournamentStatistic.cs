/// <summary>
/// Counters for total bet, score, spins, big wins and bonus diamonds, all starting at zero.
/// </summary>
public class TournamentStatistic
{
	public double totalBet = 0d;
	public double score = 0d;
	public int numSpins = 0;
	public int numBigWins = 0;
	public double bonusGameDiamonds = 0;
}
