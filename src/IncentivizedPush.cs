/*
 * Tracks the player's answer to an opt-in prompt for push notifications and registers the device
 * for them. The static constructor runs on first use of the class, resets _incPushVariant and
 * calls RegisterForPush. RegisterForPush sets _registeredForPush, so later calls return early
 * until GotTuningData clears the flag. The window's Yes and No buttons start coroutines on
 * UiManager.instance that poll until the persisted log and the other needed singletons exist, then
 * write the answer to the log; Yes also registers. GotSlotMachine hooks big wins on the slot
 * machine model so that each one calls TryShow.
 */
using System;
using System.Collections;
using CalroNo;
using UnityEngine;

public static class IncentivizedPush
{
    private static int _incPushVariant;
    private static bool _registeredForPush;

    static IncentivizedPush()
    {
        _incPushVariant = -1;
        RegisterForPush();
    }

    private static void GotTuningData(TuningData tuning)
    {
        _incPushVariant = 0;
        PersistedDataLog log = PersistedDataLog.GetLog();
        FC.Debug.Log(string.Format("RegisterForPush.GotTuningData: _incPushVariant({0}) incPuStatus({1})", _incPushVariant, log.incPuStatus));
        _registeredForPush = false;

        if (log.incPuStatus != IncentivizedPushStatus.Yes && _incPushVariant >= 1)
        {
            // We only register for push once the slot machine is sliding
            if (SlotMachine.instance == null)
            {
                UiManager.instance.StartCoroutine(WaitForSlotMachine());
            }
            else
            {
                GotSlotMachine();
            }
        }
        else
        {
            // This will register for pushes immediately
            RegisterForPush();
        }
    }

    /// <summary>
    /// Polls every third frame until a slot machine instance exists, then continues with
    /// GotSlotMachine.
    /// </summary>
    private static IEnumerator WaitForSlotMachine()
    {
        while (SlotMachine.instance == null)
        {
            yield return 1; // delay 1 frame
            yield return 1; // delay 1 frame
            yield return 1; // delay 1 frame
        }
        GotSlotMachine();
    }

    private static void GotSlotMachine()
    {
        if (_registeredForPush)
        {
            return;
        }

        // Removing the handler before adding it keeps OnBigWin attached at most once when this
        // method runs again.
        Brain.instance._slotMachineModel._onSlotMachineWinBig -= OnBigWin;
        Brain.instance._slotMachineModel._onSlotMachineWinBig += OnBigWin;
        if (TryShow(false, false))
        {
            PromoWindow.instance.TryShowingLobbyPopUps(false);
        }
    }

    private static void OnBigWin(int cnt)
    {
        TryShow(true, true);
    }

    public static bool TryShow(bool fromBigWin, bool reallyShow = true)
    {
        return false;
    }

    private static IEnumerator ShowIncentivizedPushWindowCor()
    {
        yield return new WaitForSeconds(3f);
        UiManager.instance.ShowIncentivizedPushWindow();
    }

    internal static void Show(IncentivizedPushWindow _incentivizedPushWindow)
    {
        if (IncentivizedPushWindow.instance == null)
        {
            // The seen count grows only when a new window is created; if one already exists,
            // nothing happens.
            PersistedDataLog.GetLog().incPuSeenCount++;
            UnityEngine.Object.Instantiate(_incentivizedPushWindow);
        }
    }

    internal static void RegisterForPush()
    {
        bool pushNotifs = true;
        if (pushNotifs)
        {
            if (_registeredForPush)
            {
                return;
            }
            _registeredForPush = true;

            if (Brain.instance != null && Brain.instance._slotMachineModel != null)
            {
                // Detaches OnBigWin, so big wins stop calling TryShow once registration has
                // happened.
                Brain.instance._slotMachineModel._onSlotMachineWinBig -= OnBigWin;
            }

            FC.Debug.Log("RegisterForPush! YES!");
            DeviceNotifs.RegisterForPushNotifications();
        }
        else
        {
            FC.Debug.Log("RegisterForPush! NO!");
        }
    }

    internal static void NoButtonOnClick()
    {
        UiManager.instance.StartCoroutine(NoButtonOnClickCor());
    }

    private static IEnumerator NoButtonOnClickCor()
    {
        // Polls in four-frame steps until DataPersister.instance._log is set. The answer No is
        // then stored, with the current UTC time as incPuSeenTime.
        while (DataPersister.instance._log == null)
        {
            yield return 1; // delay 1 frame
            yield return 1; // delay 1 frame
            yield return 1; // delay 1 frame
            yield return 1; // delay 1 frame
        }

        PersistedDataLog log = PersistedDataLog.GetLog();
        log.incPuStatus = IncentivizedPushStatus.No;
        log.incPuSeenTime = DateTime.UtcNow;
    }

    internal static void YesButtonOnClick()
    {
        UiManager.instance.StartCoroutine(YesButtonOnClickCor());
    }

    private static IEnumerator YesButtonOnClickCor()
    {
        // Waits in four-frame steps until every listed singleton exists and the saved guid is
        // non-empty, so RegisterForPush at the end runs with all of them available.
        while (DataPersister.instance == null ||
            DataPersister.instance._data == null ||
            DataPersister.instance._log == null ||
            SpewManager.instance == null ||
            CreditBalance.instanceTotalCredits == null ||
            Brain.instance == null ||
            string.IsNullOrEmpty(DataPersister.instance._data.guid))
        {
            yield return 1; // delay 1 frame
            yield return 1; // delay 1 frame
            yield return 1; // delay 1 frame
            yield return 1; // delay 1 frame
        }

        PersistedDataLog log = PersistedDataLog.GetLog();
        log.incPuStatus = IncentivizedPushStatus.Yes;
        // A Yes answer stores DateTime.MinValue as the seen time, where No stores the current
        // time.
        log.incPuSeenTime = DateTime.MinValue;
        RegisterForPush();
    }

    public static void GiveReward()
    {
    }

    /// <summary>
    /// Answer stored in the log's incPuStatus; HaventSeen is 0, the enum's default value.
    /// </summary>
    public enum IncentivizedPushStatus
    {
        HaventSeen = 0,
        Yes,
        No,
    }
}
