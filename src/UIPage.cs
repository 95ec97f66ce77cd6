using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(CanvasGroup))]
[RequireComponent(typeof(GridLayoutGroup))]
public class UIPage : MonoBehaviour
{
	public int _id;
	public GameObject _columnPrefab;

	[HideInInspector]
	public bool _readyForFrames;

	private UICenterOnChild _centerObj;
	private CanvasGroup _canvasGroup;
	private ScrollRect _scrollRect;
	private GridLayoutGroup _group;
	private RectTransform _mRect;


	[HideInInspector]
	public int _columns = 3;
	[HideInInspector]
	public int _itemsPerColumn = 2;

	[Range(0.0f, 1.0f)]
	public float _alpha = 1.0f;
	public float _outsideAlpha = 0.5f;
	public float _fadeSpeed = 0.5f;
	public bool _autoWidth = true;
	public bool _autoHeight = true;
	public bool _animateTiles = true;

	[HideInInspector]
	public bool __animateTiles = true;
	public float _animationDelay = 0.015f;

	public List<UIColumn> _columnList = new List<UIColumn>();
	public readonly List<UITileBase> _tiles = new List<UITileBase>();

	public CanvasGroup _canvas { get { if (_canvasGroup == null) _canvasGroup = GetComponent<CanvasGroup>(); return _canvasGroup; } }
	public RectTransform _rect { get { if (_mRect == null) _mRect = gameObject.GetComponent< RectTransform>(); return _mRect; } }
	public UICenterOnChild _center { get { if (_centerObj == null) { _centerObj = GetComponentInParent<UICenterOnChild>(); if (_centerObj != null) _centerObj.onCenter += OnCentered; } return _centerObj; } set { if (_centerObj == null) { _centerObj = value; if (_centerObj != null) _centerObj.onCenter += OnCentered; } } }
	private ScrollRect _scroll { get { if (_scrollRect == null) _scrollRect = UITools.FindInParents<ScrollRect>(gameObject); return _scrollRect; } }

	private void Awake()
	{
		_group = GetComponent<GridLayoutGroup>();
		if (GameSettings.instance != null)
		{
			_columns = GameSettings.instance._columnsPerPage;
			_itemsPerColumn = GameSettings.instance._itemsPerColumn;
			_group.cellSize = GameSettings.instance._tiledLobbyCellSize;
		}
		else
		{
			Debug.LogError("GameSettings.instance == null");
		}

		for (int i = 0; i < _columns; ++i)
		{
			GameObject go = UITools.AddChild(transform, _columnPrefab);
			go.SetActive(true);
			UIColumn column = go.GetComponent<UIColumn>();
			column._maxItems = _itemsPerColumn;
			_columnList.Add(column);
		}
	}

	private void OnEnable()
	{
		if (_autoHeight || _autoWidth)
			Resize();
	}

	private void Start()
	{
	}

	private void OnDestroy()
	{
		if (_center != null)
			_center.onCenter -= OnCentered;

		for (int i = 0; i < _tiles.Count; ++i)
		{
			UITileBase tile = _tiles[i];
			if (UILobby.instance._tiles.Contains(tile))
				UILobby.instance._tiles.Remove(tile);
		}
	}

	private void OnCentered(GameObject centeredObject)
	{
		if (gameObject == null)
			return;

		if (centeredObject != null && centeredObject != gameObject)
		{
			Disable();
		}
		else
		{
			if (!_canvas.interactable)
			{
				Enable();
				if (_animateTiles && __animateTiles)
					Animate();
			}
		}
	}

	public void Disable()
	{
		_canvas.interactable = false;
		_canvas.blocksRaycasts = false;

		TweenAlpha.Begin(gameObject, _fadeSpeed, _outsideAlpha);

		for (int i = 0; i < _tiles.Count; ++i)
		{
			UITileBase tile = _tiles[i];

			if (tile._lockSprite != null)
			{
				Color color = Color.white;
				color.a = 0.0f;
				tile._lockSprite.color = color;
			}

			if (tile._card != null)
			{
				tile._card.MakeGrayed();
			}

			if (tile._cardBorder != null)
				tile._cardBorder.Fade();

		}
	}

	public void Enable()
	{
		_canvas.interactable = true;
		_canvas.blocksRaycasts = true;

		TweenAlpha.Begin(gameObject, _fadeSpeed, 1.0f);

		for (int i = 0; i < _tiles.Count; ++i)
		{
			UITileBase tile = _tiles[i];

			if (tile._lockSprite != null)
				tile._lockSprite.color = Color.white;

			if (tile._card != null)
				tile._card.MakeAnimated();

			if (tile._cardBorder != null)
				tile._cardBorder.Restore();
		}
	}

	public void Animate()
	{
		CancelInvoke("DoAnimation");
		Invoke("DoAnimation", 0.1f);
	}

	private void DoAnimation()
	{
		for (int i = 0; i < _tiles.Count; ++i)
		{
			UITileBase tile = _tiles[i];
			tile.AnimateIn(i * _animationDelay, true);
		}
	}

	public void Clear()
	{
		for (int i = 0; i < _columnList.Count; ++i)
		{
			UIColumn column = _columnList[i];
			column.Resize(0);

			for (int c = column._cachedTransform.childCount - 1; c >= 0; --c)
				Destroy(column._cachedTransform.GetChild(c).gameObject);
		}

		_tiles.Clear();
	}

	public UITileBase AddItem(int id, Tile data)
	{
		GameObject prefab = null;

		if (data.promo)
			prefab = UILobby.instance._promoTile;
		else
			prefab = UILobby.instance._defaultTile;
			

		for (int i = 0; i < _columnList.Count; i++)
		{
			UIColumn column = _columnList[i];

			if (!column._isFull)
			{
				if (((data.tall && column._childs == 0) || (!data.tall || data.promo)))
				{
					
					SlotMachineLobbyConfig themeConfig = null;

					themeConfig = UiManager.GetThemeLobbyConfig(data.theme);

					GameObject go = UITools.AddChild(column._cachedTransform, prefab);
					go.name = string.Format("{0}_{1}-{2}", data.theme, id.ToString("00", System.Globalization.CultureInfo.InvariantCulture), data.tall ? "Tall" : "Small");

					UITileBase tile = go.GetComponent<UITileBase>();
					tile._page = this;
					tile._themeConfig = themeConfig;
					tile._theme = data.theme;

					ThemeSelectorCard cardPrefab = ThemeSelectorCardProvider.GetThemeSelectorArt(data.theme);

					if (cardPrefab != null)
					{
						Transform backgroundTransform = Utils.InstantiateAsChild(cardPrefab.transform, tile._backgroundSprite.transform);
						ThemeSelectorCard card = backgroundTransform.GetComponent<ThemeSelectorCard>();

						if(card != null)
						{
							card._rotatorIndex = i;
							card._rotatorTotal = _columnList.Count;

							card.ResetRotator();

							tile._card = card;

							#if !UNITY_WEBGL && !UNITY_FLASH && !UNITY_EDITOR
							if (card._mask != null)
							{
								int cardId = (_id * _columns + i) % 8;
								cardId = (int)Mathf.Pow(2, cardId);
								card._mask.SetUniqueId(cardId);
							}
							#endif
						}

						tile.Set(data, cardPrefab);
					}
					
					if (themeConfig != null)
						tile.SetTag(themeConfig._tagType);

					StartCoroutine(CreateBorderDelayed(tile));

					int xpLevel = DataPersister.instance._data.xpLevel;
					UILobby.instance.ResetLockedStatusForTheme(tile, xpLevel);

					int tall = i-1;
					if(tall >=0){
						UIColumn column1 = _columnList[tall];
						if (!column1._isFull)
						{
							column1.Resize();
						}
					}

					_tiles.Add(tile);

					return tile;
				}
			}
		}

		return null;
	}

	IEnumerator CreateBorderDelayed(UITileBase baseTile)
	{
		yield return 1;
		
		_readyForFrames = true;
		baseTile.UpdateBorder();
	}

	public void UpdateBorders()
	{
		foreach (UITileBase tile in _tiles)
		{
			tile.UpdateBorder();
		}
	}

	public bool HasSpace(Tile tile)
	{
		for (int i = 0; i < _columnList.Count; i++)
		{
			if ((tile.tall && _columnList[i]._childs == 0) || !tile.tall)
			{
				if (!_columnList[i]._isFull)
					return true;
			}
		}

		return false;
	}

	public void Resize()
	{
		if (_autoHeight || _autoWidth)
		{
			if (_group != null && _scroll != null)
			{
				Vector2 size = Vector2.zero;
				size.x = _group.cellSize.x;
				size.y = _group.cellSize.y;

				RectTransform scrollRect = _scroll.GetComponent<RectTransform>();

				if (_autoHeight)
				{					
					size.y = scrollRect.rect.height;
				}

				if (_autoWidth)
				{
#if UNITY_WINRT && !UNITY_EDITOR
					int marginAditional = Screen.width > 1340 ? 0 : 80; 

					size.x = (int)scrollRect.rect.width / _columns - marginAditional;
#else
					size.x = (int)scrollRect.rect.width / _columns - _group.spacing.x;
#endif

				}

				size.x += UILobby.instance._pagePadding;

				_group.cellSize = size;
			}
		}
	}

	public void SetAlpha(float alpha)
	{
		if (_canvas != null)
		{
			if (_canvas.alpha != alpha)
				_canvas.alpha = alpha;
		}
	}
}
