using System;
using UnityEngine;

/// <summary>
/// Asks the player to rate the game. It is shown at most once per game version and not again
/// before the wait (currentReviewAppInterval days, growing each time) since the last ask has
/// passed, nor after the player has rated the app (all kept in the saved log).
/// </summary>
public class ReviewScreen : FullScreenWindow
{
    /// <summary>Days to wait after the first ask; each later ask doubles the wait.</summary>
    private const int FIRST_REVIEW_INTERVAL_DAYS = 3;

    public static bool ShouldShowReviewScreen()
    {
        PersistedDataLog log = PersistedDataLog.GetLog();
        if (log == null)
            return false;
        if (log.ratedApp > 0 || log.alreadySeenThisVersionReviewScreen)
            return false;
        return log.lastReviewAppTime.AddDays(log.currentReviewAppInterval) <= DateTime.UtcNow;
    }

    public override void Start()
    {
        base.Start();
        DoneLoading();
    }

    protected override void AfterShow()
    {
        PersistedDataLog log = PersistedDataLog.GetLog();
        if (log != null)
        {
            log.alreadySeenThisVersionReviewScreen = true;
            log.lastReviewAppTime = DateTime.UtcNow;
            log.currentReviewAppInterval = log.currentReviewAppInterval <= 0 ? FIRST_REVIEW_INTERVAL_DAYS : log.currentReviewAppInterval * 2;
        }
        base.AfterShow();
    }

    /// <summary>The rate button: opens the store's review prompt and closes.</summary>
    public void RateClicked()
    {
        Hide(true);
        UiManager.instance.ShowReview();
    }

    public void NotNowClicked()
    {
        Hide(true);
    }
}
