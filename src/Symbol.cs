using System;
using UnityEngine;

/// <summary>
/// A theme's reel symbol as set up in the theme config: its value, name and paytable text, its
/// art (tk2d sprite, optional Unity sprite, tall-symbol sprites) and its animations.
/// </summary>
[Serializable]
public class Symbol
{
	/// <summary>
	/// How the paytable shows the symbol.
	/// </summary>
	[Serializable]
	public class PaytableHints
	{
		public bool _hidden;
		public bool _isMidSymbol;
		public bool _isTallSymbol;
		public bool _isExpandingSymbol;
		public bool _wholeScreen;
		public bool _duplicateInAllList;
		public bool _showPayoutsOnWholePage;
		public int _symbolHeight = 1;
		public string _caption = string.Empty;
		public string _captionDetails = string.Empty;
		public string _bodyText = string.Empty;
	}

	public SymbolValue _value;
	public string _name;
	public string _desc;
	// the line the first-spin tutorial shows under the symbol
	public string _hint;
	public PaytableHints _paytableHints = new PaytableHints();

	public tk2dSprite _sprite;
	public Sprite _spriteArt;
	public tk2dSprite[] _tallSymbolSprites;
	public tk2dSprite _expandingAnimationFrame;
	public tk2dSpriteAnimation _anim;

	public bool _useCustomAnimationForSprite;
	public SymbolAnimation _symbolAnimation;
	public SymbolAnimation _symbolStatic;
	public SymbolAnimation[] _dynamicHeightStaticSymbols;
	public SymbolAnimation _expandingSymbolAnimation;
	public bool _stackableShortSymbol;

	public float _zOffset;
	public float _offscreenCameraDepthOffset;

	/// <summary>
	/// Special symbols (wild, scatter, bonus, star...) are the ones above Hi_Boss: they pay
	/// through features rather than the payout lines.
	/// </summary>
	public static bool IsSpecialSymbol(SymbolValue value)
	{
		return value > SymbolValue.Hi_Boss;
	}
}
