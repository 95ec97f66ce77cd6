/*
 * Runs the timed coin bonus shown on a bar button. BUpdate, called from outside, checks at most
 * once per second whether server time has passed the persisted next collection time. It then
 * switches the button, decoration, coin sprite and text between a ready state and a countdown. For
 * players not logged in to Facebook, the countdown alternates with a connect prompt. GetBonus pays
 * the reward, stores the next collection time, records and uploads the collection, and starts a
 * coin spew whose callback runs GetBonus_Complete to allow the next collection.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using Facebook.Unity;

/// <summary>
/// The Bonus is just a timer where the player gets an awards every x seconds
/// </summary>
public class Bonus : MonoBehaviour
{
	/// <summary>
	/// Filled by the data-loaded callback registered in Awake; _NextCollectionTime needs it set.
	/// </summary>
	private PersistedData _pd;
	
    public Button _displayButton;
    public GameObject _displayDecoration;
    public Button _offButton;

	public GameObject _fbConnectObject;

	public TextMeshProUGUI _displayText;
	public GameObject _coinSource;
	public GameObject _coinSprite;

	protected BonusModel _bonusModel;

	protected bool _isCollectingBonus;
	protected bool _wasBonusReady;

	protected uint _prevUpdateSec;
	/// <summary>
	/// Counts BUpdate ticks during the countdown, cycling 0 to 10; the Facebook prompt shows for
	/// values 5 and up.
	/// </summary>
	protected uint _fbToggleClock;
	private float _fbToggleTime = 5f;

	public string _bonusReadyText = "READY!";

	public event Action _onBonusCollected;
	public event Action _onBonusReady;

	public static Bonus instance = null;

    public bool _CollectingBonus
    {
        get{
			return _isCollectingBonus;
        }
    }

	public DateTime _NextCollectionTime
	{
		get{
			return _pd.bct.ToUniversalTime();
		}
		set{
			_pd.bct = value;
		}
	}

	public bool _IsBonusReady
	{
		get{
			// Without a synchronized server time the bonus never counts as ready.
			if(!ServerTimeManager.instance._hasServerTime)
			{
				return false;
			}

			DateTime serverTime = ServerTimeManager.instance.GetServerTimeUtcNow(false);

			return serverTime >= _NextCollectionTime;
		}
	}
	
    public bool _ShowingFBConnect
    {
		get{
			if (!_IsBonusReady)
				return false;

			if (!_IsFBToggleState)
				return false;

			return true;
		}
    }

	public bool _IsFBToggleState
	{
		get{
			if (FB.IsLoggedIn)
				return false;

			if (Time.timeSinceLevelLoad <= _fbToggleTime)
				return false;

			if (_fbToggleClock < _fbToggleTime)
				return false;

			return true;
		}
	}

	/// <summary>
	/// Returns the opposite of _IsFBToggleState in every case.
	/// </summary>
	public bool _IsOffToggleState
	{
		get{
			if (FB.IsLoggedIn)
				return true;

			if (Time.timeSinceLevelLoad <= _fbToggleTime)
				return true;

			if (_fbToggleClock >= _fbToggleTime)
				return false;

			return true;
		}
	}

	public bool _BonusChestTimerStillHasTimeLeft
	{
		get{
			return !_IsBonusReady;
		}
	}

    void Awake()
    {
		if(_displayButton == null)
		{
			FC.Debug.LogError("[TimedBonusController] Must have a display button reference");
		}

		if(_offButton == null)
		{
			FC.Debug.LogError("[TimedBonusController] Must have an off button reference");
		}

		if(_displayText == null)
		{
			FC.Debug.LogError("[TimedBonusController] Must have a text reference");
		}

		_bonusModel = new BonusModel(Brain.instance);
		Brain.instance._bonusModel = _bonusModel;

		instance = this;

		DataPersister.instance.AddOnDataLoadedCallback((PersistedData pd) => { _pd = pd; });
    }

	public void BUpdate()
	{
		// Whole seconds of unscaled time throttle the work: after a run at 12.0, a call at 12.4
		// returns and one at 13.0 runs.
		if (_prevUpdateSec >= (uint)Time.unscaledTime)
		{
			return;
		}

		// Returns before recording the second, so the next call retries once tuning data has
		// arrived.
		if (!TuningDataManager.instance._tuningDataDownloaded) {
			return;
		}
		_prevUpdateSec = (uint)Time.unscaledTime;

		if (_IsBonusReady)
        {
			if(!_wasBonusReady && _onBonusReady != null)
			{
				_onBonusReady();
				_fbToggleClock = 0;
			}

			_displayButton.gameObject.SetActive(true);
			_displayButton.interactable = true;
            _displayDecoration.SetActive(true);
			
            _offButton.gameObject.SetActive(false);
			_offButton.targetGraphic.enabled = false;
			
			_fbConnectObject.gameObject.SetActive(false);

			_coinSprite.SetActive(false);

			_displayText.text = _bonusReadyText;

			_wasBonusReady = true;
		}
        else
        {	
            _displayButton.interactable = false;
            _displayDecoration.SetActive(false);
			
            _offButton.gameObject.SetActive(true);
			_offButton.targetGraphic.enabled = true;
			
			_coinSprite.SetActive(true);

			// The first not-ready tick after a ready one leaves the clock alone. Otherwise it
			// advances, and passing 10 (twice _fbToggleTime) wraps it to 0. Each cycle therefore
			// shows the countdown for five ticks and the prompt for six.
			if (!_wasBonusReady)
			{
				if ((_fbToggleClock += 1u) > _fbToggleTime * 2)
				{
					_fbToggleClock = 0;
				}
			}

			_wasBonusReady = false;
			UpdateOffToggleState();
        }
    }

	protected void UpdateOffToggleState()
	{
		if (_IsFBToggleState)
		{
			_fbConnectObject.SetActive(true);
			_offButton.gameObject.SetActive(false);
			_offButton.targetGraphic.enabled = false;
			_displayButton.gameObject.SetActive(false);

			_coinSprite.SetActive(false);
		}
		else
		{
			_fbConnectObject.SetActive(false);
			_offButton.gameObject.SetActive(true);
			_offButton.targetGraphic.enabled = true;
			_displayButton.gameObject.SetActive(true);
			
			_coinSprite.SetActive(true);

			UpdateOffTimeFormat();
		}
	}

	protected void UpdateOffTimeFormat()
	{
		TimeSpan timeToBonus = TimeToNextBonus();

		// Days appear only when at least one remains: 1 day 2 h 3 min 4 s reads 01:02:03:04,
		// otherwise 02:03:04.
		if (timeToBonus.Days > 0)
		{
			_displayText.text = string.Format("{0:D2}:{1:D2}:{2:D2}:{3:D2}", timeToBonus.Days, timeToBonus.Hours, timeToBonus.Minutes, timeToBonus.Seconds);
		}
		else
		{
			_displayText.text = string.Format("{0:D2}:{1:D2}:{2:D2}", timeToBonus.Hours, timeToBonus.Minutes, timeToBonus.Seconds);
		}
	}

    public void ButtonClicked_On()
    {
		GetBonus();
    }
	
	public void ClickedFacebookButton()
	{
		LobbyBottomBar.instance.ConnectToFB("bottom bar");
	}

	//open up the shop to see money
	public void ButtonClicked_Off()
	{
		 AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._uiButtonClick);

		 if(!_IsFBToggleState)
		 {
			UiManager.instance.ShowIAPScreen(transform, false);

			IAPScreen._refer = "collect_hourly_bonus";
		 }
	}
    
	// How many seconds
    public int SecondsUntilNextBonus()
    {
		DateTime serverTime = ServerTimeManager.instance.GetServerTimeUtcNow();
		return Mathf.RoundToInt((float)_NextCollectionTime.Subtract(serverTime).TotalSeconds);
    }

	public TimeSpan TimeToNextBonus()
	{
		DateTime serverTime = ServerTimeManager.instance.GetServerTimeUtcNow();
		return _NextCollectionTime - serverTime;
	}

	public void GetBonus()
	{
		GetBonus(_coinSource.transform, CoinSpewType.Normal, null);
	}

	public void GetBonus(Transform _effectSpawnLoc, CoinSpewType _spewType, Action onSpewFinish = null)
	{
		// _isCollectingBonus stays set until the spew callback, so repeated clicks meanwhile pay
		// nothing.
		if (_IsBonusReady && !_isCollectingBonus)
		{
			FC.Debug.Log("GetBonus - opening chest!");
			_isCollectingBonus = true;

			DateTime serverTimeLocal = ServerTimeManager.instance.GetServerTimeLocal(false);
			DateTime timeToday = serverTimeLocal.Date;

			float coinSource = 0f;
			
			float baseReward = Brain.instance._gameConsts.FIXED_HOURLY_BONUS;
			
			float streakBonus = 0f;
			
			if(DataPersister.instance._data.daysPlayedInARow > 0)
			{
				// A streak of at least one day adds a second base amount.
				streakBonus = baseReward;
			}

			float vipBonus = 0f;
			
			if(Brain.instance._vipManagerModel.GetCurrentLevel() > 0)
			{
				// The VIP part is what the multiplier adds on top of base plus streak, making the
				// total (base + streak) * multiplier: base 1000 with a streak and multiplier 1.5
				// gives 3000.
				vipBonus = (baseReward + streakBonus) * Brain.instance._vipManagerModel.GetCurrentDailyGiftMultiplier();
				vipBonus -= baseReward;
				vipBonus -= streakBonus;
			}

			coinSource = baseReward + vipBonus + streakBonus;
			
			Brain.instance._credits.AddCredits(coinSource, false, CreditBalanceModel.Giver.Normal);
			
			DateTime timeNow = ServerTimeManager.instance.GetServerTimeUtcNow();
			PersistedDataChangeManager.instance.AddChange(new PersistedDataChangeInfoCollectTimedBonusChest { collectionTime = timeNow, bonusAmount = coinSource });
			// The next collection is measured from the server time of this one.
			_NextCollectionTime = timeNow.AddSeconds(BonusModel.GetBonusTime(Brain.instance)); 

			// Upload the event on collection
			TrackingEvent selectEvent = new TrackingEvent(TrackingEventCategory.collect, TrackingEventType.hourly_bonus);
			selectEvent.coin_source = (ulong)coinSource;
			TrackingEngine.UploadEvent(selectEvent, true);
			
			// Combining a null onSpewFinish leaves just GetBonus_Complete, so the flag clears when
			// the spew calls back either way.
			SpewManager.instance.SpewFakeCoins(coinSource, 0.2f, _effectSpawnLoc, new Vector3(0, 0, -500f), CreditBalance.instanceTotalCredits, 0.5f, false, GetBonus_Complete + onSpewFinish, _spewType, null, true);
			AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._menuCoins);
			DataPersister.instance.SaveData(true);
		}
	}

	protected void GetBonus_Complete()
	{
		if (_onBonusCollected != null)
		{
			_onBonusCollected();
		}
		_isCollectingBonus = false;
    }
}
