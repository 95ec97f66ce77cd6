/*
 * Coordinates the daily gift and the hourly bonus. Each frame, only the reward that is due sooner
 * refreshes its buttons. On a click, it opens a reward window for whichever reward is ready,
 * checking the daily gift first. OpenDailyBonus and OpenHourlyBonus only compute the amounts to
 * display; credits are granted later, when the window closes and calls GetGift or GetBonus.
 */
using System;
using FC;
using UnityEngine;
using UnityEngine.UI;

public class DailyHourlyGiftController : MonoBehaviour
{
    [SerializeField] private Bonus _bonus;
    [SerializeField] private DailyGiftController _dailyGiftController;
    [SerializeField] private GameObject _dailyHourlyBonusScreen;
    /// <summary>
    /// Assigned in Start; DailyHourlyWindow and PromptBonusChestWindow reach the controller through
    /// it.
    /// </summary>
    public static DailyHourlyGiftController _instance = null;

    // Use this for initialization
	private void Start()
    {
        _instance = this;
    }

    // Update is called once per frame
	private void Update()
    {
        if (TuningDataManager.instance == null || !TuningDataManager.instance._tuningDataDownloaded)
        {
            return;
        }
        // While either reward is mid-collection, neither one refreshes, so the buttons stay as
        // they were.
        if (!_dailyGiftController._CollectingGift && !_bonus._CollectingBonus)
        {
            // A ready gift has a negative wait, so it wins here. Otherwise the sooner timer drives
            // the display, and the bonus's _fbConnectObject is hidden while the daily gift owns
            // it.
            if (_dailyGiftController.TimeToNextGift() < _bonus.TimeToNextBonus() ||
                _dailyGiftController._IsGiftReady)
            {
                _bonus._fbConnectObject.gameObject.SetActive(false);
                _dailyGiftController.BUpdate();
            }
            else
            {
                _bonus.BUpdate();
            }
        }
    }

    public void CollectBonuses()
    {
        AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._uiButtonClick);
        // The first two branches do the same thing: when both rewards are ready, the daily window
        // opens first, and closing it chains to the hourly window.
        if (_dailyGiftController._IsGiftReady && _bonus._IsBonusReady)
        {
            OpenDailyBonus();
        }
        else if (_dailyGiftController._IsGiftReady)
        {
            OpenDailyBonus();
        }
        else if (_bonus._IsBonusReady)
        {
            OpenHourlyBonus();
        }
    }

	/// <summary>
	/// The arguments fill the window's base, VIP and return rows, and the window shows their sum as
	/// the total.
	/// </summary>
	public void SpawnBonusWindow(float baseAmt, float bonusAmt, float returnAmt, bool isHourly)
	{
        GameObject go = GameObject.Instantiate(_dailyHourlyBonusScreen);
        go.transform.localScale = Vector3.one;

		DailyHourlyWindow win = go.GetComponent<DailyHourlyWindow>();
		win.SetValues(baseAmt, bonusAmt, returnAmt, isHourly);
    }

    public void OpenDailyBonus()
    {
		if (_dailyGiftController._IsGiftReady)
		{
			if (!TuningDataManager.instance._tuningDataDownloaded)
			{
				UnityEngine.Debug.Log("GetGift - trying to open chest but tuning data not downloaded yet.");
				return;
			}
         
			// This mirrors the math in DailyGiftController.GetGift without changing the streak,
			// lastDayPlayed or credits, so the figures shown match what GetGift grants on the same
			// day.
			DateTime now = ServerTimeManager.instance.GetServerTimeLocal().Date;
			float fixedBonus = Brain.instance._gameConsts.FIXED_DAILY_BONUS;
			float dailyMultiplierBonus = 0;
			var yesterday = now.AddDays(-1).Date;

			if (DataPersister.instance._data.lastDayPlayed.Date == yesterday)
			{
				dailyMultiplierBonus = fixedBonus;
			}

			float vipBonus = 0f;

			if (Brain.instance._vipManagerModel.GetCurrentLevel() > 0)
			{
				vipBonus = (fixedBonus + dailyMultiplierBonus) * Brain.instance._vipManagerModel.GetCurrentDailyGiftMultiplier();
				vipBonus -= fixedBonus;
				vipBonus -= dailyMultiplierBonus;
			}

            SpawnBonusWindow(fixedBonus, vipBonus, dailyMultiplierBonus, false);
        }
    }

    public void OpenHourlyBonus()
    {
		if (_bonus._IsBonusReady)
		{
			if (!TuningDataManager.instance._tuningDataDownloaded)
			{
				UnityEngine.Debug.Log("GetGift - trying to open chest but tuning data not downloaded yet.");
				return;
			}

			DateTime now = ServerTimeManager.instance.GetServerTimeLocal().Date;
			float fixedBonus = Brain.instance._gameConsts.FIXED_HOURLY_BONUS;
			float playDailyMultiplierBonus = 0;

			// Any streak above zero doubles the hourly base: a fixed 50 becomes 50 + 50 = 100
			// before VIP.
			if (DataPersister.instance._data.daysPlayedInARow > 0)
			{
				playDailyMultiplierBonus = fixedBonus;
			}

			float vipBonus = 0f;

			if (Brain.instance._vipManagerModel.GetCurrentLevel() > 0)
			{
				// Same shape as the daily formula, (fixed + streak) × (multiplier − 1), and it
				// also reads the daily gift multiplier.
				vipBonus = (fixedBonus + playDailyMultiplierBonus) * Brain.instance._vipManagerModel.GetCurrentDailyGiftMultiplier();
				vipBonus -= fixedBonus;
				vipBonus -= playDailyMultiplierBonus;
			}

			SpawnBonusWindow(fixedBonus, vipBonus, playDailyMultiplierBonus, true);
        }

    }
}
