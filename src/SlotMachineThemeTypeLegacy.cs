/// <summary>
/// Theme ids of old saves, which stored unlocked themes as numbers; Migrations turns the number
/// into the name, which is the theme's current string id.
/// </summary>
public enum SlotMachineThemeTypeLegacy
{
	piratescove,
	Zeus,
	KingArthur
}
