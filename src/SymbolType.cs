/// <summary>
/// Symbol groups by value range: Low up to Low7, Mid up to Mid7, Hi above.
/// </summary>
public enum SymbolType
{
	Low,
	Mid,
	Hi
}
