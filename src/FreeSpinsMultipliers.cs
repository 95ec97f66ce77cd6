/*
 * During free spins, hands the payline results to the WildsMultiplier mechanic before results are
 * processed, passing the model's _numFreeSpins as its second argument. Outside free spins, or when
 * no WildsMultiplier exists, results pass through unchanged.
 */
using UnityEngine;
using FC;
using System.Collections.Generic;

public class FreeSpinsMultipliers: CustomMechanics
{
    WildsMultiplier _wildsMulitiplier;
    protected override void Init()
    {
        _wildsMulitiplier = _model.GetCustomMechanics<WildsMultiplier>();
        if (_wildsMulitiplier == null)
        {
            FC.Debug.LogError("No WildsMultiplier found.");
        }
        // Unload removes this handler; without that, a reloaded model would keep calling into this
        // instance.
        _model.OnPreProcessSpinResults += OnPreProcessSpinResults;
    }
    public override void Unload ()
    {
        _model.OnPreProcessSpinResults -= OnPreProcessSpinResults;
    }
    void OnPreProcessSpinResults(List<PaylineResult> results)
    {
        if (_model._isFreeSpinning && _wildsMulitiplier != null)
        {
            _wildsMulitiplier.ApplyMultiplier(results, _model._numFreeSpins);
        }
    }
}
