/// <summary>
/// Kind of a prize. The numbers travel in gifts, posts and requests (prizeId), so they must not
/// change.
/// </summary>
public enum TreasurePrizeType
{
	Error = -1,
	None = 0,
	NONE = None,
	CoinVariableAmount = 1,
	ExperienceVariableAmount = 2,
	Key = 3,
	VIPPoints = 4,
	MaxBet = 5
}
