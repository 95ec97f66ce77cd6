/// <summary>
/// Forced win kinds as powers of two: data files number them 1, 2, 3... (ForcedWin turns n into
/// 2^(n-1)) and dynamic tuning adds them up as flags.
/// </summary>
public enum ForcedWinType
{
	None = 0,
	Win = 1,
	BigWin = 2,
	Bonus = 4,
	Scatter = 8,
	ExpandingWildOnTheLastReel = 16
}
