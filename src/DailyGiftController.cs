/*
 * Tracks when the next daily gift can be collected, drives the collect and countdown buttons, and
 * grants the gift. When saved data loads, the next collection time becomes the day after
 * lastDayPlayed, and GetGift later sets it to the following midnight in server-local time.
 * BUpdate, driven by DailyHourlyGiftController, refreshes the buttons at most once per second.
 * GetGift adds credits, updates the streak and saves, while _isCollectingGift stays set until the
 * coin spew calls GetBonus_Complete.
 */
using System;
using FC;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DailyGiftController : MonoBehaviour
{
	public event Action OnGiftCollected;

    /// <summary>
    /// Assigned in Start; other scripts reach the controller through it.
    /// </summary>
    public static DailyGiftController instance = null;

	public Button _displayButton;
	public TextMeshProUGUI _displayText;
	public GameObject _displayDecoration;
	public Button _offButton;
	public GameObject _coinSource;

	protected bool _isCollectingGift;
	public bool _CollectingGift { get { return _isCollectingGift; } }

	/// <summary>
	/// MinValue keeps the gift ready until the data-load callback supplies a real date.
	/// </summary>
	public DateTime _nextCollectionTime = DateTime.MinValue ;
    public DateTime _NextCollectionTime { get { return _nextCollectionTime; } }

	protected float _prevUpdateSec;
	public string _displayTextValue = "COLLECT!";

    /// <summary>
    /// Returns false whenever server time is unknown, so a gift can never become ready on device
    /// time alone.
    /// </summary>
    public bool _IsGiftReady
	{
        get
        {
            if (!ServerTimeManager.instance._hasServerTime)
            {
                return false;
            }
            return ServerTimeManager.instance.GetServerTimeLocal() >= _NextCollectionTime;
        }
	}

    // Use this for initialization
    void Start()
	{
		if (_displayButton == null)
		{
            FC.Debug.LogError("[DailyGiftController] Must have a display button reference");
		}
		if (_offButton == null)
		{
            FC.Debug.LogError("[DailyGiftController] Must have an off button reference");
		}
    
        instance = this;

		DataPersister.instance.AddOnDataLoadedCallback((PersistedData pd) =>
		{
			// Data has loaded, restore the time from the prior collection
			_nextCollectionTime = pd.lastDayPlayed.AddDays(1);
		});
        
        TuningDataManager.instance.AddOnGotTuningDataCallback((TuningData td) =>
        {
            _displayText.text = _displayTextValue;
        });

	}

	public void BUpdate()
	{
        // The uint cast truncates to whole seconds, so the body runs once per second: at 12.7 s
        // the value is 12, and if 12 is already stored, it returns until 13.0 s. It also waits for
        // tuning data.
        if (_prevUpdateSec >= (uint)Time.unscaledTime ||
            !TuningDataManager.instance._tuningDataDownloaded)
		{
			return;
		}
		_prevUpdateSec = (uint)Time.unscaledTime;

		// A gift that is still being spewed counts as ready, so the collect state stays visible
		// until the spew ends.
		if (_IsGiftReady || _isCollectingGift)
		{
			_displayButton.gameObject.SetActive(true);
			_displayButton.interactable = true;
			if (_displayDecoration != null)
			{
				_displayDecoration.SetActive(true);
			}
			_offButton.targetGraphic.enabled = false;
            _offButton.gameObject.SetActive(false);

			_displayText.text = _displayTextValue;
		}
		else
		{
			_displayButton.interactable = false;
			if (_displayDecoration != null)
			{
				_displayDecoration.SetActive(false);
			}
            _offButton.gameObject.SetActive(true);
            _offButton.targetGraphic.enabled = true;

			TimeSpan timeNextGiftBox = TimeToNextGift();

			// When there are whole days, a day field is added: 1 day 2 h 3 min 4 s shows as
			// 01:02:03:04, while 2 h 3 min 4 s shows as 02:03:04.
			if (timeNextGiftBox.Days > 0)
			{
				_displayText.text = string.Format("{0:D2}:{1:D2}:{2:D2}:{3:D2}", timeNextGiftBox.Days, timeNextGiftBox.Hours, timeNextGiftBox.Minutes, timeNextGiftBox.Seconds);
			}
			else
			{
				_displayText.text = string.Format("{0:D2}:{1:D2}:{2:D2}", timeNextGiftBox.Hours, timeNextGiftBox.Minutes, timeNextGiftBox.Seconds);
			}
		}
	}

	public void ButtonClicked_On()
	{
        GetGift();
	}

    // Just a button to go to the shop.
    public void ButtonClicked_Off()
    {
        AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._uiButtonClick);
        UiManager.instance.ShowIAPScreen(transform);
        IAPScreen._refer = "collect_daily_bonus";
    }

	/// <summary>
	/// This goes negative once the gift is ready.
	/// </summary>
	public TimeSpan TimeToNextGift()
	{
		return (_NextCollectionTime - ServerTimeManager.instance.GetServerTimeLocal());
	}

	public void GetGift()
	{
        GetGift(_coinSource.transform, CoinSpewType.NormalReversed);
	}

    public void GetGift(Transform _effectSpawnLoc, CoinSpewType _spewType, Action onSpewFinish = null)
	{
		// Together these checks block a second grant while the first grant's spew is still
		// running.
		if (_IsGiftReady && !_isCollectingGift)
		{
			if (!TuningDataManager.instance._tuningDataDownloaded)
			{
				FC.Debug.Log("GetGift - trying to open chest but tuning data not downloaded yet.");
				return;
			}

			FC.Debug.Log("GetGift - opening chest!");
			_isCollectingGift = true;
			// Date drops the time of day, so the streak compares calendar days and the next
			// collection opens at midnight.
			DateTime now = ServerTimeManager.instance.GetServerTimeLocal().Date;
			float coinAmount = 0;
			float fixedBonus = Brain.instance._gameConsts.FIXED_DAILY_BONUS;
			float dailyMultiplierBonus = 0;
			// Playing yesterday doubles the fixed bonus and extends the streak; any gap resets it
			// to 0.
			var yesterday = now.AddDays(-1).Date;

			if (DataPersister.instance._data.lastDayPlayed.Date == yesterday)
			{
				dailyMultiplierBonus = fixedBonus;
				DataPersister.instance._data.daysPlayedInARow++;
			}
			else
			{
				DataPersister.instance._data.daysPlayedInARow = 0;
			}
			float vipBonus = 0f;
			if (Brain.instance._vipManagerModel.GetCurrentLevel() > 0)
			{
				// This works out to (fixed + streak) × (multiplier − 1), which makes the total
				// (fixed + streak) × multiplier. With a fixed 100, a played-yesterday bonus of 100
				// and a multiplier of 1.5, VIP adds 100 and the total is 300.
				vipBonus = (fixedBonus + dailyMultiplierBonus) * Brain.instance._vipManagerModel.GetCurrentDailyGiftMultiplier();
				vipBonus -= fixedBonus;
				vipBonus -= dailyMultiplierBonus;
			}
			coinAmount = fixedBonus + vipBonus + dailyMultiplierBonus;

			// just give the credits, thee UI will just shit them out of the credit display
			Brain.instance._credits.AddCredits(coinAmount);
			// Persisting today is what the data-load callback uses on the next run to rebuild
			// _nextCollectionTime.
			DataPersister.instance._data.lastDayPlayed = now;
            _nextCollectionTime = now.AddDays(1);
		
			// The coin amount is cast to ulong, which drops any fraction.
			TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.collect, TrackingEventType.daily_bonus)
			{
				coin_source = (ulong) coinAmount,
                val = DataPersister.instance._data.daysPlayedInARow
			}, true);

			// Combining with a null onSpewFinish leaves only GetBonus_Complete. When the spew
			// finishes, that raises OnGiftCollected and clears the collecting flag.
			SpewManager.instance.SpewFakeCoins(coinAmount, 0.2f, _effectSpawnLoc, new Vector3(0, 0, -500), CreditBalance.instanceTotalCredits, 0.5f, false, GetBonus_Complete + onSpewFinish, _spewType);
            AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._menuGift);
			DataPersister.instance.SaveData();
		}
	}

	protected void GetBonus_Complete()
	{
        if (OnGiftCollected != null)
            OnGiftCollected();
		_isCollectingGift = false;
	}
}
