using UnityEngine;

public class BonusWheelModel
{
    public const int NUM_PRIZES = 7;								// how many slots on the wheel

    BonusWheelWindow _view;
    public BonusWheel3dModel _wheelModel;							// the wheel 3d model
    TuningData _tuning;
    PersistedData _pd;

    Brain _brain;													// the big brain

    public int _dayNumber;											// what day is the user on
    public bool _bonusSpin;											// is this a bonus spin, or did we wait all day?

    public BonusWheelModel(BonusWheelWindow view, TuningData tuning, PersistedData pd, Brain brain)
    {
        _view = view;
        _tuning = tuning;
        _pd = pd;
        _brain = brain;
    }

    public void SetDayNumber(int number, bool bonusSpin=false)
    {
        // Clamps the day into 1..NUM_PRIZES, so 0 or negatives become 1 and 9 becomes 7.
        _dayNumber = Mathf.Max(1, Mathf.Min(number, NUM_PRIZES));
        _bonusSpin = bonusSpin;
    }

    public void SaveData()
    {
        // A bonus spin uses up a stored spin and leaves the daily streak and last-played time
        // alone.
        if (_bonusSpin)
        {
            _pd.prizeWheelSpins--;
        }
        else
        {
            _pd.lastDayPlayed = System.DateTime.UtcNow;
            _pd.daysPlayedInARow = _dayNumber;
        }
        // The prize is given, so the stored slice is cleared and the next InitializeSpin calculates
        // a fresh one with that day's weights.
        _pd.bonusWheelSpinResult = 0;
        DataPersister.instance.SaveData();
    }

    public void GivePrize(TreasurePrizeType boostType)
    {
        BonusWheel3dModel.PrizeData data = _wheelModel.GetPrizeDataForSliceNum(_pd.bonusWheelSpinResult);
        // Prize types other than variable coins show an amount of 1 and grant nothing here.
        double amount = 1;
        switch (data.prizeType)
        {
            case TreasurePrizeType.CoinVariableAmount:
                {
                    // Scales the slice value by the progression bonus and floors it, e.g. 2.5 *
                    // 1000 gives 2500 coins.
                    amount = Mathf.FloorToInt(_brain._bonusModel.GetProgressionBonus(0) * data.value);
                    _brain._credits.AddCredits(amount, false, CreditBalanceModel.Giver.Normal);
                }

                break;
        }

        PersistedDataChangeManager.instance.AddChange(new PersistedDataChangeInfoBonusWheel { _boostType = boostType, _spinningTime = System.DateTime.UtcNow });
        // save the data here so that we can give the prize without fear
        SaveData();
        _view.SetPrizeDisplay(data, amount);
    }
}
