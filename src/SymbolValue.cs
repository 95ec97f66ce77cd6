/// <summary>
/// Id of a reel symbol. The order is relied on: None is 0 (data and messages use 0 for "any
/// symbol"), Low1..Low7 and Mid1..Mid7 run contiguously (loops and Low/Mid/Hi ranges), the tuning
/// parser reads values 0..22, the paytable files everything up to Normal_Diamond as a normal
/// symbol, up to Hi_Boss as a mid symbol and the rest as high (special) symbols.
/// </summary>
public enum SymbolValue
{
	None,
	Low1,
	Low2,
	Low3,
	Low4,
	Low5,
	Low6,
	Low7,
	Mid1,
	Mid2,
	Mid3,
	Mid4,
	Mid5,
	Mid6,
	Mid7,
	Normal_Diamond,
	Hi_Boss,
	Hi_Wild,
	Hi_Scatter,
	Hi_Bonus,
	Hi_Special1,
	Hi_Special2,
	Xp_Star,
	Hi_Expanding_Wild,
	Hi_Expanding_Scatter,
	Scatter,
	Tournament_Symbol
}
