using System;
using UnityEngine;

/// <summary>
/// Key balance lives in the player data; every write through _keys saves it at once, so each add,
/// subtract or set costs one save.
/// </summary>
public class KeyManager : FCMonoBehaviour 
{
	public System.Action OnStart;
	public static Action<int> OnMachineUnlock;
	public Action<bool> OnDataChange;
	
	private Brain _brain;
	
	public int _keys
	{				
		get
		{			
			// Stored count is rounded to an int on every read.
			return Mathf.RoundToInt(_brain._pd.keyCount);
		}	
		private set
		{
			_brain._pd.keyCount = value;
			DataPersister.instance.SaveData();
		}
	}

	void Awake()
	{
		_brain = Brain.instance;
		_brain._keyManager = this;
	}

	void Start()
	{
		DataPersister.instance.AddOnDataLoadedCallback((data) => 
		{		
            // Loaded count is written back through the setter, which saves again right after
            // loading.
            _keys = (int)data.keyCount;
			OnKeyAmountChange(updateView: true);            
        });
	}

	public void DelayedStart()
	{
		if (OnStart != null)
		{							
			OnStart();
		}
	}
	
	public void ResetKeys()
	{
		_keys = _brain._gameConsts.START_KEYS;
	}
	
	public void AddKeys(int amount, bool updateView = true)
	{
		// Negative amounts are clamped to zero, so AddKeys can never lower the balance.
		amount = Mathf.Max(0, amount);
		FC.Debug.LogFormat("KeyManager.AddKeys: {0} + {1}", _keys, amount);
		
		_keys += amount;
		OnKeyAmountChange(updateView);
	}
	
	public bool SubtractKeys(int amount, bool updateView = true)
	{
		// Balance is left untouched on failure; no partial deduction happens.
		if (_keys >= amount)
		{
			_keys -= amount;
			OnKeyAmountChange(updateView);
			return true;
		}
		return false;
	}
	
	public void SetKeys(int amount, bool updateView = true)
	{
		_keys = amount;
		OnKeyAmountChange(updateView);
	}
	
	private void OnKeyAmountChange(bool updateView)
	{
		if (OnDataChange != null)
		{
			OnDataChange(updateView);
		}
	}
	
	/// <summary>
	/// Pays the key cost and unlocks the specified theme type
	/// Refunds key cost if the purchase was unsuccessful
	/// </summary>
	/// <param name="themeType"></param>
	/// <param name="onThemeUnlock"></param>
	/// <returns></returns>
	public bool PayAndUnlockTheme(string themeType, System.Action onThemeUnlock = null)
	{
		int keyCost = NextMachineUnlockKeyCost();
		if (!SubtractKeys(keyCost))
		{
			// Key subtraction failed
			return false;
		}
		
		// Keys are paid before unlocking; if the theme is already unlocked the cost is added back,
		// which triggers a second save and data-change event.
		bool unlockSuccess = UnlockTheme(themeType, onThemeUnlock);
		if (!unlockSuccess)
		{
			AddKeys(keyCost);
		}
		
		return unlockSuccess;
	}
	
	/// <summary>
	/// Unlocks the specified theme type
	/// </summary>
	/// <param name="themeType"></param>
	/// <param name="onThemeUnlock"></param>
	/// <returns></returns>
	public bool UnlockTheme(string themeType, System.Action onThemeUnlock = null)
	{
		var pd = _brain._pd;
		
		// Check to see if theme was already unlocked
		if (pd.unlockedMachines.Contains(themeType))
		{
			return false;
		}
		
		if (OnMachineUnlock != null)
		{
			// Listeners get the count from before this unlock is added.
			OnMachineUnlock(pd.unlockedMachines.Count);
		}
		
		// Add to list of unlocked themes
		pd.unlockedMachines.Add(themeType);
		PersistedDataChangeManager.instance.AddChange(new PersistedDataChangeInfoThemeUnlock { _themeType = themeType });
		
		if (onThemeUnlock != null)
		{
			onThemeUnlock();
		}
		
		// Notify everyone about the theme unlock
		OnThemeUnlocked();		
		return true;
	}
	
	private void OnThemeUnlocked()
	{
		// Save the data
		DataPersister.instance.SaveData();
		
		if (UILobby.instance != null)
		{
			UILobby.instance.ResetLockedStatus();
		}
	}
	
	/// <summary>
	/// Calculates the key cost of the next machine unlock
	/// </summary>
	/// <returns></returns>
	public int NextMachineUnlockKeyCost()
	{	
    var pd = _brain._pd;
    int defaultMachineCount = _brain._gameConsts.INITIAL_THEMES.Count;
		// Cost depends on unlocks beyond the initial themes: the first extra costs 2, the second
		// 3, every later one 5. A count below the initial set also falls to 5.
		switch(pd.unlockedMachines.Count - defaultMachineCount)
		{
		case 0:
			return 2;
		case 1:
			return 3;
		default:
			return 5;
		}
	}
}
