using System;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using UnityEngine;

/// <summary>
/// One cell of a reel (SlotReelDistance pools six per reel and recycles them while spinning).
/// Shows its symbol with the tk2d sprite, or with a pooled SymbolAnimation (_symbolIcon) for
/// symbols drawn with custom animations. A tall symbol is one animation attached to the cell of
/// its first part (the owner, _attachedTallSymbolOwner == this); the later parts are referenced by
/// the owner and the animation moves on to them when the owner scrolls away.
/// </summary>
public class SlotReelSymbol : MonoBehaviour
{
	public Transform _t;
	public tk2dSprite _sprite;
	public MeshRenderer _spriteMeshRenderer;
	public SpriteRenderer _spriteArt;
	public tk2dTextMesh _text;
	public tk2dSpriteAnimator _animationSprite;

	[HideInInspector] public SymbolValue _symbolValue;
	[HideInInspector] public int _reelId;
	[HideInInspector] public int _row;
	[HideInInspector] public int _reelStripPosition;
	[HideInInspector] public int _tallPos = -1;
	[HideInInspector] public int _tallSymbolHeight;
	[HideInInspector] public float _zOffset;
	[HideInInspector] public float _offscreenCameraDepthOffset;
	[HideInInspector] public Vector3 _finalPos;
	[HideInInspector] public int _uniqueMaskId;
	[HideInInspector] public bool _playSymbolAnimations = true;
	[HideInInspector] public bool _symbolTagChanged;
	[HideInInspector] public bool _wasModifiedDuringExpanding;

	[HideInInspector] public SymbolAnimation _symbolIcon;
	[HideInInspector] public Transform _attachedTallSymbol;
	[HideInInspector] public SlotReelSymbol _attachedTallSymbolOwner;
	[HideInInspector] public List<SlotReelSymbol> _attachedTallSymbolRefs = new List<SlotReelSymbol>();

	// expanding effects made for this cell
	private List<GameObject> _dummySymbols = new List<GameObject>();
	// world position before MoveToPosition, while moved
	private Vector3 _positionBeforeMove;
	private bool _moved;

	private void Awake()
	{
		_t = transform;
	}

	/// <summary>
	/// Stops every symbol animation playing for wins (the off-screen animations).
	/// </summary>
	public static void StopAllAnimations()
	{
		if (OffScreenCameras.instance != null)
		{
			OffScreenCameras.instance.ResetForSpin();
		}
	}

	#region Art

	/// <summary>
	/// Shows or hides the sprite; showing it gives back an animation shown in its place.
	/// </summary>
	public void SetSpriteVisible(bool visible)
	{
		if (visible && _symbolIcon != null)
		{
			SymbolPoolManager.ReturnToPool(_symbolIcon);
			_symbolIcon = null;
		}
		_sprite.gameObject.SetActive(visible);
	}

	/// <summary>
	/// Shows the symbol with its static art from the pool (the static prefab, else the
	/// animation) instead of the sprite.
	/// </summary>
	public void CreateStaticAnimation(SymbolSpriteData data)
	{
		SymbolAnimation prefab = data._symbolStaticPrefab != null ? data._symbolStaticPrefab : data._symbolAnimationPrefab;
		if (_symbolIcon != null)
		{
			SymbolPoolManager.ReturnToPool(_symbolIcon);
			_symbolIcon = null;
		}
		_sprite.gameObject.SetActive(false);
		if (prefab != null)
		{
			_symbolIcon = SymbolPoolManager.Get(prefab);
			PlaceIcon(Vector3.zero);
		}
	}

	/// <summary>
	/// Makes this cell the owner of a tall symbol drawn with one animation (the one for its height
	/// when the symbol has per-height art), placed at localPosition over the cells it covers.
	/// </summary>
	public SymbolAnimation AttachTallSymbolStaticAnimation(SymbolSpriteData data, Vector3 localPosition)
	{
		SymbolAnimation prefab = data._symbolStaticPrefab != null ? data._symbolStaticPrefab : data._symbolAnimationPrefab;
		if (data._dynamicHeightTallSymbols != null && data._dynamicHeightTallSymbols.Length > 0 && data._tallSymbolHeight > 0)
		{
			prefab = data._dynamicHeightTallSymbols[Mathf.Min(data._tallSymbolHeight, data._dynamicHeightTallSymbols.Length) - 1];
		}
		if (prefab == null)
		{
			return null;
		}
		if (_symbolIcon != null)
		{
			SymbolPoolManager.ReturnToPool(_symbolIcon);
		}
		_symbolIcon = SymbolPoolManager.Get(prefab);
		PlaceIcon(localPosition);
		_sprite.gameObject.SetActive(false);
		_attachedTallSymbol = _symbolIcon.transform;
		_attachedTallSymbolOwner = this;
		_tallPos = data._tallSymbolPosition;
		return _symbolIcon;
	}

	/// <summary>
	/// Adds a later part of this cell's tall symbol.
	/// </summary>
	public void AddTallSymbolReference(SlotReelSymbol part)
	{
		if (!_attachedTallSymbolRefs.Contains(part))
		{
			_attachedTallSymbolRefs.Add(part);
		}
		part._attachedTallSymbol = _attachedTallSymbol;
		part._attachedTallSymbolOwner = this;
	}

	/// <summary>
	/// When the owner leaves, hands the tall symbol's animation (staying where it is on screen)
	/// to the next part still on the reel, which becomes the owner of the rest. False when no
	/// part is left: the caller then gives the animation back.
	/// </summary>
	public bool TryReattachTallSymbol(SlotReelDistance reel)
	{
		SlotReelSymbol next = null;
		foreach (SlotReelSymbol part in _attachedTallSymbolRefs)
		{
			if (part != this && part._attachedTallSymbolOwner == this && Array.IndexOf(reel._symbolsList, part) >= 0)
			{
				next = part;
				break;
			}
		}
		if (next == null || _attachedTallSymbol == null)
		{
			return false;
		}
		_attachedTallSymbol.SetParent(next._t, true);
		next._attachedTallSymbol = _attachedTallSymbol;
		next._attachedTallSymbolOwner = next;
		next._symbolIcon = _symbolIcon;
		next._attachedTallSymbolRefs.Clear();
		foreach (SlotReelSymbol part in _attachedTallSymbolRefs)
		{
			if (part != next && part._attachedTallSymbolOwner == this)
			{
				next.AddTallSymbolReference(part);
			}
		}
		_symbolIcon = null;
		return true;
	}

	/// <summary>
	/// Hides the symbol's art (after delay seconds).
	/// </summary>
	public void HideSymbol(float delay = 0f)
	{
		if (delay > 0f)
		{
			StartCoroutine(HideSymbolLater(delay));
			return;
		}
		_sprite.gameObject.SetActive(false);
		if (_symbolIcon != null)
		{
			_symbolIcon.gameObject.SetActive(false);
		}
	}

	private IEnumerator HideSymbolLater(float delay)
	{
		yield return new WaitForSeconds(delay);
		HideSymbol();
	}

	/// <summary>
	/// Shows the symbol's art: its animation if it has one, else the sprite, unless the cell is
	/// blank or covered by a tall symbol.
	/// </summary>
	public void ShowSymbol()
	{
		if (_symbolIcon != null)
		{
			_symbolIcon.gameObject.SetActive(true);
			_sprite.gameObject.SetActive(false);
		}
		else
		{
			_sprite.gameObject.SetActive(_symbolValue != SymbolValue.None && (_attachedTallSymbol == null || _tallPos == -1));
		}
	}

	public void SetExpText(double amount)
	{
		_text.gameObject.SetActive(true);
		_text.text = amount.ToString("N0");
		_text.Commit();
	}

	public void HideText()
	{
		_text.gameObject.SetActive(false);
	}

	private void PlaceIcon(Vector3 localPosition)
	{
		Transform t = _symbolIcon.transform;
		t.SetParent(_t, false);
		t.localPosition = localPosition;
		t.localScale = Vector3.one;
		_symbolIcon.gameObject.ChangeLayer(gameObject.layer);
		_symbolIcon.SetMaskId(_uniqueMaskId);
	}

	#endregion

	#region Win animations

	/// <summary>
	/// Plays the symbol's win animation: its custom animation off screen, or the highlight with
	/// the symbol's sprite animation.
	/// </summary>
	public void PlaySymbolAnim(SymbolHighlight highlight, PaylineController.PaylineAnimationState state)
	{
		if (!_playSymbolAnimations || _symbolValue == SymbolValue.None)
		{
			return;
		}
		Symbol symbol = SlotMachine.instance._symbolCollectionManager._model.GetSymbolForSymbolId(_symbolValue);
		if (symbol._useCustomAnimationForSprite && symbol._symbolAnimation != null && OffScreenCameras.instance != null)
		{
			OffScreenCameras.instance.PlayAnimation(this, symbol, OffScreenCameras.AnimationSource.Normal, state);
		}
		else if (highlight != null)
		{
			if (symbol._anim != null && highlight._animSprite != null)
			{
				highlight._animSprite.Library = symbol._anim;
			}
			Vector3 position = _t.position;
			position.z = 0f;
			highlight.Setup(position, _reelId, _row - 1);
		}
	}

	public void HideCustomAnim()
	{
		if (OffScreenCameras.instance != null)
		{
			OffScreenCameras.instance.PauseAnimation(this);
		}
	}

	/// <summary>
	/// Shows the theme's payline effect on the cell, delay seconds from now, for one payline
	/// showing.
	/// </summary>
	public void PaylineHighlight(float delay)
	{
		StartCoroutine(PaylineHighlightCor(delay));
	}

	private IEnumerator PaylineHighlightCor(float delay)
	{
		yield return new WaitForSeconds(delay);
		GameObject prefab = SlotMachine.instance._themeConfig._fxPaylinePrefab;
		if (prefab != null)
		{
			GameObject fx = (GameObject)Instantiate(prefab);
			fx.transform.SetParent(_t, false);
			fx.transform.localPosition = Vector3.zero;
			Destroy(fx, SlotMachine._PAYLINE_ANIM_TIME);
		}
	}

	/// <summary>
	/// Plays the expansion of symbolInfo over the reel: its expanding animation off screen, or the
	/// theme's expand effect at position (for the board row symbolId).
	/// </summary>
	public void PlayExpandableSymbolAnim(Symbol symbolInfo, Vector3 position, int symbolId)
	{
		if (symbolInfo._expandingSymbolAnimation != null && OffScreenCameras.instance != null)
		{
			OffScreenCameras.instance.PlayAnimation(this, symbolInfo, OffScreenCameras.AnimationSource.Expanding);
			return;
		}
		GameObject prefab = SlotMachine.instance._themeConfig._fxExpandPrefab;
		if (prefab != null)
		{
			GameObject fx = (GameObject)Instantiate(prefab);
			fx.name = "expand_" + _reelId + "_" + symbolId;
			fx.transform.position = position;
			fx.transform.SetParent(_t, true);
			_dummySymbols.Add(fx);
		}
	}

	public void HideExpandingAnim()
	{
		foreach (GameObject fx in _dummySymbols)
		{
			if (fx != null)
			{
				fx.SetActive(false);
			}
		}
	}

	public void DestroyDummySymbols()
	{
		foreach (GameObject fx in _dummySymbols)
		{
			if (fx != null)
			{
				Destroy(fx);
			}
		}
		_dummySymbols.Clear();
	}

	#endregion

	#region Moving out of the reel

	/// <summary>
	/// Brings the symbol forward to depth z and moves it to position (world) in time seconds, at
	/// the given sprite scale and on the named layer (empty: unchanged); onArrived follows.
	/// </summary>
	public void MoveToPosition(float z, Vector3 position, float time, Vector3 scale, Action onArrived, string layerName)
	{
		if (!_moved)
		{
			_moved = true;
			_positionBeforeMove = _t.position;
		}
		Vector3 start = _t.position;
		start.z = z;
		_t.position = start;
		_sprite.scale = scale;
		if (!string.IsNullOrEmpty(layerName))
		{
			gameObject.ChangeLayer(layerName);
		}
		HOTween.To(_t, time, new TweenParms().Prop("position", position).OnComplete(() =>
		{
			if (onArrived != null)
			{
				onArrived();
			}
		}));
	}

	/// <summary>
	/// Puts a moved symbol back where it was, over time seconds when animate, and on the named
	/// layer, without hiding it meanwhile.
	/// </summary>
	public void RestorePositionNoBlink(bool animate, float time, string layerName)
	{
		if (!_moved)
		{
			return;
		}
		_moved = false;
		if (!string.IsNullOrEmpty(layerName))
		{
			gameObject.ChangeLayer(layerName);
		}
		HOTween.Kill(_t);
		if (animate && time > 0f)
		{
			HOTween.To(_t, time, new TweenParms().Prop("position", _positionBeforeMove));
		}
		else
		{
			_t.position = _positionBeforeMove;
		}
	}

	#endregion
}
