/*
 * Shows the player's key count and runs the theme unlock dialog. Awake subscribes to the sibling
 * KeyManager's change and start events, so the label follows the stored count whenever a change
 * asks for a view update. ShowWindow creates a KeyManagerWindow in buy or locked mode, depending
 * on the balance and the next cost, and hooks its events. A buy pays through KeyManager, flies key
 * copies to the window, and sets a flag that the destroy handler reads to notify the originating
 * tile; a close without a purchase is tracked instead.
 */
using System;
using FC;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;
using UnityEngine;

/// <summary>
/// Key Manager UI
/// </summary>
public class KeyManagerUI : MonoBehaviour
{
	public TextBoxProxy _text;
	public Transform _keyLocator;
	
	public Transform _panelT;
	public Transform _posLobby;
	public Transform _posGame;
	public Transform _smallKeyPreafab;
	
	[HideInInspector]public KeyManager _keyManager;
	[HideInInspector]public Transform _t;
	
	public KeyManagerWindow _keyManagerWindowPrefab;
	[HideInInspector]public KeyManagerWindow _keyManagerWindow;
	/// <summary>
	/// Last value written to the label. AddKeys builds on this value, not on the stored balance, so
	/// the label can differ from the real count until SyncKeys runs or a data change asks for a
	/// view update.
	/// </summary>
	private int _displayedKeys;
	public static KeyManagerUI instance;
	
	/// <summary>
	/// Set by a successful buy and cleared when the window is destroyed; while it is set, the close
	/// handler sends no tracking event.
	/// </summary>
	private bool _themeWasUnlocked;
	private float _showTime;
	
	void Awake()
	{
		instance = this;
		_t = transform;
		_keyManager = GetComponent<KeyManager>();
		if (_keyManager != null)
		{
			_keyManager.OnDataChange += OnDataChange;
			_keyManager.OnStart += () => {
				OnDataChange(updateView: true);
			};
		}
		else
		{
			FC.Debug.LogError("Key manager not created.");
		}
		
		_showTime = Time.time;
	}
	
	public void SetKeys(int keys)
	{
		if (_text == null) 
		{
            return;
        }
	
		_displayedKeys = keys;	
		_text.text = keys.ToString();
	}

	public void SyncKeys()
	{
		SetKeys(_keyManager._keys);
	}

	public void AddKeys(int keys)
	{
		SetKeys(_displayedKeys + keys);
	}
	
	public void MoveToGamePos()
	{
		if (_posGame != null)
		{
			_panelT.position = _posGame.position;
		}
	}
	
	public void MoveToLobbyPos()
	{
		if (_posLobby != null)
		{
			_panelT.position = _posLobby.position;
		}
	}
	
	void MoveToFront()
	{
		// Move towards camera
		_panelT.position += new Vector3(0, 0, -650);
	}
	
	void MoveToBack()
	{
		// Move away from camera
		_panelT.position += new Vector3(0, 0, 650);
	}
	
	public void KeyOnClick()
	{
	}
	
	public void ShowWindow(SlotMachineLobbyConfig themeConfig, ThemeSelectorCard cardPrefab, UnityEngine.Object sender)
	{
		if (_keyManagerWindowPrefab == null)
		{
			return;
		}
		
		_themeWasUnlocked = false;
		_keyManagerWindow = Instantiate(_keyManagerWindowPrefab);
		if (sender != null && sender is MonoBehaviour)
		{
			_keyManagerWindow._expandFromPosition = (sender as MonoBehaviour).transform;	
		}
		
		if (_keyManagerWindow != null)
		{
			_keyManagerWindow._userData = themeConfig;
			_keyManagerWindow._sender = sender;
			
			// The cost depends on how many themes beyond the initial set are unlocked. With enough
			// keys the window offers the purchase; otherwise it shows the locked panel.
			int keyCost = _keyManager.NextMachineUnlockKeyCost();
			if (_keyManager._keys >= keyCost)
			{
				_keyManagerWindow.SetFromPrefab(keyCost, cardPrefab.transform);				
			}	
			else
			{
				// With keyCost 1 the title reads "Requires 1 key"; with 5 it reads "Requires 5
				// keys".
				string title = string.Format("Requires {0} key{1}", keyCost, (keyCost == 1)? string.Empty : "s");
				_keyManagerWindow.SetLocked(keyCost, cardPrefab.transform, title);				
			}
			
			_keyManagerWindow.AddOnCloseCallback(KeyManagerWindowOnClose);
			_keyManagerWindow.OnBuy += KeyManagerWindowOnBuy;
			_keyManagerWindow.OnBeforeDestroy += KeyManagerWindowOnBeforeDestroy;
		}
	}
	
	private void OnDataChange(bool updateView)
	{
		FC.Debug.LogFormat("KeyManagerUI.OnDataChange: _keys({0}), _displayedKeys({1}), updateView({2})", 
			_keyManager._keys, _displayedKeys, updateView);
		
		if (updateView)
		{		
			SetKeys(_keyManager._keys);		
		}
	}
	
	private void KeyManagerWindowOnClose()
	{
		if (_keyManagerWindow != null)
		{
			_keyManagerWindow.OnBuy -= KeyManagerWindowOnBuy;
			_keyManagerWindow.RemoveOnCloseCallback(KeyManagerWindowOnClose);			
			
			if (!_themeWasUnlocked)
			{
				// Sent only when no purchase succeeded; val is the number of themes unlocked
				// beyond the initial set.
				TrackingEvent trackEvent = new TrackingEvent(TrackingEventCategory.dialog, TrackingEventType.unlock_machine)
				{
					action = "close",
					val = DataPersister.instance._data.unlockedMachines.Count - Brain.instance._gameConsts.INITIAL_THEMES.Count,
					secs = Time.time - _showTime,
				};
				trackEvent.machine = _keyManagerWindow._userData._id;
				
				TrackingEngine.UploadEvent(trackEvent, true);
			}
		}
	}
	
	private void KeyManagerWindowOnBeforeDestroy(KeyManagerWindow window)
	{
		if (window != null && _themeWasUnlocked)
		{
			_themeWasUnlocked = false;
			
			UITileBase tileBase = window._sender as UITileBase;
			if (tileBase != null)
			{
				tileBase.OnUnlock();
			}
		}
	}

	private void KeyManagerWindowOnBuy(KeyManagerWindow window)
	{
		string themeType = window._userData._id;
		// Read before paying, because PayAndUnlockTheme adds the theme and so raises the price.
		// With no extra themes unlocked this reads 2, while a read afterwards would give 3, and
		// that many keys would fly.
		int keyCost = _keyManager.NextMachineUnlockKeyCost();			
		if (_keyManager.PayAndUnlockTheme(themeType, () => OnThemeUnlock(themeType, isDebug: false)))
		{			
			AnimateKeys(window._smallKeyT, keyCost);
			SetKeys(_keyManager._keys);
			_themeWasUnlocked = true;
				
				TrackingEvent trackEvent = new TrackingEvent(TrackingEventCategory.dialog, TrackingEventType.unlock_machine)
				{
					action = "unlock",
					val = DataPersister.instance._data.unlockedMachines.Count - Brain.instance._gameConsts.INITIAL_THEMES.Count,
					secs = Time.time - _showTime,
				};
				trackEvent.machine = themeType;
				
				TrackingEngine.UploadEvent(trackEvent, true);
		}
		else
		{		
			FC.Debug.LogError("KeyManagerWindowOnBuy: Failed to unlock theme: " + themeType);
		}
	}
	
	private void OnThemeUnlock(string themeType, bool isDebug)
	{
	}
	
	private void AnimateKeys(Transform end, int keyCost)
	{
		if (_smallKeyPreafab == null)
			return;
		
		Vector3 start = _keyLocator.transform.position;
		AnimateKeys(start, end, keyCost);
	}
	
	public void AnimateKeys(Vector3 start, Transform end, int keyCount, float startDelay = 0f, Action onComplete = null)
	{
		AnimateKeys(start, end.position, keyCount, startDelay, onComplete);
	}
	
	public void AnimateKeys(Vector3 start, Vector3 end, int keyCount, float startDelay = 0f, Action onComplete = null)
	{
		if (_smallKeyPreafab == null)
			return;
		
		// Bends the curved path by pushing the midpoint 50 units along x. The control point and
		// the end are both forced to the start's z, so the flight stays in one depth plane.
		Vector3 control = (start + end) * .5f + new Vector3(50, 0, 0);
		control.z = start.z;
		
		Vector3 endPos = end;
		endPos.z = start.z;		
		
		Vector3[] path = new Vector3[] {start, control, endPos};		
				
		for (int i = 0; i < keyCount; ++i)
		{
			// A per-iteration copy, since the lambdas below would otherwise all share the loop
			// variable and see its final value.
			int index = i;
			
			var key = (Transform)Instantiate(_smallKeyPreafab);
			key.position = start;
			// Hidden until its delayed tween starts, so keys waiting their turn do not sit visible
			// at the start point.
			key.gameObject.SetActive(false);
			
			var lastKey = (i == keyCount - 1);
			
			// Each flight takes 0.7 s and starts 0.3 s after the previous one. For 3 keys with no
			// startDelay they start at 0, 0.3 and 0.6 s, and the last lands at 1.3 s.
			HOTween.To(key, 
				.7f, 
				new TweenParms()
				.Prop("position", new PlugVector3Path(path, PathType.Curved))
				.Delay(startDelay + .3f * index)
				.OnStart(() => {					
					key.gameObject.SetActive(true);
					key.gameObject.ChangeLayer("Treasure");
				})
				.OnComplete(() => {
					
					AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._unlockKeyHit);
					
					// This check and lastKey below both pick the final key, which tells the window
					// to hide and runs onComplete. Earlier keys only play the hit sound and remove
					// themselves.
					if (index == keyCount - 1)
					{
						if (_keyManagerWindow != null)
						{
							_keyManagerWindow.AnimationIsCompleted();
						}
					}
					
					if (key != null)
					{
						Destroy(key.gameObject);
					}
					
					if (lastKey && onComplete != null)
					{
						onComplete();
					}
				}));
		}		
	}
}
