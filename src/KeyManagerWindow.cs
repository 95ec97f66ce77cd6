/*
 * Full-screen dialog for unlocking a theme with keys. KeyManagerUI fills it through SetFromPrefab
 * or SetLocked and listens to its events; both setters switch between the buy and locked panels
 * and place a fresh copy of the theme card as the icon. A buy click fires OnBuy once and blocks
 * the close button until AnimationIsCompleted hides the window. Destruction fires OnBeforeDestroy,
 * so the owner can react once the window is gone.
 */
using System;
using FC;
using UnityEngine;
using UnityEngine.UI;

public class KeyManagerWindow : FullScreenWindow
{	
	public Action<KeyManagerWindow> OnBuy;
	public Action<KeyManagerWindow> OnUnlock;
	public Action<KeyManagerWindow> OnBeforeDestroy;
	
	public Canvas _canvas;
	public RectTransform _panelMain;
	
	public Transform _themeIconRoot;
	public Transform _unlockedPanel;
	public TextBoxProxy _keyCountText;
	public Transform _smallKeyT;
	
	public Transform _lockedPanel;
	public TextBoxProxy _lockedTitle;
	
	public GameObject[] _debugObjects;
	
	public SlotMachineLobbyConfig _userData;
	public UnityEngine.Object _sender;
	
	public static KeyManagerWindow instance;
	
	/// <summary>
	/// False until Start runs and false again after the first buy click, so buy and debug-unlock
	/// clicks in those states are ignored.
	/// </summary>
	private bool _active;
	/// <summary>
	/// Set by a buy click; while it is true the close button does nothing, and only
	/// AnimationIsCompleted or another Hide call closes the window.
	/// </summary>
	private bool _animating;
	private Transform _iconInstance;
	
	public override void Awake()
	{
		// Tricky! We need to shrink the panel while initializing UI pivot, otherwise
		// you'll have to find the panel => fix size by yourself.
		// Even iTween initilize is borked.
		transform.localScale = Vector3.zero;
		
        instance = this;
        base.Awake();
		if (_canvas != null)
		{
			_canvas.worldCamera = CameraLocator.instance._ui;
		}
	}
	
	public override void Start()
	{
		base.Start();
		DoneLoading();
		_active = true;
		
		// Disable all debug buttons
		foreach (var go in _debugObjects)
		{
			go.SetActive(false);
		}
	}
	
	void OnDestroy()
	{
		if (OnBeforeDestroy != null)
		{
			OnBeforeDestroy(this);
		}
	}
	
	protected override void BeforeShow()
	{	
		AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._unlockPopUp);
		MusicController.instance.Play(AudioPlayer.instance._globalAudio._unlockMusic);
	}
	
	public override void CloseButtonOnClick()
	{
		if (!_animating)
			Hide();
	}
	
	public void BuyOnClick()
	{
		if (!_active)
			return;
		
		if (OnBuy != null)
		{
			OnBuy(this);
		}
		
		_active = false;
		_animating = true;
	}
	
	public void DebugUnlockOnClick()
	{
		if (!_active)
			return;
		
		if (OnUnlock != null)
		{			
			OnUnlock(this);
		}
		
		Hide();
	}
	
	public void AnimationIsCompleted()
	{
		Hide();
	}
	
	public override void Hide()
	{		
		// Switches away from the unlock music started in BeforeShow through PlaySavedMusic before
		// the base class hides the window.
		MusicController.instance.PlaySavedMusic();
		
		base.Hide();
	}
	
	public void SetFromPrefab(int keyCount, Transform prefab)
	{		
		if (_unlockedPanel != null)
		{
			_unlockedPanel.gameObject.SetActive(true);
		}
		
		if (_lockedPanel != null)
		{
			_lockedPanel.gameObject.SetActive(false);
		}
		
		SetIcon(prefab);
		
		if (_keyCountText != null)
		{
			_keyCountText.text = keyCount.ToString();		
		}
	}
	
	public void SetLocked(int keyCount, Transform prefab, string title)
	{		
		if (_lockedPanel != null)
		{
			_lockedPanel.gameObject.SetActive(true);
		}
		
		if (_unlockedPanel != null)
		{
			_unlockedPanel.gameObject.SetActive(false);
		}
		
		SetIcon(prefab);
		
		if (_lockedTitle != null)
		{
			_lockedTitle.text = title;		
		}
	}
	
	private void SetIcon(Transform prefab)
	{
		if (_iconInstance != null)
		{
			// The whole icon GameObject is destroyed here, not just its Transform.
			Destroy(_iconInstance.gameObject);
		}
		
		// Destroying the previous icon first keeps a repeat call from stacking two cards under
		// _themeIconRoot. The new copy is switched to its unlocked look through MakeUnlock.
		_iconInstance = Utils.InstantiateAsChild(prefab, _themeIconRoot);
		
		var tile = _iconInstance.GetComponent<ThemeSelectorCard>();
		if (tile != null)
		{
			tile.MakeUnlock();
		}	
	}
}
