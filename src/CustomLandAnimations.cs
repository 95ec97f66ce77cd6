/*
 * Filters and adjusts symbol land animations when a SymbolLandAnimationContainer is on the same
 * object. For the CustomSymbolFreeSpins symbol, it allows a land animation only when that mechanic
 * has triggered, lists the position, and the segment has _tallPos 0. Every other symbol animates
 * as usual. Each created animation's mask id is copied from the attached tall symbol's animation.
 */
using UnityEngine;

public class CustomLandAnimations : MonoBehaviour {

    private SlotMachine _slotMachine;
    private bool _hasSymbolLandAnimations;

    private void Awake() {
        _slotMachine = SlotMachine.instance;
        // Checked once here; OnDestroy relies on the same flag so it removes only handlers that
        // were added.
        _hasSymbolLandAnimations = GetComponent<SymbolLandAnimationContainer>() != null;
        if(_hasSymbolLandAnimations) {
            SymbolLandAnimation.instance.ShouldPlayAnimationForSymbol += ShouldPlayAnimationForSymbol;
            SymbolLandAnimation.instance.OnAnimationCreated += OnAnimationCreated;
        }
    }

    private void OnDestroy() {
        if(_hasSymbolLandAnimations) {
            SymbolLandAnimation.instance.ShouldPlayAnimationForSymbol -= ShouldPlayAnimationForSymbol;
            SymbolLandAnimation.instance.OnAnimationCreated -= OnAnimationCreated;
        }
    }

    private bool ShouldPlayAnimationForSymbol(int reelId, int col) {
        CustomSymbolFreeSpins customSymbolFreeSpins = _slotMachine._model.GetCustomMechanics<CustomSymbolFreeSpins>();
        
        if(customSymbolFreeSpins == null) {
            return true;
        }
        
        // The row is shifted by one for GetSymbolForPosition, while ContainsSymbol below takes the
        // unshifted values.
        SlotReelSymbol symbol = _slotMachine.GetSymbolForPosition(reelId, col + 1);

        // Example: the mechanic's symbol landing outside its recorded positions returns false, and
        // so does the same symbol before the mechanic has triggered.
        if(symbol._symbolValue == customSymbolFreeSpins._symbol) {
            if(customSymbolFreeSpins._triggered) {
                if(customSymbolFreeSpins.ContainsSymbol(reelId, col)) {
                    if(symbol._tallPos == 0) {
                        return true;
                    }
                }
            }
            return false;
        }

        return true;
    }

    private void OnAnimationCreated(SymbolLandAnimator anim, SlotReelSymbol sym) {
        MaskedAnimation ma = anim.GetComponent<MaskedAnimation>();
        // Only animations that have a MaskedAnimation, on a symbol attached to a tall symbol, are
        // changed; others keep their mask.
        if(ma != null && sym._attachedTallSymbol != null) {
            SymbolAnimation sa = sym._attachedTallSymbol.GetComponentInChildren<SymbolAnimation>();
            if(sa != null) {
                ma.SetMaskId(sa._maskId);
            }
        }
    }
}
