using UnityEngine;
using FC;
using System;
using System.Collections.Generic;
using URandom; 

public class ExpManagerModel  {
    public const double EXP_PERCENT_FROM_BET = 0.8;     // we start gaining this percentage of the bet amount once you surpass this level.
    public const double EXP_MODIFIER_FOR_STAR = 1.0 / 5.0;    // xp return of an exp star sprite -- xp * X / # stars = what each star is worth
    /// <summary>
    /// Used as the next-level target once the player is past the last level in the table.
    /// </summary>
    const double MAX_EXP_NEXT_LEVEL = 6.6732e+11;

    public List<double> _expLevels;			// experience needed to advance
    public double _nextExpAmount;

    private SlotMachineModel _slotMachine;
    PersistedData _pd;
    TournamentDataManager _tdm;
    Brain _brain;

    public ExpManager _view;

    public event Action<int> _onLevelIncreased;

    public double _expAmount
    {
        get { return _pd.xpAmount; }
        set { _pd.xpAmount = value; }
    }

    public int _expLevel
    {
        get { return _pd.xpLevel; }
        set { _pd.xpLevel = value; }
    }

    public ExpManagerModel(ExpManager view)
    {
        _view = view;
        _brain = Brain.instance;
        _brain.OnCreatedSlotMachineModel += OnCreatedSlotMachineModel;
        _tdm = Brain.instance._tdm;
    }

    void OnCreatedSlotMachineModel(SlotMachineModel slotMachineModel)
    {
        _slotMachine = slotMachineModel;
    }

    internal void LoadTuningData(TuningData tuning)
    {
        LoadTextData(tuning.xpLevels);
    }

    private void LoadTextData(string xpLevels) {

		FC.Debug.Log ("ExpManagerModel: LoadTextData");

		_expLevels = new List<double>();		// clear array of what we think the levels are

		// Skips blank lines, and lines starting with space, '#' or '/' are treated as comments.
		string[] lines = xpLevels.Split(new string[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
		foreach (string line in lines) {
			if (line[0] == ' ' || line[0] == '#' || line[0] == '/') {
				continue;
			}

			// A line with fewer than two fields is logged and skipped, which shifts every later
			// level by one.
			string[] toks = line.Split(new string[] { ",", ", " }, StringSplitOptions.RemoveEmptyEntries);
			if (toks.Length < 2) {
				FC.Debug.LogError("Error parsing EXP file!");
				continue;
			}

			// Only the second column is used, so the list index stands for the level and row order
			// matters.
			_expLevels.Add(Double.Parse(toks[1]));		// record experience level

		}

		FC.Debug.Log ("ExpManagerModel: processed " + _expLevels.Count + " xp levels");

	}

    internal void RestoreFromDataPersister(PersistedData data)
    {
        _pd = data;
        _expLevel = data.xpLevel;
        _expAmount = data.xpAmount;

        // Making sure the data doesn't break. Nobody should have a level less than 1 xp level.
        if (_expLevel == 0)
        {
            _expLevel = 1;
            _expAmount = 0;
        }

        // setup what we will be needing for our progress bar and what level we are on
        // also holds our max expected xp level
        if (_expLevel >= _expLevels.Count)
        {
            _nextExpAmount = MAX_EXP_NEXT_LEVEL;
        }
        else
        {
            // _expLevels[n] holds the xp needed to leave level n.
            _nextExpAmount = _expLevels[_expLevel];
        }
    }

    public void IncrementLevel()
    {
        _expLevel++;
        PersistedDataChangeManager.instance.AddChange(new PersistedDataChangeInfoLevelUp());
        // Extra xp carries over into the new level and never drops below zero.
        _expAmount -= _nextExpAmount;
        if (_expAmount < 0)
        {
            _expAmount = 0;
        }
        // Throws if the new level is past the end of the table; WillLevelUp keeps one more entry
        // in reserve.
        _nextExpAmount = _expLevels[_expLevel];

        if (_onLevelIncreased != null)
        {
            _onLevelIncreased(_expLevel);
        }
        _view.IncrementLevel();
    }

    public bool WillLevelUp()
    {
        // Level-up needs enough xp and a following entry in the table, so the last entry is never
        // reached.
        return (_expAmount >= _nextExpAmount) && (_expLevels.Count > (_expLevel + 1));
    }

    // did the user earn a new level?
    public bool CheckForLevelUp()
    {
        // already leveling up
        if (_view.IsLevelingUp())
        {
            return true;
        }

        if (_tdm == null || _slotMachine == null)
        {
            return false;
        }

        // Level-ups wait until free spins end.
        if (_slotMachine._isFreeSpinning)
        {
            return false;
        }

        // Level ups are not yet allowed to be triggered from anything outside the Slot machine
        if (UiManager.instance._parentState == UiState.SlotMachine && WillLevelUp() && _slotMachine._readyForLevelUp)
        {
            _view.ActivateJackpot();
            return true;
        }

        return false;
    }


    // used for exp stars
    public void AddExperienceRaw(double xp, bool addToView = false)
    {
        _expAmount += xp;

        CheckForLevelUp();

        // If we don't add to view. The view will handle its own coin movements and level up checks
        if(addToView == true)
        {
            _view.AddExperienceToView(xp);
        }
    }

    // normal exp gain after spinning
    public double AddExperienceFromBetAmount(double betAmount, double xpMod = 1)
    {
        // default
        double expPercentFromBet = EXP_PERCENT_FROM_BET;
        if (_slotMachine != null && _slotMachine._themeConfig != null && _slotMachine._themeConfig._useCustomExperienceFromBet)
        {
            expPercentFromBet = _slotMachine._themeConfig._customExperienceFromBet;
        }

        // get raw xp awarded
        double xpAward = betAmount * expPercentFromBet * xpMod * _brain._vipManagerModel.GetCurrentXpMultiplier();

        // special logic required for theme mobo since this handles it's own experience mods
        if (_slotMachine != null && _slotMachine._themeConfig != null && string.IsNullOrEmpty(_slotMachine._themeConfig._id) && _slotMachine._view.enabled
            && _slotMachine._view._go.activeInHierarchy)
        {
            xpAward *= GetBonusExperienceModiferForTheme(_slotMachine._themeConfig._id);
        }

        AddExperienceRaw(xpAward);

        return xpAward;
    }

    public double GetBonusExperienceModiferForTheme(string theme)
    {
        // Need to null out the promo so we don't accidentally show it
        PromoWindow._bonusExperiencePromo = null;

        return 1.0;
    }
}
