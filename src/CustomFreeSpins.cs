/*
 * Decides how many free spins a spin awards once free spins are won. While free spinning with
 * doubling on, the award equals the current free spin count. Otherwise it comes from the symbol
 * count on the first free spins payline, mapped through the _onNAmount settings. A positive amount
 * replaces summary._freeSpins and sets _triggered, which only Init clears.
 */
using System.Collections.Generic;
using JsonFx.Json;

public class CustomFreeSpins : CustomMechanics {

    [JsonSerialize]
    public bool _doubleAmountDuringFreeSpins;

    [JsonSerialize]
    public int _on2Amount;
    [JsonSerialize]
    public int _on3Amount = 10;
    [JsonSerialize]
    public int _on4Amount = 25;
    [JsonSerialize]
    public int _on5Amount = 100;

    public bool _triggered { get; private set; }

    protected override void Init() {
        _triggered = false;
        _model.OnPostProcessSpinResults += OnPostProcessSpinResults;
    }

    public override void Unload() {
        _model.OnPostProcessSpinResults -= OnPostProcessSpinResults;
    }

    public void OnPostProcessSpinResults(List<PaylineResult> results, SpinResultSummary summary) {
        if(summary._freeSpins == 0) {
            return;
        }

        int amount = 0;

        if(_doubleAmountDuringFreeSpins && _model._numFreeSpins != 0) {
            amount = _model._numFreeSpins;
            _triggered = true;
        } else {
            // Requires at least one free spins payline whenever free spins were won. Example: 4
            // symbols give _on4Amount, 25 by default, and 6 symbols fall into the 5 case.
            int symbols = summary._freeSpinsPaylines[0]._count;

            if(symbols == 2) {
                amount = _on2Amount;
            } else if(symbols == 3) {
                amount = _on3Amount;
            } else if(symbols == 4) {
                amount = _on4Amount;
            } else if(symbols >= 5) {
                amount = _on5Amount;
            }
        }

        // A zero amount, such as 2 symbols with _on2Amount left at 0, leaves the summary's own
        // award untouched.
        if(amount > 0) {
            summary._freeSpins = amount;
            _triggered = true;
        }
    }
}
