/// <summary>
/// One prize level of a tournament's payout table, as the server sends it; the client keeps the
/// table for the current tournament.
/// </summary>
public class TournamentPayoutLevel
{
}
