/*
 * Lets the player pick a free spins option when free spins start outside free spinning. It
 * highlights the winning free spins paylines, shows a pick screen and waits until the screen stops
 * running. The last option chosen then sets the persisted multipliers, the starting multiplier on
 * FreeSpinsWithMultipliers and the wild symbol's animation skin. When free spins end, the wild
 * skin returns to _defaultSkinName.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CustomFreeSpinsStartScreen : MonoBehaviour {
    
    public OptionPickScreen _pickScreenPrefab;
    public string _defaultSkinName;

    private string _selectedOption;
    /// <summary>
    /// These hold the last choice; if no option is chosen before the screen stops, the earlier
    /// values are applied.
    /// </summary>
    private FreeSpinsWithMultipliers.Multipliers _selectedMultiplier;
    
    private SlotMachine _slotMachine;
    private FreeSpinsWithMultipliers _freeSpinsWithMultipliers;

    private void Awake() {
        _slotMachine = SlotMachine.instance;
        _freeSpinsWithMultipliers = _slotMachine._model.GetCustomMechanics<FreeSpinsWithMultipliers>();
        if(_freeSpinsWithMultipliers == null) {
            Debug.LogError("Free spins mechanics not set.");
        }
        _slotMachine.OnStartFreeSpinsBlocking += OnStartFreeSpinsBlocking;
        _slotMachine.OnEndFreeSpins += OnEndFreeSpins;
    }

    private void OnDestroy() {
        _slotMachine.OnStartFreeSpinsBlocking -= OnStartFreeSpinsBlocking;
        _slotMachine.OnEndFreeSpins -= OnEndFreeSpins;
    }

    private IEnumerator OnStartFreeSpinsBlocking(int numFreeSpins) {
        //During free spins if retriggered, don't show start screen.
        //We have more free spins, but no new symbols. Do the spins without touching anything.
        if(_slotMachine._model._isFreeSpinning) {
            yield break;
        }

        if(_pickScreenPrefab == null) {
            Debug.LogError("Pick screen not set.");
            yield break;
        }

        List<PaylineResult> fsPaylines = _slotMachine._model._currentSpinResultSummary._freeSpinsPaylines;
        PaylineController.instance.ShowPaylineResults(fsPaylines, false, false, false, true);

        OptionPickScreen ps = Instantiate(_pickScreenPrefab);
        ps.OnOptionSelect += OptionOnSelect;
        ps.Show();
        // Polls once per frame until the pick screen reports it has finished.
        while(ps._isRunning) {
            yield return 1;
        }

        ps.Hide();
        // Allows 2 seconds after Hide before the screen object is destroyed.
        yield return new WaitForSeconds(2.0f);

        Destroy(ps.gameObject);

        // Runs after the screen is gone, so all three receivers get the same final selection.
        PersistedDataChangeInfoCustomFreeSpinsMultiplier.SetMultipliers(Brain.instance, _selectedMultiplier);
        _freeSpinsWithMultipliers.SetStartingOption(_selectedMultiplier);
        SymbolAnimationSkinOverrides.instance.SetSkin(SymbolValue.Hi_Wild, _selectedOption);
    }

    private void OnEndFreeSpins(double freeSpinPayout) {
        SymbolAnimationSkinOverrides.instance.SetSkin(SymbolValue.Hi_Wild, _defaultSkinName);
    }

    /// <summary>
    /// Called by the pick screen on each selection, so a later pick overwrites an earlier one.
    /// </summary>
    private void OptionOnSelect(OptionPickScreenButton option) {
        _selectedOption = option._pickOptionId;
        _selectedMultiplier = option._multiplier;
    }

    /// <summary>
    /// Maps an option id to its multiplier set, for example "black" to x5x8x10. Any unknown id
    /// falls back to x2x3x5, the same as "yellow".
    /// </summary>
    private FreeSpinsWithMultipliers.Multipliers OptionToModel(string id) {
        switch(id) {
            case "white":
                return FreeSpinsWithMultipliers.Multipliers.x10x15x30;
            case "blue":
                return FreeSpinsWithMultipliers.Multipliers.x8x10x15;
            case "black":
                return FreeSpinsWithMultipliers.Multipliers.x5x8x10;
            case "red":
                return FreeSpinsWithMultipliers.Multipliers.x3x5x8;
            case "yellow":
                return FreeSpinsWithMultipliers.Multipliers.x2x3x5;
        }
        return FreeSpinsWithMultipliers.Multipliers.x2x3x5;
    }
}
