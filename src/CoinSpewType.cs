/// <summary>
/// Arc of the coins flying to the balance: upwards, or mirrored downwards.
/// </summary>
public enum CoinSpewType
{
	Normal,
	NormalReversed
}
