using System;
using UnityEngine;

/// <summary>
/// Asks the player to confirm their age. The answer is kept in the saved log: confirming marks the
/// gate as passed (seenAgeGateScreen); answering under age blocks answering again for a day
/// (canSelectAgeAgainTime).
/// </summary>
public class AgeGateScreen : FullScreenWindow
{
    public static AgeGateScreen instance;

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

    public void OfAgeClicked()
    {
        Answer(true);
    }

    public void UnderAgeClicked()
    {
        Answer(false);
    }

    void Answer(bool ofAge)
    {
        PersistedDataLog log = PersistedDataLog.GetLog();
        if (log != null)
        {
            if (DateTime.UtcNow < log.canSelectAgeAgainTime)
                return;
            log.seenAgeGateScreen = ofAge;
            if (!ofAge)
                log.canSelectAgeAgainTime = DateTime.UtcNow.AddDays(1);
        }
        Hide(true);
    }

    protected override bool Advance()
    {
        // The question must be answered; black clicks and the back button do not close it.
        return true;
    }
}
