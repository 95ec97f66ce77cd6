/*
 * Plays the coin reward presentation once the reels stop, using the positions and win stored by
 * CustomCoinRewards. Each coin symbol moves to the reels position on the overlay layer and its
 * icon grows. The last coin to arrive spews fake coins worth _winAmount toward the total credits.
 * After a pause every coin tweens back to its start and returns to the symbols layer.
 */
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using UnityEngine;

public class CustomCoinRewardsView : MonoBehaviour {
    
    private SlotMachine _slotMachine;
    private CustomCoinRewards _customCoinRewards;

    private void Awake() {
        _slotMachine = SlotMachine.instance;
        _customCoinRewards = _slotMachine._model.GetCustomMechanics<CustomCoinRewards>();
        _slotMachine.OnReelsStopBlocking += OnReelsStopBlocking;
    }

    private void OnDestroy() {
        _slotMachine.OnReelsStopBlocking -= OnReelsStopBlocking;
    }

    private IEnumerator OnReelsStopBlocking() {
        if(_customCoinRewards != null && _customCoinRewards._triggered) {
            List<Vector3> initialPositions = new List<Vector3>();

            for(int i = 0; i < _customCoinRewards._symbolPositions.Count; i++) {
                CustomCoinRewards.SymbolPosition pos = _customCoinRewards._symbolPositions[i];
                // The model's row is shifted by one for GetSymbolForPosition, the same offset
                // CustomLandAnimations uses.
                SlotReelSymbol reelSymbol = _slotMachine.GetSymbolForPosition(pos._col, pos._row + 1);
                Vector3 finalPos = _slotMachine._uiManagerSlotMachine._reels.position + new Vector3(0, 0, -1000);
                // Captured per iteration, so only the final coin's tween completion starts the
                // coin spew.
                bool isLastCoin = i == _customCoinRewards._symbolPositions.Count - 1;
                // Start positions are stored in list order so the return loop can pair them by
                // index. _symbolPositions must not change between the two loops.
                initialPositions.Add(reelSymbol._t.position);
                HelperMethods.ChangeLayer(reelSymbol.gameObject, Layers.reelsOverlayLayer, false);
                Animate(reelSymbol, finalPos, 0.5f, new Vector3(1.4f, 1.4f, 1.0f), () => {
                    if(isLastCoin) {
                        double amount = _customCoinRewards._winAmount;
                        SpewManager.instance.SpewFakeCoins(amount, 0.1f, reelSymbol._t, Vector3.zero, CreditBalance.instanceTotalCredits);
                    }
                });
            }

            // Leaves 1 second after the 0.5 second flight before the coins return.
            yield return new WaitForSeconds(1.5f);

            for(int i = 0; i < _customCoinRewards._symbolPositions.Count; i++) {
                CustomCoinRewards.SymbolPosition pos = _customCoinRewards._symbolPositions[i];
                SlotReelSymbol reelSymbol = _slotMachine.GetSymbolForPosition(pos._col, pos._row + 1);
                Animate(reelSymbol, initialPositions[i], 0.5f, Vector3.one, () => {
                    HelperMethods.ChangeLayer(reelSymbol.gameObject, Layers.symbolsLayer, false);
                });
            }

            // Matches the 0.5 second return tween so the layer swap happens before the coroutine
            // ends.
            yield return new WaitForSeconds(0.5f);
        }
    }

    public void Animate(SlotReelSymbol symbol, Vector3 finalPos, float duration, Vector3 scale, System.Action callback) {
        // The callback runs when the position tween completes. The icon scale tween runs alongside
        // it with the same duration but default easing, and it is skipped when the symbol has no
        // icon.
        HOTween.To(symbol._t, duration, new TweenParms().Prop("position", finalPos).Ease(EaseType.EaseOutQuad).OnComplete(() => {
            if(callback != null) {
                callback();
            }
        }));

        if(symbol._symbolIcon != null) {
            HOTween.To(symbol._symbolIcon._t, duration, new TweenParms().Prop("localScale", scale));
        }
    }
}
