/// <summary>
/// How a result matched. None (the default) means no win.
/// </summary>
public enum PaylineResultMatchType
{
	None,
	InARow,
	Scatter
}
