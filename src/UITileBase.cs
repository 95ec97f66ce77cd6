/*
 * Base for a lobby theme tile: it holds the tile's UI references, its locked state, border and
 * tag, and registers itself in the lobby's tile list while enabled. The _isLocked setter drives
 * the lock visuals and calls UpdateBorder. UpdateBorder waits for the page's ready flag, then
 * swaps between locked and normal border prefabs and picks a tag. The download handlers update
 * status text, slider and animation, and AnimateIn staggers the entry animation.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(Button))]
public class UITileBase : MonoBehaviour, IPointerClickHandler
{
	public string _theme;

	public Image _titleSprite;
	public Image _backgroundSprite;

	public GameObject _lockObject;
	public tk2dSprite _lockSprite;
	public TMPro.TextMeshProUGUI _unlockText;
	public TMPro.TextMeshProUGUI _idText;
	public Text _statusText;
	public GameObject _status;
	public Slider _statusSlider;
	public Image _frame;
	public Animator _animator;
	public bool _waitingForDownload;
	public UIPage _page;

	[HideInInspector]
	public SlotMachineLobbyConfig _themeConfig;
	[HideInInspector]
	public ThemeSelectorArt _art;

	public ThemeSelectorCard _card;
	public ThemeSelectorCardBorder _cardBorder;
	public DownloadAnimationController _downloadAnimation;

	public string _animationLeft = "AnimateIn";
	public string _animationRight = "AnimateIn";
	public string _lockAnimationId = "Locked";

	[Range(0.0f, 1.0f)]
	public float _desaturation = 0.8f;

	protected bool _locked = true;

	private bool _borderIsLockedBorder;
	private Transform _border;

	public Image _themeTag;
	public Image _themeTagBg;
	private GameObject _themeTagGO;

	protected Button _button;

	protected int _leftAnim;
	protected int _rightAnim;
	protected int _lockAnim;

	protected Material _lockMaterial;

	protected DownloadRequestCallbackGroup callbacks;

	protected AnimationTriggers _triggers;

	protected ThemeSelectorCard _cardPrefab;

	/// <summary>
	/// On first use the setter copies the background material, so changing the effect amount
	/// affects only this tile's image. With _desaturation 0.8, locking sets _EffectAmount to 0.8
	/// and unlocking sets it to 0; the border and tag are refreshed each time.
	/// </summary>
	public virtual bool _isLocked { get { return _locked; } set { _locked = value; if (_lockObject != null) { _lockObject.SetActive(_locked); } if (_lockMaterial == null) { _lockMaterial = new Material(_backgroundSprite.material); _lockMaterial.hideFlags = HideFlags.DontSave; _backgroundSprite.material = _lockMaterial; } _lockMaterial.SetFloat("_EffectAmount", _locked ? _desaturation : 0.0f); UpdateBorder(); } }

	protected virtual void Awake()
	{
		_button = GetComponent<Button>();
		_triggers = _button.animationTriggers;

		HideStatus();

		// The names are hashed once for Animator calls; the left and right names both default to
		// "AnimateIn".
		_leftAnim = Animator.StringToHash(_animationLeft);
		_rightAnim = Animator.StringToHash(_animationRight);
		_lockAnim = Animator.StringToHash(_lockAnimationId);

		if (_statusSlider != null)
		{
			_statusSlider.value = 0.0f;
		}

		// Sets the field without the setter, so the lock object, material and border are untouched
		// until _isLocked is assigned.
		_locked = true;

		// HACK: lobby doesn't always have animator component
		if (_animator == null)
		{
			_animator = GetComponent<Animator>();
		}
	}
	
	protected virtual void OnEnable()
	{
		// The Contains check keeps the lobby list free of duplicates when the tile is enabled
		// again.
		if (!UILobby.instance._tiles.Contains(this))
			UILobby.instance._tiles.Add(this);
	}

	protected virtual void OnDisable()
	{
		if (UILobby.instance._tiles.Contains(this))
			UILobby.instance._tiles.Remove(this);
	}

	protected virtual void OnDestroy()
	{
		// Releases the sprites loaded through Resources in Set.
		if (_titleSprite != null)
			Resources.UnloadAsset(_titleSprite.sprite);

		if (_backgroundSprite != null)
			Resources.UnloadAsset(_backgroundSprite.sprite);
	}

	#region Interfaces

	/// <summary>
	/// Only logs; UITile overrides this with the real click handling.
	/// </summary>
	public virtual void OnPointerClick(PointerEventData eventData)
	{

		FC.Debug.Log("Tile Click " + _waitingForDownload + " / " + UiManager.instance.CanLeaveLobby() + " / "  + UiManager.instance._currentFullScreenWindow + " / "  + UiManager.instance._inStateTransition);
	}
	#endregion

	/// <summary>
	/// With a card prefab, the prefab is kept for border lookup and the background is made fully
	/// transparent. Without one, both images load from Resources: for scale factor 2 and theme Gold
	/// the path ends in "2x/GameSelection_Gold".
	/// </summary>
	public virtual void Set(Tile data, ThemeSelectorCard cardPrefab)
	{
		int scaleFactor = Brain.instance._scaleFactor;

		// ThemeSelector Cards v2
		if (cardPrefab != null)
		{
			_cardPrefab = cardPrefab;

			// Disable background color for now...
			if (_backgroundSprite != null)
				_backgroundSprite.color = new Color(1f, 1f, 1f, 0f);
		}
		else
		{
			// Load tile background
			if (_titleSprite != null)
				_titleSprite.sprite = Resources.Load<Sprite>(UILobby.path + scaleFactor + "x/GameSelection_" + data.theme);

			// Load game tile background
			if (_backgroundSprite != null)
				_backgroundSprite.sprite = Resources.Load<Sprite>(UILobby.path + scaleFactor + "x/GameSelection_" + data.theme);
		}
	}

	public void ShowStatus()
	{
		if (_status != null)
			_status.SetActive(true);

		if (_downloadAnimation != null)
			_downloadAnimation.gameObject.SetActive(true);
	}

	public void HideStatus()
	{
		if (_status != null)
			_status.SetActive(false);

		if (_downloadAnimation != null)
			_downloadAnimation.gameObject.SetActive(false);
	}

	public void OnUnlock()
	{
		// Acts only when a download animation exists; it then fires a click with null event data,
		// which the derived handler does not treat as a right click.
		if (_downloadAnimation != null)
		{
			_downloadAnimation.AnimateOnUnlock();
			OnPointerClick(null);
		}
	}

	public void SetTag(ThemeSelectorTags.TagType tag)
	{
		// None hides both tag images and destroys any tag prefab instance.
		if (tag ==  ThemeSelectorTags.TagType.None)
		{
			if (_themeTag != null)
			{
				_themeTag.gameObject.SetActive(false);
			}
			if (_themeTagBg != null)
			{
				_themeTagBg.gameObject.SetActive(false);
			}
			if (_themeTagGO != null)
			{
				Destroy(_themeTagGO);
			}

			return ;
		}

		if (ThemeTagsArtProvider.instance ==  null)
		{
			return;
		}

		ThemeSelectorTags.ThemeSelectorTagArt tagArt = ThemeTagsArtProvider.instance.GetTag(tag);
		
		// Each tag part shows only if the art supplies it; SetNativeSize sizes the image to its
		// sprite.
		if (tagArt != null)
		{
			if (_themeTag != null)
			{
				if (tagArt._sprite != null)
				{
					_themeTag.gameObject.SetActive(true);
					_themeTag.sprite = tagArt._sprite;
					_themeTag.SetNativeSize();
				}
				else
				{
					_themeTag.gameObject.SetActive(false);
				}
			}
			if (_themeTagBg != null)
			{
				if (tagArt._background != null)
				{
					_themeTagBg.gameObject.SetActive(true);
					_themeTagBg.sprite = tagArt._background;
					_themeTagBg.SetNativeSize();
				}
				else
				{
					_themeTagBg.gameObject.SetActive(false);
				}
			}
			
			if (tagArt._tagPrefab != null)
			{
				// The previous instance is destroyed, so at most one tag prefab hangs under the
				// background.
				if (_themeTagGO != null)
				{
					Destroy(_themeTagGO);
				}
				
				Transform t = Utils.InstantiateAsChild(tagArt._tagPrefab, _backgroundSprite.transform);
				t.localPosition = GameSettings.instance._tagPos;
				_themeTagGO = t.gameObject;
			}
		}
	}

	#region BORDERS
	public virtual void UpdateBorder()
	{
		// Does nothing until the page's delayed coroutine sets this flag one frame after a tile is
		// added.
		if (!_page._readyForFrames)
		{
			return;
		}

		Transform prefab = null;
		bool isLockedBorder = _isLocked;

		if (_border != null)
		{
			// A border of the right kind is kept; otherwise it is destroyed and rebuilt from the
			// locked or normal prefab.
			if (isLockedBorder == _borderIsLockedBorder)
			{
				return;
			}

			Destroy(_border.gameObject);
		}

		if (_cardPrefab == null)
		{
			prefab = null;
		}
		else if (isLockedBorder)
		{
			prefab = _cardPrefab._lockedBorderPrefab;
		}
		else
		{
			prefab = _cardPrefab._borderPrefab;
		}

		if (prefab != null && _backgroundSprite != null)
		{
			Transform parent = _backgroundSprite.transform;
			Transform t = Utils.InstantiateAsChild(prefab, parent);
			
			_borderIsLockedBorder = isLockedBorder;
			_border = t;
			_cardBorder = t.GetComponent<ThemeSelectorCardBorder>();
		}


		// A locked coming-soon theme shows ComingSoon; any other locked one shows NeedsMoreKeys
		// when keys are short, e.g. 2 keys against a cost of 3. Every other case clears the tag.
		if (isLockedBorder)
		{
			// Coming soon games have top priority as badge
			if (_themeConfig._tagType == ThemeSelectorTags.TagType.ComingSoon)
			{
				SetTag(ThemeSelectorTags.TagType.ComingSoon);
			}
			else
			{
				// If this machine is locked because there are not enough keys to open it, then put the proper TAG
				KeyManager keyManager = Brain.instance._keyManager;
				int cost = keyManager.NextMachineUnlockKeyCost();		
				if (keyManager._keys < cost)
				{
					SetTag(ThemeSelectorTags.TagType.NeedsMoreKeys);
				}
				else
				{
					SetTag(ThemeSelectorTags.TagType.None);				
				}
			}
		}
		else
		{
			// If the machine is unlocked then remove the TAG
			SetTag(ThemeSelectorTags.TagType.None);
		}
	}
	#endregion

	#region DOWNLOAD
	protected virtual void DownloadStatus(int status)
	{
		// Guards against callbacks arriving after the tile was destroyed.
		if (this == null || gameObject == null)
			return;

		ShowStatus();

		if (_statusText != null)
		{
			_statusText.text = "Downloading: " + status + "%";
		}

		if (_statusSlider != null)
		{
			// The slider eases toward status / 100 instead of jumping: from 0.2 at 60% with
			// deltaTime 0.02, t is 0.5, giving 0.4.
			_statusSlider.value = Mathf.Lerp(_statusSlider.value, status / 100.0f, Time.deltaTime * 25f);
		}

		if (_downloadAnimation != null)
		{
			_downloadAnimation.progress = status;
		}
	}

	protected virtual void DownloadError(DownloadRequest req)

	{
		if (this == null || gameObject == null)
			return;

		// Clearing the flag lets a later click retry the download.
		_waitingForDownload = false;

		ShowStatus();

		if (_statusText != null)
		{
			_statusText.text = "Download Error";
		}
		if (_statusSlider != null)
		{
			_statusSlider.value = 0.0f;
		}
		if (_downloadAnimation != null)
		{
			_downloadAnimation.ShowError("Download Error");
		}
	}
	#endregion

	#region Enter Exit Animations
	public virtual void AnimateIn(float delay, bool comingFromRight)
	{
		// The button's color tint is off while the tile animates and comes back 0.5 seconds after
		// the animation starts.
		_button.transition = Selectable.Transition.None;
		if (gameObject.activeInHierarchy)
		{
			StopCoroutine("_AnimateIn");
			StartCoroutine(_AnimateIn(delay, comingFromRight));
		}
	}

	private IEnumerator _AnimateIn(float delay, bool comingFromRight)
	{
		// The page passes index times _animationDelay, so with 0.015 the tile at index 3 starts
		// after 0.045 seconds.
		yield return new WaitForSeconds(delay);
		
		_animator.Play(_rightAnim);

		yield return new WaitForSeconds( 0.5f);
		

		_button.transition = Selectable.Transition.ColorTint;
	}
	#endregion
}
