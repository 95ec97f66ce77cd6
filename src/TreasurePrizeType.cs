/// <summary>
/// Kind of a prize. The numbers travel in gifts, posts and requests (prizeId), so they must not
/// change (GiftBoxRow and PersistedDataChangeInfoFacebook read 1001 coins, 1002 experience, 1050 VIP
/// points, 1052 keys).
/// </summary>
public enum TreasurePrizeType
{
	Error = -1,
	None = 0,
	NONE = None,
	CoinVariableAmount = 1001,
	ExperienceVariableAmount = 1002,
	Key = 1052,
	VIPPoints = 1050,
	MaxBet = 5
}
