/// <summary>
/// Index of each win kind in DynamicTuningManager's per-kind counters (0..3); the capitalised names
/// are the same indexes under the ForcedWinType names.
/// </summary>
public enum ForcedWinTypeArray
{
	regularWin = 0,
	bigWin = 1,
	scatter = 2,
	bonus = 3,
	Win = regularWin,
	BigWin = bigWin,
	Scatter = scatter,
	Bonus = bonus
}
