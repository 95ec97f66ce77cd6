/*
 * Lets the player pick one of five multiplier options for free spins, each tied to a fixed number
 * of spins. While free spins run, it scales every payline payout by a constant factor and then
 * hands the results to WildsMultiplier along with the option's spin count. After processing, it
 * replaces any free-spin award made during free spins with that same count. SetStartingOption must
 * be called to start the feature; SetContinuousOption only changes the stored option.
 */
using UnityEngine;
using System.Collections.Generic;

using DorroVex;

using FC;

public class FreeSpinsWithMultipliers: CustomMechanics
{
    /// <summary>
    /// Ordered from more spins with lower multipliers to fewer spins with higher ones; see
    /// FreeSpinsFromMulitplier for the counts.
    /// </summary>
    public enum Multipliers
    {
        x2x3x5,
        x3x5x8,
        x5x8x10,
        x8x10x15,
        x10x15x30
    }
    
    /// <summary>
    /// When true, WildsMultiplier is also applied on normal spins, with 0 as the spin count.
    /// </summary>
    public bool _nonFreeSpinMultiplier = false;
    WildsMultiplier _wildsMulitiplier;
    /// <summary>
    /// Applied to each payout before the wild multiplier, e.g. 1.5 turns a payout of 10 into 15.
    /// The loop is skipped when the value is exactly 1.
    /// </summary>
    public float _constantFreespinPayoutMultiplier = 1;
    public Multipliers _startingOption{get;private set;}

    protected override void Init()
    {
        _wildsMulitiplier = _model.GetCustomMechanics<WildsMultiplier>();
        if (_wildsMulitiplier == null)
        {
            FC.Debug.LogError("No WildsMultiplier found.");
        }
        _model.OnPreProcessSpinResults += OnPreProcessSpinResults;
        _model.OnPostProcessSpinResults += OnPostProcessSpinResults;
    }

    public override void Unload ()
    {
        _model.OnPreProcessSpinResults -= OnPreProcessSpinResults;
        _model.OnPostProcessSpinResults -= OnPostProcessSpinResults;
    }

    public void SetStartingOption(Multipliers m)
    {
        _startingOption = m;
        var numFreeSpins = FreeSpinsFromMulitplier(m);
        // Starting the feature both grants the option's spins and resets the persisted multiplier
        // data for the player.
        _model.SetFreeSpins(numFreeSpins);
        PersistedDataChangeInfoCustomFreeSpinsMultiplier.ResetMultipliers(_brain);
    }

    /// <summary>
    /// Changes only which count and multiplier later spins use; it grants no spins.
    /// </summary>
    public void SetContinuousOption(Multipliers m)
    {
        _startingOption = m;
    }

    /// <summary>
    /// Maps an option to its spin count, e.g. x8x10x15 gives 13. Any value outside the five cases
    /// gives 0.
    /// </summary>
    int FreeSpinsFromMulitplier(Multipliers m)
    {
        int numFreeSpins = 0;
        switch (m)
        {
            case Multipliers.x2x3x5:
            numFreeSpins = 25;
            break;
            case Multipliers.x3x5x8:
            numFreeSpins = 20;
            break;
            case Multipliers.x5x8x10:
            numFreeSpins = 15;
            break;
            case Multipliers.x8x10x15:
            numFreeSpins = 13;
            break;
            case Multipliers.x10x15x30:
            numFreeSpins = 10;
            break;
        }
        return numFreeSpins;
    }

    void OnPreProcessSpinResults(List<PaylineResult> results)
    {
        _model.LogActionFormat("FreeSpinsWithMultipliers.OnPreProcessSpinResults is called: _isFreeSpinning({0}), _wildsMulitiplier({1})",
            _model._isFreeSpinning.ToString(),
            _wildsMulitiplier == null ? "null" : "not null");
        if (_model._isFreeSpinning)
        {
            if (_wildsMulitiplier != null)
            {
                // The spin count depends on the chosen option, not on how many spins remain, so
                // WildsMultiplier gets the same number on every spin of the feature.
                var spins = FreeSpinsFromMulitplier(_startingOption);
                if (_constantFreespinPayoutMultiplier != 1)
                {
                    for (int i = 0; i < results.Count; i++)
                    {
                        results[i]._payOut *= _constantFreespinPayoutMultiplier;
                    }
                }
                _wildsMulitiplier.ApplyMultiplier(results, spins);
            }
        }
        else if (_nonFreeSpinMultiplier && _wildsMulitiplier != null)
        {
            _wildsMulitiplier.ApplyMultiplier(results, 0);
        }
    }

    void OnPostProcessSpinResults(List<PaylineResult> results, SpinResultSummary summary)
    {
        _model.LogActionFormat("FreeSpinsWithMultipliers.OnPostProcessSpinResults is called: _freeSpins({0}), _isFreeSpinning({1}), _startingOption({2})", 
            summary._freeSpins.ToString(),
            _model._isFreeSpinning.ToString(),
            _startingOption.ToString());
        // A retrigger during free spins always awards the option's count, e.g. 20 under x3x5x8,
        // whatever count the summary held. Outside free spins the award is left as it is.
        if (summary._freeSpins != 0 && _model._isFreeSpinning)
        {
            summary._freeSpins = FreeSpinsFromMulitplier(_startingOption);
        }
    }
}
