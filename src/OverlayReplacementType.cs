/// <summary>
/// Why a board cell may not get an overlay symbol: None (free), Payline (on a winning line),
/// Special (special symbol, blank or tall part).
/// </summary>
public enum OverlayReplacementType
{
	None,
	Payline,
	Special
}
