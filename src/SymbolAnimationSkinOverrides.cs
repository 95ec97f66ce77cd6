using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The skin each symbol's animations are drawn with when a mechanic changes it (the wild takes
/// the colour picked for free spins, and the default one back after).
/// </summary>
public class SymbolAnimationSkinOverrides : MonoBehaviour
{
	public static SymbolAnimationSkinOverrides instance;

	private Dictionary<SymbolValue, string> _skins = new Dictionary<SymbolValue, string>();

	private void Awake()
	{
		instance = this;
	}

	public void SetSkin(SymbolValue symbol, string skinName)
	{
		_skins[symbol] = skinName;
	}
}
