/// <summary>
/// The kind of bonus game a theme has, for the paytable texts.
/// </summary>
public enum SlotMachineBonusGameType
{
	None,
	OldBonus,
	Pachinko,
	ProgressivePick
}
