using System;
using System.Linq;
using UnityEngine;
using Xunit;

public class BonusesTests : IDisposable
{
	private readonly string _timeZone = Environment.GetEnvironmentVariable("TZ");

	public void Dispose()
	{
		Environment.SetEnvironmentVariable("TZ", _timeZone);
		TimeZoneInfo.ClearCachedData();
	}

	// The bottom bar's display button (CollectBonuses) opens the tally window; its Collect pays.
	private static double CollectThroughTheWindow()
	{
		double coins = DataPersister.instance._data.numCoins;
		DailyHourlyGiftController._instance.CollectBonuses();
		DailyHourlyWindow window = UnityEngine.Object.FindObjectOfType<DailyHourlyWindow>();
		Assert.NotNull(window);
		GameBoot.Frames(4f);
		window.CloseDailyHourlyWindow();
		GameBoot.Until(() => UnityEngine.Object.FindObjectOfType<DailyHourlyWindow>() == null, 10f);
		return DataPersister.instance._data.numCoins - coins;
	}

	[Fact]
	public void DailyGiftAndHourlyBonusArePaidWhenDueAndTheirTimersRestart()
	{
		// a player three hours east of UTC
		Environment.SetEnvironmentVariable("TZ", "Europe/Moscow");
		TimeZoneInfo.ClearCachedData();
		GameBoot.Start();
		GameBoot.Until(() => ServerTimeManager.instance._hasServerTime && TuningDataManager.instance._tuningDataDownloaded, 60f);
		PersistedData pd = DataPersister.instance._data;
		DateTime today = ServerTimeManager.instance.GetServerTimeLocal().Date;
		pd.lastDayPlayed = today.AddDays(-1); // played yesterday, on day 2 of a streak
		pd.daysPlayedInARow = 2;
		GameConsts consts = Brain.instance._gameConsts;

		// the daily gift, doubled by the streak, which grows
		Assert.Equal(2 * consts.FIXED_DAILY_BONUS, CollectThroughTheWindow(), 3);
		Assert.Equal(3, pd.daysPlayedInARow);
		Assert.Equal(today, pd.lastDayPlayed.Date);
		Assert.False(DailyGiftController.instance._IsGiftReady);
		// the next one at the player's midnight
		DateTime midnight = today.AddDays(1);
		Assert.InRange(ServerTimeManager.instance.GetServerTimeLocal() + DailyGiftController.instance.TimeToNextGift(), midnight.AddSeconds(-1), midnight.AddSeconds(1));

		// a new player's first hourly bonus is not due yet: nothing opens
		DailyHourlyGiftController._instance.CollectBonuses();
		Assert.Null(UnityEngine.Object.FindObjectOfType<DailyHourlyWindow>());

		// due since a minute: base and streak paid, the next one in 4 hours
		pd.bct = ServerTimeManager.instance.GetServerTimeUtcNow().AddMinutes(-1);
		Assert.Equal(2 * consts.FIXED_HOURLY_BONUS, CollectThroughTheWindow(), 3);
		Assert.InRange(Bonus.instance.SecondsUntilNextBonus(), 4 * 3600 - 60, 4 * 3600);
		Assert.False(Bonus.instance._IsBonusReady);
	}

	// The wheel shows by itself once the lobby's pop-ups are checked; its Spin pays the progression
	// bonus times the value of a slice of the prize table, and shows it.
	private static void SpinTheWheel(PersistedData pd)
	{
		GameBoot.Until(() => BonusWheelWindow.instance != null && BonusWheelWindow.instance._shown, 60f);
		double coins = pd.numCoins;
		BonusWheelWindow.instance.SpinClicked();
		GameBoot.Until(() => pd.numCoins != coins, 10f);
		double won = pd.numCoins - coins;
		float bonus = Brain.instance._bonusModel.GetProgressionBonus(0);
		Assert.True(bonus > 0);
		Assert.Contains(Resources.Load<TextAsset>("Tuning/bonus_wheel_prizes").text.Split('\n').Where(l => l.Trim().Length > 0 && l[0] != '#'),
			l => Mathf.FloorToInt(bonus * float.Parse(l.Split(',').Reverse().Skip(1).First(), System.Globalization.CultureInfo.InvariantCulture)) == won);
		Assert.Equal(string.Format("YOU WON {0:N0} COINS!", won), BonusWheelWindow.instance._prizeText.text);
	}

	[Fact]
	public void TheWheelIsDueByTheStreakAndABonusSpinIsUsedUpInstead()
	{
		// played yesterday on day 3: today's wheel is day 4, saved with the streak
		GameBoot.Start();
		PersistedData pd = DataPersister.instance._data;
		pd.lastDayPlayed = DateTime.Now.Date.AddDays(-1);
		pd.daysPlayedInARow = 3;
		SpinTheWheel(pd);
		Assert.Equal(4, pd.daysPlayedInARow);
		Assert.Equal(0, pd.bonusWheelSpinResult); // used up: tomorrow's slice is drawn with tomorrow's weights
		Assert.InRange(pd.lastDayPlayed, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);

		// spun today with a stored bonus spin: the spin is used, the streak stays
		GameBoot.Start();
		pd = DataPersister.instance._data;
		pd.lastDayPlayed = DateTime.Now;
		pd.daysPlayedInARow = 2;
		pd.prizeWheelSpins = 1;
		SpinTheWheel(pd);
		Assert.Equal(0, pd.prizeWheelSpins);
		Assert.Equal(2, pd.daysPlayedInARow);

		// spun today, no bonus spin: the wheel is not shown
		GameBoot.Start();
		DataPersister.instance._data.lastDayPlayed = DateTime.Now;
		GameBoot.Until(() => BonusWheelWindow._checkedBonusWheel, 60f);
		GameBoot.Frames(1f);
		Assert.Null(BonusWheelWindow.instance);
	}

	[Fact]
	public void GiftsAreClaimedOnceAndTheVipLevelTheirPointsReachRaisesTheDailyGift()
	{
		string device = GameBoot.Start();
		PersistedData pd = DataPersister.instance._data;
		pd.lastDayPlayed = DateTime.Now; // the wheel was spun today: no pop-up in the way
		GameBoot.Until(() => FreeGiftManager.instance.GiftCount == 3 && TuningDataManager.instance._tuningDataDownloaded, 60f);
		double coins = pd.numCoins;
		int keys = Brain.instance._keyManager._keys;

		UnityEngine.Object.FindObjectOfType<DailyGiftBoxButton>().ClickGiftBoxButton();
		GameBoot.Until(() => GiftBoxWindow.instance != null && GiftBoxWindow.instance._shown, 5f);
		GiftBoxRow[] rows = GiftBoxWindow.instance._viewContent.GetComponentsInChildren<GiftBoxRow>();
		Assert.Equal(3, rows.Length);
		foreach (GiftBoxRow row in rows)
		{
			row.CollectOnClick();
			row.CollectOnClick();
		}
		GameBoot.Frames(5f);

		Assert.Equal(coins + 25000, pd.numCoins, 3);
		Assert.Equal(keys + 2, Brain.instance._keyManager._keys);
		Assert.Equal(150, pd.vipPoints);
		Assert.Equal(1, Brain.instance._vipManagerModel.GetCurrentLevel());
		Assert.Equal(0, FreeGiftManager.instance.GiftCount);
		Assert.Empty(GiftBoxWindow.instance._viewContent.GetComponentsInChildren<GiftBoxRow>().Select(r => r._gift.giftDescription));
		PersistedDataChangeManager.instance.CommitAndVerifyChanges();
		GameBoot.Until(() => SaveSyncTests.ServerChanges(pd.guid).Contains("PersistedDataChangeInfoGift") && SaveSyncTests.ServerChanges(pd.guid).Contains("PersistedDataChangeInfoVip"), 10f);

		// VIP level 1 multiplies the daily gift
		GiftBoxWindow.instance.Hide();
		GameBoot.Frames(1f);
		Assert.Equal(Brain.instance._gameConsts.FIXED_DAILY_BONUS * Brain.instance._vipManagerModel.GetCurrentDailyGiftMultiplier(), CollectThroughTheWindow(), 3);

		// claimed on the server too: the same player's next start is offered none again
		string guid = pd.guid;
		GameBoot.Start(device);
		GameBoot.Until(() => DataPersister.instance._data.guid == guid, 60f);
		bool answered = false;
		FreeGiftManager.instance._onFreeGiftsListUpdated += () => answered = true;
		FreeGiftManager.instance.CheckForGifts(true);
		GameBoot.Until(() => answered, 60f);
		Assert.Equal(0, FreeGiftManager.instance.GiftCount);
	}
}
