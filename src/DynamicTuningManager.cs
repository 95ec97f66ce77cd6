/*
 * Selects and applies dynamic tuning rows and dynamic promos for the slot machine as play goes on.
 * Tuning text arrives through the TuningDataManager callback, and GotDynamicTuning splits it into
 * two ordered lists. On every spin, GotSpin first refreshes the promo, then picks the first tuning
 * row whose limit filters pass and activates it. Win, scatter and bonus events reset per-type spin
 * counters and timestamps, and credit subtractions add to bet totals and roll the daily
 * maximum-coin figures kept in the brain's persisted data. The constructor reads persisted data
 * and subscribes to model events, so those must exist before it runs; the static instance refers
 * to the most recently built manager.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DynamicTuningManager 
{
    public const int DYNAMIC_TUNING_VERSION = 2;

    // data
    private List<DynamicTuning> _tuning = new List<DynamicTuning>();
    /// <summary>
    /// Promo rows kept apart from _tuning; GetNewPromoTuning returns the first one whose filters
    /// pass, so order here is priority.
    /// </summary>
    private List<DynamicTuning> _dynamicPromos = new List<DynamicTuning>();
    /// <summary>
    /// Last tuning given Activate(true); GotSpin compares each new match against it to choose
    /// between a fresh activation and a repeat Activate(false).
    /// </summary>
    private DynamicTuning _currentDynamicTuning = null;
    private DynamicTuning _currentPromoTuning = null;     // if non-null, means we're showing a dynamic promo
    /// <summary>
    /// Larger of today's and yesterday's peak credit balance, recomputed after every credit
    /// subtraction.
    /// </summary>
    public double _maxCoinsTodayYesterday;
    public double _totalBetInSession;
    public int _totalSpinsInSession;
    /// <summary>
    /// Starts at -1, which GotSpin treats as not counting; it only increments once it holds 0 or
    /// more.
    /// </summary>
    public int _spinsSincePurchase;

    /// <summary>
    /// Indexed by ForcedWinTypeArray cast to int, so those values must lie in 0..3; GotSpin
    /// increments every slot and each win handler zeroes its own.
    /// </summary>
    private int[] _spinsSinceWin = new int[4] {0,0,0,0};
    /// <summary>
    /// Uses the device UTC clock, not server time; every slot is seeded with the construction time,
    /// so minutes-since-win counts from startup until a first win of that type.
    /// </summary>
    private DateTime[] _timeOfLastWin = new DateTime[4];

    private Brain _brain;   // refs

    /// <summary>
    /// Falls back to DateTime.MinValue, which matches no real date, when the brain or its persisted
    /// data is missing.
    /// </summary>
    private DateTime _lastUpdateDate { get { return _brain == null || _brain._pd == null ? DateTime.MinValue : _brain._pd.updateDate; } }
    private DateTime _now { get { return ServerTimeManager.instance.GetServerTimeUtcNow(false); } }
    /// <summary>
    /// Seconds since the Unity player started, passed to the limit filters as session length.
    /// </summary>
    public float _timeSinceSessionStart { get { return Time.time; } }

    public static DynamicTuningManager instance;
    public DynamicTuningManager(Brain brain)
    {
        instance = this;
        _brain = brain;
        var pd = _brain._pd;
    	_maxCoinsTodayYesterday = Math.Max(pd.maxCoinsToday, pd.maxCoinsYesterday);
        _spinsSincePurchase = -1;
        for (var i=0; i<_spinsSinceWin.Length; i++)
        {
            _spinsSinceWin[i] = 0;
            _timeOfLastWin[i] = DateTime.UtcNow;
        }

        _brain._slotMachineModel._onSlotMachineSpin += GotSpin;
        _brain._slotMachineModel._onSlotMachineWinRegular += GotWin;
        // GotBigWin and GotScatter also call GotWin themselves, so with these extra subscriptions
        // the regular-win slot resets on big wins and scatters too.
        _brain._slotMachineModel._onSlotMachineWinBig += GotBigWin;
        _brain._slotMachineModel._onSlotMachineWinBig += GotWin;
        _brain._slotMachineModel._onSlotMachineWinScatter += GotScatter;
        _brain._slotMachineModel._onSlotMachineWinScatter += GotWin;
        _brain._credits._onCreditsSubtracted += GotTotalCreditsChange;
        _brain._slotMachineModel._onBonusGamePlayed += GotBonus;

        // Until tuning text arrives, both lists are empty, so no tuning or promo can be selected.
        TuningDataManager.instance.AddOnGotTuningDataCallback(this.GotTuningData);
    }

    public void GotTuningData (TuningData data) {
        GotDynamicTuning(data.dynamicTuning);
    }

    /// <summary>
    /// Each non-empty line becomes one tuning with tab-separated fields, and its line index is
    /// passed in, so list order is match priority. A line with a promo to display goes to the promo
    /// list, every other line to the tuning list.
    /// </summary>
    private void GotDynamicTuning(string txt)
    {
        FC.Debug.Log("DynamicTuning: GotDynamicTuning!");
        // Clearing makes a new payload replace the old rows. The current-tuning references are
        // kept, so the next match is a new object and gets Activate(true).
        _tuning.Clear();
        _dynamicPromos.Clear();
        // Blank lines are dropped, so the index handed to each tuning counts only non-empty lines;
        // "a\r\nb" yields "a" and "b" without a stray carriage return.
        var mLines = txt.Split(new string[]{"\r\n", "\n"}, StringSplitOptions.RemoveEmptyEntries);
        for (int i=0; i<mLines.Length; i++)
        {
            var mLine = mLines[i];
            // Empty fields are kept, so a blank cell still holds its column position.
            var mSplits = mLine.Split(new string[]{"\t"}, StringSplitOptions.None);
            var mTuning = new DynamicTuning(_brain, i, mSplits);
            if (mTuning.PromoTuning())
                _dynamicPromos.Add(mTuning);
            else
                _tuning.Add(mTuning);
        }
        FC.Debug.Log("DynamicTuning: loaded " + _tuning.Count + " dynamic tunings");
    }


    // Used to prevernt the normal spot sales from loading if this promo blocks that
    public bool BlockNormalPromos()
    {
        // don't block normal spot tunings if the user is a payer
        if (!_brain.IsPayer() && _dynamicPromos != null && _dynamicPromos.Count > 0)
        {
            // Scans promos first to last and stops at the first that blocks; payers never reach
            // the scan.
            for (int i = _dynamicPromos.Count, j=0; j<i; j++)
            {
                var mDt = _dynamicPromos[j];
                if (mDt.BlocksNormalPromos())
                {
                    return true;
                }
            }
        }
        return false;
    }


    /// <summary>
    /// Returns the first promo in list order whose filters pass for the current machine id, today's
    /// and total USD spend and session time, or null.
    /// </summary>
    private DynamicTuning GetNewPromoTuning()
    {
        for (int i = _dynamicPromos.Count, j = 0; j < i; j++) {
            var mDt = _dynamicPromos[j];
            if (mDt.MeetsLimitFilters(_brain._slotMachineModel._id, _usdSpentToday, _usdSpentTotal, _timeSinceSessionStart)) {
                FC.Debug.LogWarning("Promo Tuning with index i is met: " + j);
                return mDt;
            }
        }
        return null;
    }


    private DynamicTuning GetNewDynamicTuning()
    {
        var mIndex = GetIndexOfDynamicTuning();
        return mIndex >= 0 ? _tuning[mIndex] : null;
    }


    /// <summary>
    /// The first passing row wins even if later rows also match, so earlier lines have priority; -1
    /// means nothing matched.
    /// </summary>
    public int GetIndexOfDynamicTuning()
    {
        for (var i = 0; i < _tuning.Count; i++)
        {
            var mDt = _tuning[i];
            if (mDt.MeetsLimitFilters(_brain._slotMachineModel._id, _usdSpentToday, _usdSpentTotal, _timeSinceSessionStart))
            {
                FC.Debug.Log("Tuning with index i is met: " + i);
                return i;
            }
        }
        return -1;
    }

    public int GetSpinsSinceWinType(ForcedWinTypeArray win)
    {
        return _spinsSinceWin[(int)win];
    }

    /// <summary>
    /// Whole minutes, rounded down: 59.9 minutes gives 59.
    /// </summary>
    public int GetMinutesSinceWinType(ForcedWinTypeArray win)
    {
        var mSpan = DateTime.UtcNow.Subtract(_timeOfLastWin[(int)win]);
        return (int)Math.Floor(mSpan.TotalMinutes);
    }


    private void GotTotalCreditsChange(double betAmt, double totalCredits)
    {
        var pd = _brain._pd;
        pd.totalCoinsBet += betAmt;
        _totalBetInSession += betAmt;

        var mNow = _now;
        // Day change is judged on the server date. Example: stored Monday with maxCoinsToday 500,
        // a Tuesday bet leaving 300 moves 500 to yesterday, sets today to 300, and the combined
        // maximum stays 500. After a gap of several days, the last stored today value still
        // becomes yesterday.
        if (mNow.Date == _lastUpdateDate.Date)
        {
            pd.maxCoinsToday = Math.Max(totalCredits, pd.maxCoinsToday);
        }
        else
        {
            pd.updateDate = mNow;
            pd.maxCoinsYesterday = pd.maxCoinsToday;
            pd.maxCoinsToday = totalCredits;
            // A new day also discards per-test activation counts and last activation times.
            pd.dynamicTuningActivations = new Dictionary<string, int>();
            pd.lastDynamicTuningActivationTime = new Dictionary<string, DateTime>();
        }
        _maxCoinsTodayYesterday = Math.Max(pd.maxCoinsToday, pd.maxCoinsYesterday);
    }


    /// <summary>
    /// Only join-theme rows are checked, with the theme name where the spin path passes the machine
    /// id; the first match returns whatever DisplayPromo(true) returns, and later rows are not
    /// tried.
    /// </summary>
    public bool ConditionallyDisplayJoinThemePromo(string theme)
    {
        for (var i = 0; i < _tuning.Count; i++) {
            var mDt = _tuning[i];
            if (mDt.IsJoinThemeTuning() && mDt.MeetsLimitFilters(theme, _usdSpentToday, _usdSpentTotal, _timeSinceSessionStart)) {
                FC.Debug.Log("Join theme tuning with index i is met: " + i);
                return mDt.DisplayPromo(true);
            }
        }

        return false;
    }


    public bool _isDynamicTuningPromoActive
    {
        get
        {
            // Reflects what the promo window reports, not _currentPromoTuning.
            return PromoWindow.instance.IsDynamicTuningPromoActive();
        }
    }


    // Looks through the dynamic tuning promos to see if one should be used, and if so activates it
    public void UpdateDynamicTuningPromos()
    {
        // While a dynamic-tuning promo is showing, nothing changes, including _currentPromoTuning.
        if (!_isDynamicTuningPromoActive)
        {
            var mPromoTuning = GetNewPromoTuning();
            if (mPromoTuning != null)
            {
                // A promo that keeps matching is displayed and marked only once; it can show again
                // only after a spin where no promo matched, or after another promo became current.
                if (mPromoTuning != _currentPromoTuning) {
                    FC.Debug.LogWarning("ACTIVATING PROMO TUNING: " + mPromoTuning);
                    mPromoTuning.DisplayPromo(false);
                    mPromoTuning.MarkActivated();
                    _currentPromoTuning = mPromoTuning;
                }
            }
            else
            {
                _currentPromoTuning = null;
            }
        }
    }


    // slot events

    private void GotSpin(int spins)
    {
        // Promo selection runs first on every spin, before tuning selection.
        UpdateDynamicTuningPromos();

        var mDt = GetNewDynamicTuning();
        if (mDt != null)
        {
            if (mDt != _currentDynamicTuning)
            {
                FC.Debug.LogWarning("DynamicTuning is current, so setting it");
                FC.Debug.Log("DynamicTuningManager: turned on dynamic tuning. " + mDt);
                SlotMachine.SetSlotMachineDebugText("Dynamic Tuning: Applying NEW tuning: " + mDt.GetExperimentName() + " Variant: " + mDt.GetExperimentVariant());
                mDt.Activate(true);
                _currentDynamicTuning = mDt;
            }
            else
            {
                SlotMachine.SetSlotMachineDebugText("Dynamic Tuning: Applying tuning: " + mDt.GetExperimentName() + " Variant: " + mDt.GetExperimentVariant());
                FC.Debug.Log("DynamicTuning is current, so just activating it");
                mDt.Activate(false);
            }
        }
        else if (_currentDynamicTuning != null)
        {
            // Only the reference is dropped; nothing is called on the tuning that stopped
            // matching.
            FC.Debug.LogWarning("Dynamic tuning is done!  Reloading original config");
            _currentDynamicTuning = null;
        }
        else
        {
            SlotMachine.SetSlotMachineDebugText(string.Empty);
        }

        // Counters advance after selection, so anything reading them during this spin's selection
        // sees pre-spin values.
        for (var i=0; i<_spinsSinceWin.Length; i++)
        {
            _spinsSinceWin[i]++;
        }
        _totalSpinsInSession++;
        if (_spinsSincePurchase != -1)
        {
            _spinsSincePurchase++;
        }
    }

    private void GotWin(int numWins)
    {
        _spinsSinceWin[(int)ForcedWinTypeArray.regularWin] = 0;
        _timeOfLastWin[(int)ForcedWinTypeArray.regularWin] = DateTime.UtcNow;
    }

    private void GotBigWin(int numBigWins)
    {
        _spinsSinceWin[(int)ForcedWinTypeArray.bigWin] = 0;
        _timeOfLastWin[(int)ForcedWinTypeArray.bigWin] = DateTime.UtcNow;
        GotWin(0);
    }

    private void GotScatter(int numScatters)
    {
        _spinsSinceWin[(int)ForcedWinTypeArray.scatter] = 0;
        _timeOfLastWin[(int)ForcedWinTypeArray.scatter] = DateTime.UtcNow;
        GotWin(0);
    }

    private void GotBonus(int numBonus)
    {
        _spinsSinceWin[(int)ForcedWinTypeArray.bonus] = 0;
        _timeOfLastWin[(int)ForcedWinTypeArray.bonus] = DateTime.UtcNow;
        GotWin(0);
    }


    public float _usdSpentToday
    {
        get
        {
            return IAPManager.instance._USDSpendToday;
        }
    }


    /// <summary>
    /// Sums USD price times count over every persisted SKU: one SKU at 4.99 with count 2 gives
    /// 9.98. Null or empty records give 0.
    /// </summary>
    public float _usdSpentTotal
    {
        get
        {
            var mPersistedData = _brain._pd;
            if (mPersistedData.purchasedSkus != null && mPersistedData.purchasedSkus.Count > 0)
            {
                var mUsdSpentToday = 0.0f;

                foreach (var kvp in mPersistedData.purchasedSkus) {
                    mUsdSpentToday += IAPManager.instance.GetUsdPriceForSku(kvp.Key)*kvp.Value;
                }

                return mUsdSpentToday;
            }
            else
            {
                return 0.0f;
            }
        }
    }
}
