/*
 * Walks one queue of objectives, each with a threshold, against a counter. Objectives and
 * thresholds are enqueued in parallel, and SetReady takes the first pair as current. Every Track
 * call with a count at or above the current threshold completes that objective, runs its optional
 * extra action and moves to the next pair. After the last pair it runs the untrack action.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using ZENLANIX;
using Debug = ZENLANIX.Debug;


public class TrackingItem
{
  private TrackingObjective _currentObjective;
  private Queue<TrackingObjective> _objectives = new Queue<TrackingObjective>();

  private int _intValue;
  private Queue<int> _intValues;

  private float _floatValue;
  private Queue<float> _floatValues;

  /// <summary>
  /// Keyed by objective, so adding the same objective twice with an action throws from
  /// Dictionary.Add.
  /// </summary>
  private Dictionary<TrackingObjective, Action> _extraCompleteObjectiveFunction = new Dictionary<TrackingObjective, Action>();
  private Action _unTrackFunction;



  public TrackingItem()
  {
  }



  public int ObjectivesLeft
  {
    get
    {
      return _objectives.Count;
    }
  }
  


  public void Destroy()
  {
    _unTrackFunction.Invoke();
    _unTrackFunction = null;
  }



  public void SetReady(Action unTrackFunction)
  {
    // With an empty queue, the current objective and threshold keep their defaults and only the
    // untrack action is stored.
    if (_objectives.Count > 0)
    {
      _currentObjective = _objectives.Dequeue();
      Debug.Log("objective ready: " + _currentObjective);

      if (_intValues != null)
      {
        _intValue = _intValues.Dequeue();
      }
      else if (_floatValues != null)
      {
        _floatValue = _floatValues.Dequeue();
      }


    }
    _unTrackFunction = unTrackFunction;
  }


  public void AddIntItem(TrackingObjective objective, int amt, Action completeObjectiveFunc = null)
  {
    if (_intValues == null)
    {
      _intValues = new Queue<int>();
    }

    _objectives.Enqueue(objective);
    _intValues.Enqueue(amt);

    if (completeObjectiveFunc != null)
    {
      _extraCompleteObjectiveFunction.Add(objective, completeObjectiveFunc);
    }
  }


  public void AddFloatItem(TrackingObjective objective, float amt, Action completeObjectiveFunc = null)
  {
    if (_floatValues == null)
    {
      _floatValues = new Queue<float>();
    }

    _objectives.Enqueue(objective);
    _floatValues.Enqueue(amt);

    if (completeObjectiveFunc != null)
    {
      _extraCompleteObjectiveFunction.Add(objective, completeObjectiveFunc);
    }
  }


  public void Track(int counter)
  {
    Debug.Log(_currentObjective + ": " + counter + " vs " + _intValue);
    // At most one objective completes per call: with thresholds 10 and 20, a count of 25 completes
    // the first and leaves 20 for the next call.
    if (counter >= _intValue)
    {
      // Completes the objective objective.
      Tracking.CompleteObjective(_currentObjective);

      // Run any extra function.
      if (_extraCompleteObjectiveFunction.ContainsKey(_currentObjective))
      {
        _extraCompleteObjectiveFunction[_currentObjective].Invoke();
        _extraCompleteObjectiveFunction.Remove(_currentObjective);
      }

      // Get the next objective.
      if (_objectives.Count > 0)
      {
        // Thresholds and objectives are dequeued together so they stay paired.
        _intValue = _intValues.Dequeue();
        _currentObjective = _objectives.Dequeue();
      }
      else
      {
        Debug.Log("out of objectives (" + _currentObjective + "). running untrack.");
        _unTrackFunction.Invoke();
      }
    }
  }



  public void Track(float counter)
  {
    if (counter >= _floatValue)
    {
    }
  }
}
