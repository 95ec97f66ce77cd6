/*
 * Shows the player's experience level and progress bar, keeping view copies (_expAmountView,
 * _expLevelView, _nextExpAmountView) apart from the ExpManagerModel so the bar can lag behind the
 * model while stars fly and level-ups play. Awake creates the model and hands it to Brain. Once
 * tuning data arrives, each later data load restores the model and resets the bar. ResetBar copies
 * model values into the view only while _readyForReset is set; otherwise it records _needsReset,
 * and IncrementLevel later performs that deferred reset. ActivateJackpot clears readiness while
 * the level-up sequence runs.
 */
using UnityEngine;
using System.Collections;
using System;
using FC.Saves;

public class ExpManager : MonoBehaviour
{
	public double _expAmountView
	{
		get { return __expAmountView; }
		set { __expAmountView = value; }
	}

	public double _levelUpPercent
	{
		// Fraction of the current level filled, read from the model rather than the view, e.g. 250
		// of 1000 gives 0.25.
		get { return _model._expAmount / _model._nextExpAmount; }
	}
	
	private double __expAmountView = 0;
	
	public int _expLevelView;
	public double _nextExpAmountView;
	
	public ProgressBarControl _progressBar;
    public Transform _starRootT;
    public Transform _starSpewOrigin;
    public ParticleSystem _starFX;
	
    public Transform _star;
    public tk2dSprite _starSprite;
    public Transform _starT;
    public AnimationCurve _starRotateCurve;
    public AnimationCurve _starScaleCurve;
	
    FlowControl _starSpewFlowControl = new FlowControl();

	public const float BAR_ANIM_TIME = 2.0f;
	public const float BAR_ANIM_WAIT_TIME = 0.5f;
	
	/// <summary>
	/// _readyForReset gates ResetBar, _needsReset remembers a reset asked for while gated, and
	/// _levelingUp marks a running jackpot sequence.
	/// </summary>
	bool _readyForReset = false;
	bool _needsReset = false;
	bool _levelingUp = false;
	
	public TextBoxProxy _levelText;
	public TextBoxProxy _levelStarText;
	
	public enum ExpTextMode { Points, Percent };
	public ExpTextMode _expTextMode;
	public TextBoxProxy _expText;
	public GameObject _expBar;
	public GameObject _expBarBg;
	protected float _textFitWidth;
	protected Vector3 _textStartSize;
	
	public ExpManagerModel _model;

    public bool _uploadedLog = false;

	public static ExpManager instance;
	
	void Awake()
	{
        instance = this;

		_model = new ExpManagerModel(this);
		Brain.instance._xp = _model;

        _uploadedLog = false;

		if(_expText != null)
			_textStartSize = _expText.transform.localScale;
        if(Brain._widescreen) {
            _textFitWidth = 5.74f;
        } else {
            _textFitWidth = 6.5f;
        }
    }
	
	void Start ()
	{
		// Unless data has already been restored, _readyForReset is still false here, so this
		// SetupBar call only sets _needsReset.
		TuningDataManager.instance.AddOnGotTuningDataCallback(LoadTuningData);
		SetupBar();
    }
		
	public void SetupBar()
	{
		ResetBar(true);
	}
	
	void RestoreFromDataPersister(PersistedData data)
    {
		_model.RestoreFromDataPersister(data);
		_readyForReset = true;
		_levelingUp = false;
		ResetBar(true);
    }
	
	void LoadTuningData(TuningData tuning)
	{
		_model.LoadTuningData(tuning);
	    // Removing before adding keeps a single registration if tuning data is delivered more than
	    // once.
	    DataPersister.instance.RemoveOnDataLoadedCallback(RestoreFromDataPersister);
	    DataPersister.instance.AddOnDataLoadedCallback(RestoreFromDataPersister);
	}
	
	public void AddExperienceToView(double toAdd)
	{
		// Changes only the view total and the bar value; the bar's range stays as the last
		// ResetBar set it.
		_expAmountView += toAdd;
		
		UpdateExpText();
		_progressBar.SetValue((float)_expAmountView, false);
	}

	public void AddFakeExperienceWithSpewingStars(double xp, Transform starSpewArea = null, float starAmount = 0.5f, bool fromBonusXpMessage = true, double xpMod = 1,
        bool noCurve = false, float minUp = 70f, float maxUp = 250f, bool freeSpin = false, float zOffsetStart = 0f, float zOffsetEnd = 0f, Action onLastHitCB = null)
	{
		// StarFlyingAdvance, registered here, disables the flow control; StarsHitDone clears this
		// pending hook once the stars land.
		UiManager.instance._pendingExpManagerStars = StarFlyingAdvance;
		_starSpewFlowControl._enabled = true;

        Transform finalDest = _starRootT;
		
		// Without a spew area, stars start from _starSpewOrigin or, if that is unset, from the
		// options button, and the bonus-message flag is passed as false.
		if ((starSpewArea == null)) {
            Transform start = _starSpewOrigin;
            if(start == null)
                start = LobbyTopBar.instance._optionsButton;
			// onLastHitCB is chained after StarsHitDone; a null onLastHitCB leaves only
			// StarsHitDone.
			SpewManager.instance.SpewFakeStars(starAmount, start, finalDest, StarsHitStarted, new Action(StarsHitDone) + onLastHitCB, _starSpewFlowControl, false, xp, noCurve, minUp, maxUp, freeSpin, zOffsetStart, zOffsetEnd);
		} else {

			SpewManager.instance.SpewFakeStars(starAmount, starSpewArea, finalDest, StarsHitStarted, new Action(StarsHitDone) + onLastHitCB, _starSpewFlowControl, fromBonusXpMessage, xp, noCurve, minUp, maxUp, freeSpin, zOffsetStart, zOffsetEnd);
		}
		StartCoroutine(BarAnimTimer());
	}
    IEnumerator BarAnimTimer()
    {
		yield return new WaitForSeconds(BAR_ANIM_WAIT_TIME + 0.0f);
		if (_starFX != null)
			_starFX.Play();
	}

	public bool IsLevelingUp()
	{
		return _levelingUp;
	}
	public bool WillLevelUp()
	{
		// True only when no level-up is running, the threshold is met and a further level entry
		// exists; at level 4 with five entries, 5 > 5 fails.
		return _levelingUp == false && _model._expAmount >= _model._nextExpAmount && _model._expLevels.Count > _model._expLevel + 1;
	}

	void StarFlyingAdvance()
	{
		_starSpewFlowControl._enabled = false;
	}
	
	void StarsHitStarted()
	{
	}

    void StarsHitDone()
    {
		UiManager.instance._pendingExpManagerStars = null;
	}

	public void ActivateJackpot()
    {
		_levelingUp = true;
		_readyForReset = false;
        // Readiness is cleared so that ResetBar defers until IncrementLevel sets it again.
        SpewManager.instance.ActivateJackpotMode(_model.IncrementLevel, JackpotStarted, CongratsScreenShown);
	}
	
	void JackpotStarted()
	{
	}
	
	void CongratsScreenShown()
	{
	}
		
	public void ResetBar(bool immediately)
	{
		if(_progressBar == null)
			return;
    
		// Deferred reset: IncrementLevel consumes this flag and calls ResetBar(false), so the bar
		// animates to the new values.
		if(!_readyForReset)
		{
			_needsReset = true;
			return;
		}
		
		_needsReset = false;
		_levelingUp = false;
		_expLevelView = _model._expLevel;
		_expAmountView = _model._expAmount;
		_nextExpAmountView = _model._nextExpAmount;
		if(_levelText != null)
			_levelText.text = "Level " + _expLevelView;
		if(_levelStarText != null)
			_levelStarText.text = _expLevelView.ToString();
				
		UpdateExpText();
		// The range is set before the value so the value is placed against the new level's
		// threshold.
		_progressBar.SetValueRange(0, (float)_nextExpAmountView);
		_progressBar.SetValue((float)_expAmountView, immediately);
    }
	public void UpdateExpText()
	{
		double xp = _expAmountView;
		// Clamps the shown amount, e.g. 5200 of 5000 shows as 5000/5000 or 100%.
		if(xp > _nextExpAmountView)
			xp = _nextExpAmountView;
		
		if(_expText == null)
			return;
		
		string text = "0%";
		if(_expTextMode == ExpTextMode.Points)
		{
			text = string.Format("{0:N0}/{1:N0}", xp, _nextExpAmountView);
		}
		else if(_expTextMode == ExpTextMode.Percent && _nextExpAmountView != 0)
		{
			// Floors the percentage: 1234 of 5000 is 24.68, shown as 24%. With a zero threshold
			// the text stays "0%".
			text = string.Format("{0:N0}%", Mathf.FloorToInt((float)(xp / _nextExpAmountView) * 100f));
		}
		
		_expText.text = text;
	}
	
	internal void IncrementLevel()
	{
		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.play)
		{ 
			sub2 = TrackingEventSub2.level_up,
			sub3 = UiManager.instance.GetCurrentGameStateTheme(),
			sub5 = UiManager.instance.GetCurrentGameState().ToString(), 
			sub6 = _model._expLevel.ToString(), 
			cnt = 1
		}, true);
		
		// Restores readiness after a level-up and runs any reset that was skipped while it was
		// off.
		_readyForReset = true;
		if(_needsReset == true)
			ResetBar(false);
	}
	
}
