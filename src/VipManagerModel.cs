using System;

/// <summary>
/// VIP status from the points the player earns (purchases, gifts, prizes): the level is the
/// highest whose point threshold is reached, and each level gives the multipliers and perks of the
/// table below. Points are kept in PersistedData.vipPoints; a VIP who stays inactive for
/// DECAY_DAYS drops one level.
/// </summary>
public class VipManagerModel
{
	private const int DECAY_DAYS = 30;
	private const int DECAY_WARNING_DAYS = 25;
	private const int MAX_VIP_SYNC_POPUPS = 3;

	// per level, from 0 (no VIP) to the top level
	private static readonly string[] NAMES = { "Member", "Bronze", "Silver", "Gold", "Platinum", "Diamond" };
	private static readonly int[] POINTS = { 0, 100, 500, 1500, 5000, 15000 };
	private static readonly float[] COIN_PACKAGE_BONUS = { 0f, 0.05f, 0.1f, 0.2f, 0.3f, 0.5f };
	private static readonly float[] DAILY_GIFT_MULT = { 1f, 1.1f, 1.25f, 1.5f, 1.75f, 2f };
	private static readonly float[] VIP_POINT_MULT = { 1f, 1f, 1.1f, 1.2f, 1.3f, 1.5f };
	private static readonly float[] XP_MULT = { 1f, 1f, 1.1f, 1.2f, 1.3f, 1.5f };
	private static readonly int[] BONUS_KEYS = { 0, 0, 1, 2, 3, 5 };
	private static readonly bool[] VIP_SERVICE = { false, false, false, true, true, true };

	/// <summary>
	/// Levels gained (argument) when points push the player up.
	/// </summary>
	public event Action<int> _onVipLevelUp;
	public event Action _onVipPointsAmountChanged;

	private Brain _brain;

	public VipManagerModel(Brain brain)
	{
		_brain = brain;
		brain._vipManagerModel = this;
		DataPersister.instance.AddOnDataLoadedCallback(OnDataLoaded);
	}

	public DateTime _now
	{
		get { return ServerTimeManager.instance != null ? ServerTimeManager.instance.GetServerTimeUtcNow(false) : DateTime.UtcNow; }
	}

	/// <summary>
	/// The top level opens every machine.
	/// </summary>
	public bool _allThemesUnlocked
	{
		get { return GetCurrentLevel() == GetMaxLevel(); }
	}

	private int Points
	{
		get { return _brain._pd == null ? 0 : _brain._pd.vipPoints; }
	}

	public bool IsVipSupported()
	{
		return true;
	}

	public int GetMaxLevel()
	{
		return POINTS.Length - 1;
	}

	public int GetCurrentLevel()
	{
		int points = Points;
		int level = 0;
		while (level < GetMaxLevel() && points >= POINTS[level + 1])
		{
			level++;
		}
		return level;
	}

	/// <summary>
	/// Points earned since reaching the current level.
	/// </summary>
	public int GetCurrentPointsForLevel()
	{
		return Points - POINTS[GetCurrentLevel()];
	}

	/// <summary>
	/// Points between the current level and the next (0 at the top level).
	/// </summary>
	public int GetPointsForNextLevel()
	{
		int level = GetCurrentLevel();
		return level == GetMaxLevel() ? 0 : POINTS[level + 1] - POINTS[level];
	}

	public string GetNameForVipLevel(int level) { return NAMES[Clamp(level)]; }
	public float GetCoinPackageMultiplierForVipLevel(int level) { return COIN_PACKAGE_BONUS[Clamp(level)]; }
	public float GetDailyGiftMultiplierForVipLevel(int level) { return DAILY_GIFT_MULT[Clamp(level)]; }
	public float GetVipPointMultiplierForVipLevel(int level) { return VIP_POINT_MULT[Clamp(level)]; }
	public float GetXpMultiplierForVipLevel(int level) { return XP_MULT[Clamp(level)]; }
	public int GetBonusKeysForVipLevel(int level) { return BONUS_KEYS[Clamp(level)]; }
	public bool GetVipServiceForVipLevel(int level) { return VIP_SERVICE[Clamp(level)]; }

	public string GetCurrentVipLevelName() { return GetNameForVipLevel(GetCurrentLevel()); }
	public float GetCurrentCoinPackageMultiplier() { return GetCoinPackageMultiplierForVipLevel(GetCurrentLevel()); }
	public float GetCurrentDailyGiftMultiplier() { return GetDailyGiftMultiplierForVipLevel(GetCurrentLevel()); }
	public float GetCurrentVipPointMultiplier() { return GetVipPointMultiplierForVipLevel(GetCurrentLevel()); }
	public float GetCurrentXpMultiplier() { return GetXpMultiplierForVipLevel(GetCurrentLevel()); }
	public bool GetCurrentVipService() { return GetVipServiceForVipLevel(GetCurrentLevel()); }

	/// <summary>
	/// Adds points times the current level's VIP point multiplier.
	/// </summary>
	public void AddPointsAndApplyMult(double points, TrackingEventSub2 source, DateTime time, bool track = true)
	{
		AddPointsNoMult(points * GetCurrentVipPointMultiplier(), source, time, track);
	}

	/// <summary>
	/// Adds the points (rounded), marks the player active at time, reports level-ups and saves.
	/// </summary>
	public void AddPointsNoMult(double points, TrackingEventSub2 source, DateTime time, bool track = true)
	{
		PersistedData pd = _brain._pd;
		int amount = (int)Math.Round(points);
		if (pd == null || amount <= 0)
		{
			return;
		}
		int oldLevel = GetCurrentLevel();
		pd.vipPoints += amount;
		pd.vipLastActivity = time;
		PersistedDataChangeManager.instance.AddChange(new PersistedDataChangeInfoVip { _action = PersistedDataChangeInfoVip.Action.GrantPoints, _actionTime = time });
		int newLevel = GetCurrentLevel();

		if (track)
		{
			TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.collect)
			{
				sub2 = source,
				vip_exp_source = (ulong)amount,
				vip_exp = (ulong)pd.vipPoints,
				vip_lvl = (ulong)newLevel,
				cnt = 1
			}, true);
		}

		if (_onVipPointsAmountChanged != null)
		{
			_onVipPointsAmountChanged();
		}
		if (newLevel > oldLevel && _onVipLevelUp != null)
		{
			_onVipLevelUp(newLevel - oldLevel);
		}
		DataPersister.instance.SaveData();
	}

	/// <summary>
	/// Warns a VIP once a day while the level is about to decay for inactivity. True when the
	/// warning was shown.
	/// </summary>
	public bool ConditionallyShowDecayWarning()
	{
		PersistedDataLog log = DataPersister.instance._log;
		DateTime now = _now;
		if (VipManagerView.instance == null || log == null || GetCurrentLevel() == 0 || !HelperMethods.IsSet(_brain._pd.vipLastActivity))
		{
			return false;
		}
		if ((now - _brain._pd.vipLastActivity).TotalDays < DECAY_WARNING_DAYS || (now - log.lastVipDecayShown).TotalDays < 1)
		{
			return false;
		}
		log.lastVipDecayShown = now;
		VipManagerView.instance.ShowDecayWarningPopup();
		return true;
	}

	/// <summary>
	/// Asks a VIP who is not signed in to Facebook to connect, so the status follows the player;
	/// at most once a day and MAX_VIP_SYNC_POPUPS times. True when shown.
	/// </summary>
	public bool ConditionallyShowVipSyncPopUp()
	{
		PersistedDataLog log = DataPersister.instance._log;
		DateTime now = _now;
		if (VipManagerView.instance == null || log == null || GetCurrentLevel() == 0
			|| !string.IsNullOrEmpty(DataPersister.instance._FacebookUserId)
			|| log.numVipSyncShown >= MAX_VIP_SYNC_POPUPS || (now - log.lastVipSyncShown).TotalDays < 1)
		{
			return false;
		}
		log.numVipSyncShown++;
		log.lastVipSyncShown = now;
		VipManagerView.instance.ShowFacebookSyncPopUp();
		return true;
	}

	/// <summary>
	/// Applies the inactivity decay: a VIP inactive for DECAY_DAYS goes back to the start of the
	/// level below.
	/// </summary>
	private void OnDataLoaded(PersistedData pd)
	{
		int level = GetCurrentLevel();
		DateTime now = _now;
		if (level == 0 || !HelperMethods.IsSet(pd.vipLastActivity) || (now - pd.vipLastActivity).TotalDays < DECAY_DAYS)
		{
			return;
		}
		pd.vipPoints = POINTS[level - 1];
		pd.vipLastActivity = now;
		FC.Debug.Log("VipManagerModel: VIP level decayed to " + (level - 1));
		if (_onVipPointsAmountChanged != null)
		{
			_onVipPointsAmountChanged();
		}
	}

	private int Clamp(int level)
	{
		return Math.Max(0, Math.Min(level, GetMaxLevel()));
	}
}
