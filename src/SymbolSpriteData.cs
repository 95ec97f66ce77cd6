using UnityEngine;

/// <summary>
/// What a reel cell shows: the symbol value and the art to draw it with (tk2d sprite, Unity
/// sprite or custom animations), its place on the reel strip and within a tall symbol
/// (_tallSymbolPosition -1: not part of one), and an overlay symbol to put on it.
/// </summary>
public class SymbolSpriteData
{
	public SymbolValue _symbolValue;
	public tk2dSpriteCollectionData _collection;
	public int _spriteId;
	public Sprite _sprite;

	public int _reelStripPosition;
	public int _tallSymbolPosition = -1;
	public int _tallSymbolHeight;
	public tk2dSpriteCollectionData[] _tallSymbolCollections;
	public int[] _tallSymbolSpriteIds;
	public SymbolAnimation[] _dynamicHeightTallSymbols;
	public bool _stackableShortSymbol;

	public bool _useCustomAnimationForSprite;
	public SymbolAnimation _symbolAnimationPrefab;
	public SymbolAnimation _symbolStaticPrefab;
	public SymbolAnimation _expandingSymbolAnimation;

	public float _zOffset;
	public float _offscreenCameraDepthOffset;
	public SymbolValue _overlaySymbol = SymbolValue.None;

	/// <summary>
	/// A cell holding value, with no art yet (SymbolCollectionManagerModel fills it in).
	/// </summary>
	public SymbolSpriteData(SymbolValue value)
	{
		_symbolValue = value;
	}

	/// <summary>
	/// The art of a theme symbol: its tk2d sprite (collection and id) and its Unity sprite.
	/// </summary>
	public SymbolSpriteData(Symbol symbol)
	{
		_symbolValue = symbol._value;
		if (symbol._sprite != null)
		{
			_collection = symbol._sprite.Collection;
			_spriteId = symbol._sprite.spriteId;
		}
		_sprite = symbol._spriteArt;
	}
}
