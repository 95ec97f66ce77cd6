using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The daily prize wheel. UiManager.ShowBonusWheelWindow makes it and sets the streak day (and
/// whether it is a bought bonus spin); a spin stops on the slice BonusWheel3dModel draws from the
/// prize table (_prizeTable), BonusWheelModel gives and saves the prize, and SetPrizeDisplay shows
/// it, with the share pop-up (_popupPrefab) on it. The window cannot be closed while the wheel turns.
/// </summary>
public class BonusWheelWindow : FullScreenWindow
{
    /// <summary>Seconds after a wheel was shown during which no other one is shown.</summary>
    public const float PRIZE_WHEEL_DISPLAY_TIME = 30f;

    public static BonusWheelWindow instance;
    /// <summary>Whether this session's wheel check has been made (promos wait for it).</summary>
    public static bool _checkedBonusWheel;
    public static float _seenPrizeWheelTime = float.MinValue;

    public TextAsset _prizeTable;
    public float _spinTime = 4f;
    public TextBoxProxy _dayText;
    public TextBoxProxy _prizeText;
    public BonusWheelPopupWindow _popupPrefab;

    private BonusWheelModel _model;
    private bool _spinning;
    private bool _spun;

    /// <summary>
    /// Shows the wheel when it is due: a bought bonus spin is waiting, or no wheel was spun yet on
    /// the current (server) day; the streak day goes up by one after a spin yesterday, else starts
    /// at 1. Checked once per session, once the saved data and the server time are known. Returns
    /// whether the wheel is now shown.
    /// </summary>
    public static bool ConditionallyShowBonusWheel()
    {
        if (_checkedBonusWheel || instance != null)
            return false;
        if (DataPersister.instance == null || DataPersister.instance._data == null || UiManager.instance == null
            || ServerTimeManager.instance == null || !ServerTimeManager.instance._hasServerTime)
            return false;

        _checkedBonusWheel = true;

        PersistedData pd = DataPersister.instance._data;
        DateTime today = ServerTimeManager.instance.GetServerTimeLocal().Date;
        bool bonusSpin = pd.prizeWheelSpins > 0;
        int day;
        if (bonusSpin)
            day = pd.daysPlayedInARow;
        else if (pd.lastDayPlayed.Date >= today)
            return false;
        else
            day = pd.lastDayPlayed.Date == today.AddDays(-1) ? pd.daysPlayedInARow + 1 : 1;

        UiManager.instance.ShowBonusWheelWindow(day, bonusSpin);
        return instance != null;
    }

    public override void Awake()
    {
        instance = this;
        base.Awake();
    }

    public override void Start()
    {
        base.Start();
        DoneLoading();
    }

    public void SetDayNumber(int dayNumber, bool bonusSpin)
    {
        _model = new BonusWheelModel(this, TuningDataManager._data, DataPersister.instance._data, Brain.instance);
        _model.SetDayNumber(dayNumber, bonusSpin);
        BonusWheel3dModel wheel = new BonusWheel3dModel(BonusWheelModel.NUM_PRIZES, _model, DataPersister.instance._data, Brain.instance);
        if (_prizeTable != null)
            wheel.LoadData(_prizeTable.text);

        if (_dayText != null)
            _dayText.text = bonusSpin ? "BONUS SPIN" : string.Format("DAY {0}", _model._dayNumber);
    }

    /// <summary>The spin button: turns the wheel once, then gives the prize.</summary>
    public void SpinClicked()
    {
        if (_spinning || _spun || _model == null || _model._wheelModel._prizeData == null)
            return;
        _spinning = true;
        _model._wheelModel.InitializeSpin();
        StartCoroutine(SpinCor());
    }

    IEnumerator SpinCor()
    {
        yield return new WaitForSeconds(_spinTime);
        BonusWheel3dModel.PrizeData data = _model._wheelModel.GetPrizeDataForSliceNum(_model._wheelModel._sliceToStop);
        _model.GivePrize(data.prizeType);
    }

    public void SetPrizeDisplay(BonusWheel3dModel.PrizeData data, double amount)
    {
        _spinning = false;
        _spun = true;
        if (_prizeText != null)
            _prizeText.text = data.prizeType == TreasurePrizeType.CoinVariableAmount
                ? string.Format("YOU WON {0:N0} COINS!", amount)
                : string.Format("YOU WON {0}!", data.prizeType);
        if (_popupPrefab != null)
            Instantiate(_popupPrefab, transform).SetText(data);
    }

    protected override bool Advance()
    {
        return _spinning || base.Advance();
    }

    protected override void AfterShow()
    {
        _seenPrizeWheelTime = Time.time;
        _checkedBonusWheel = true;
        base.AfterShow();
    }
}
