/*
 * Keeps the set of completed objective ids and turns game events into milestone checks. After
 * persisted data loads, the completed set is shared with that data. Setup then builds one
 * TrackingItem per event kind, queuing only objectives not yet done and subscribing the item's
 * Track to the matching event. Each reached threshold calls CompleteObjective, which adds the id,
 * records a persisted change and uploads an event. IsObjectiveComplete and CompleteObjective
 * return false while no instance exists.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using JsonFx.Json;

using Debug = ZENLANIX.Debug;


/// <summary>
/// Starts tracking user activity and trigger objectives.
/// </summary>
public class Tracking
{
  public static Tracking instance;
  public HashSet<int> _completedObjectives;
  public Brain _brain;
  public List<TrackingItem> _objectiveTypes = new List<TrackingItem>();



  /// <summary>
  /// The newest instance becomes the static one; _completedObjectives stays null until the
  /// data-loaded callback runs, so Setup and the objective checks depend on that load.
  /// </summary>
  public Tracking(Brain brain)
  {
    instance = this;
    _brain = brain;

    DataPersister.instance.AddOnDataLoadedCallback(OnDataLoadedCb);
  }



  private void OnDataLoadedCb(PersistedData data)
  {
    // Both branches leave _completedObjectives as the same set the persisted data holds, so
    // objectives added later are stored in that data too.
    if (data.completedObjectives == null)
    {
      _completedObjectives = new HashSet<int>();
      data.completedObjectives = _completedObjectives;
    }
    else
    {
      _completedObjectives = data.completedObjectives;
    }

    Setup();
  }



  public void Setup()
  {
    // Destroying the old items runs each one's untrack action, so calling Setup again after a
    // reload removes the handlers attached last time.
    foreach (TrackingItem item in _objectiveTypes)
    {
      item.Destroy();
    }
    _objectiveTypes.Clear();


    // Spins.
    TrackingItem spins = new TrackingItem();
    // Only objectives missing from the completed set are queued, in the order given, with
    // thresholds rising: if Spin1 and Spin10 are done, the item starts at Spin20 with threshold
    // 20.
    AddIntObjective(spins, TrackingObjective.Spin1, 1, delegate() {
      TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.ftue) { cnt = 1, mmpName = "spin_001" }, false);
    });
    AddIntObjective(spins, TrackingObjective.Spin10, 10);
    AddIntObjective(spins, TrackingObjective.Spin20, 20);
    AddIntObjective(spins, TrackingObjective.Spin50, 50);
    AddIntObjective(spins, TrackingObjective.Spin100, 100);
    AddIntObjective(spins, TrackingObjective.Spin200, 200);
    AddIntObjective(spins, TrackingObjective.Spin300, 300);

    // An item is kept and subscribed only when at least one objective remains; removing before
    // adding keeps Track from being attached twice to the same event.
    if (spins.ObjectivesLeft > 0)
    {
      spins.SetReady(delegate() {
        _brain._slotMachineModel._onSlotMachineSpin -= spins.Track;
      });
      _brain._slotMachineModel._onSlotMachineSpin -= spins.Track;
      _brain._slotMachineModel._onSlotMachineSpin += spins.Track;
      _objectiveTypes.Add(spins);
    }




    // Level ups.
    TrackingItem levelUps = new TrackingItem();
    AddIntObjective(levelUps, TrackingObjective.Level2, 2, delegate() {

      if (PromoWindow.instance != null)
      {
        PromoWindow.instance.CheckForPromos(false);
      }

      TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.ftue) { cnt = 1, mmpName = "level_002" }, false);
    });
    AddIntObjective(levelUps, TrackingObjective.Level6, 6);
    AddIntObjective(levelUps, TrackingObjective.Level9, 9);

    if (levelUps.ObjectivesLeft > 0)
    {
      levelUps.SetReady(delegate() {
        _brain._xp._onLevelIncreased -= levelUps.Track;
      });
      _brain._xp._onLevelIncreased += levelUps.Track;
      _objectiveTypes.Add(levelUps);
    }




    // Bonus games.
    TrackingItem bonusGames = new TrackingItem();
    AddIntObjective(bonusGames, TrackingObjective.BonusGame1, 1);
    AddIntObjective(bonusGames, TrackingObjective.BonusGame3, 3);
    AddIntObjective(bonusGames, TrackingObjective.BonusGame5, 5);
    AddIntObjective(bonusGames, TrackingObjective.BonusGame10, 10);

    if (bonusGames.ObjectivesLeft > 0)
    {
      bonusGames.SetReady(delegate() {
        _brain._slotMachineModel._onBonusGamePlayed -= bonusGames.Track;
      });
      _brain._slotMachineModel._onBonusGamePlayed -= bonusGames.Track;
      _brain._slotMachineModel._onBonusGamePlayed += bonusGames.Track;
      _objectiveTypes.Add(bonusGames);
    }





    // Various slot machines.
    TrackingItem slotMachines = new TrackingItem();
    // With a threshold of 0, the first OnMachineUnlock callback with any non-negative count
    // completes SlotMachine1.
    AddIntObjective(slotMachines, TrackingObjective.SlotMachine1, 0);
    AddIntObjective(slotMachines, TrackingObjective.SlotMachine2, 1, delegate() {
      TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.ftue) { cnt = 1, mmpName = "machine_unlock_01" }, false);
    });
    AddIntObjective(slotMachines, TrackingObjective.SlotMachine3, 2);
    AddIntObjective(slotMachines, TrackingObjective.SlotMachine4, 3);

    if (slotMachines.ObjectivesLeft > 0)
    {
      slotMachines.SetReady(delegate() {
        KeyManager.OnMachineUnlock -= slotMachines.Track;
      });
      KeyManager.OnMachineUnlock += slotMachines.Track;
      _objectiveTypes.Add(slotMachines);
    }




    // Get first IAP.
    TrackingItem spin = new TrackingItem();
    AddIntObjective(spin, TrackingObjective.BoughtCoins, 1);

    if (spin.ObjectivesLeft > 0)
    {
      spin.SetReady(delegate() {
        IAPManager._onCoinSkuBought = null;
      });
      // These purchase hooks are single delegates that are assigned rather than added to, and
      // untracking sets them back to null.
      IAPManager._onCoinSkuBought = spin.Track;
      _objectiveTypes.Add(spin);
    }


    // Get first promo IAP.
    TrackingItem promo = new TrackingItem();
    AddIntObjective(promo, TrackingObjective.BoughtPromo, 1);

    if (promo.ObjectivesLeft > 0)
    {
      promo.SetReady(delegate() {
        IAPManager._onPromoSkuBought = null;
      });
      IAPManager._onPromoSkuBought = promo.Track;
      _objectiveTypes.Add(promo);
    }




    // Get first match-3 win.
    TrackingItem regularWins = new TrackingItem();
    // Extra actions run once, right after their objective completes.
    AddIntObjective(regularWins, TrackingObjective.Win1, 1, delegate() {
      // Show the local message.
      if (SliderOutOfBoosts.instanceMatchTutorial != null)
      {
        SliderOutOfBoosts.instanceMatchTutorial.Show();
      }
    });

    if (regularWins.ObjectivesLeft > 0)
    {
      regularWins.SetReady(delegate() {
        _brain._slotMachineModel._onSlotMachineWinRegular -= regularWins.Track;
      });
      _brain._slotMachineModel._onSlotMachineWinRegular -= regularWins.Track;
      _brain._slotMachineModel._onSlotMachineWinRegular += regularWins.Track;
      _objectiveTypes.Add(regularWins);
    }
  }



  private void AddIntObjective(TrackingItem ti, TrackingObjective objective, int amt, Action completeObjectiveFunc = null)
  {
    // The enum is cast to int because the persisted set stores ints.
    if (!_completedObjectives.Contains((int)objective))
    {
      ti.AddIntItem(objective, amt, completeObjectiveFunc);
    }
  }



  private void AddFloatObjective(TrackingItem ti, TrackingObjective objective, float amt, Action completeObjectiveFunc = null)
  {
    if (!_completedObjectives.Contains((int)objective))
    {
      ti.AddFloatItem(objective, amt, completeObjectiveFunc);
    }
  }



  /// <summary>
  /// Reports false when no instance exists, the same as for an objective not yet done.
  /// </summary>
  public static bool IsObjectiveComplete(TrackingObjective objective)
  {
    if (instance != null)
    {
      return instance._completedObjectives.Contains((int)objective);
    }

    return false;
  }



  /// <summary>
  /// Completes the objective and shows it to the user.
  /// </summary>
  /// <returns><c>true</c>, if objective was completed for the first time.
  /// Return <c>false</c> if objective as already completed.</returns>
  /// <param name="objective">Objective.</param>
  public static bool CompleteObjective(TrackingObjective objective)
  {
    if (instance != null)
    {
      return instance.CompleteObjectiveFunc(objective);
    }
    return false;
  }



  public bool CompleteObjectiveFunc(TrackingObjective objective)
  {
    // A repeat completion returns false before any persisted change or upload, so each objective
    // is recorded and reported at most once per set.
    if (_completedObjectives.Contains((int)objective))
    {
      Debug.Log("tried to CompleteObjective, but already complete: " + objective);
      return false;
    }

    Debug.Log("CompleteObjective: " + objective);
    _completedObjectives.Add((int)objective);
    PersistedDataChangeManager.instance.AddChange(new PersistedDataChangeInfoTrackingObjective { objective = (int)objective });
    // The upload carries the current slot machine name and the objective's enum name.
    TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.ftue) {
      sub3 = HelperMethods.CurrentSlotMachineName, 
      sub6 = objective.ToString(), 
      cnt = 1 
    });
    return true;
  }

}
