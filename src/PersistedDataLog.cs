using System;
using System.Collections.Generic;

/// <summary>
/// Local player settings and counters that are saved with the log; defaults set here apply only
/// when a field is missing.
/// </summary>
public class PersistedDataLog
{
    public bool notifications = true;
    public int numActions;
    public int fileId;
    public int version;
    public bool playedTournament;
    public bool seenTournamentUnlockedDialog;
    public DateTime canSelectAgeAgainTime;
    public bool seenAgeGateScreen = true;
    public DateTime fbConxNextTime; // to track next time to connect automatically
    public int fbTries; // to track number of attempts to connect
    public int defaultTournamentLevel = 7;
    public int nextOptionalVersionForDialog; // to track when the NEXT time we should be able to pop an optional version update dialog
    public string firstName;
    public string lastPromoId;
    public DateTime lastPromoSeenTime;
    public int lastPromoSeenTimes;
    public List<string> lastPromoIdL;
    public List<DateTime> lastPromoSeenTimeL;
    public List<int> lastPromoSeenTimesL;
    public List<DateTime> firstPromoSeenTimeL;
    public HashSet<string> purchasedPromos;
    public Dictionary<string, int> betAmounts;
    public string lastSlotMachine;
    public DateTime lastSendFeedback;
    public DateTime nextDauDate;
    public int memoryWarnings;
    public int ratedApp;
    /// <summary>
    /// Defaults to 3 when nothing is saved.
    /// </summary>
    public int serverTypeOverride = 3;
    public DateTime lastReviewAppTime; // used to coordinate whether the short or long version of the review app modal should be presented.
    public int currentReviewAppInterval; // used to coordinate between review apps started back and frequentFlyerMessageShown
    public bool allThemesUnlocked; // used to ferret out the early adopters of all theme unlock
    public bool alreadySeenThisVersionReviewScreen;
    /// <summary>
    /// DynamicTuningManager replaces both dictionaries with new empty ones when a new day starts,
    /// so they only hold today's data.
    /// </summary>
    public Dictionary<string, DateTime> lastDynamicTuningActivationTime = new Dictionary<string, DateTime>(); // test name to last activation time
    public Dictionary<string, int> dynamicTuningActivations = new Dictionary<string, int>(); // test name to number of times its been activated today
    public IncentivizedPush.IncentivizedPushStatus incPuStatus;
    public int incPuSeenCount;
    public DateTime incPuSeenTime = DateTime.MinValue;
    public DateTime giftBoxAdLastShownTime;
    public DateTime lastVipSyncShown;
    public int numVipSyncShown;
    public DateTime lastVipDecayShown;

    /// <summary>
    /// Returns null until DataPersister exists and has loaded its log, so callers must check for
    /// null.
    /// </summary>
    public static PersistedDataLog GetLog() { if (DataPersister.instance != null && DataPersister.instance._log != null) { return DataPersister.instance._log; } else { return null; } }
}
