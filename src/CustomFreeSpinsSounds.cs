/*
 * Switches to free spins music when free spins start and back to normal music when they end. After
 * any spin result that awards free spins, it plays the _toFreeSpins sound if a clip is set. With a
 * clip set, it also returns false from ShouldPlayFreeSpinsWinAccent.
 */
using System.Collections.Generic;
using UnityEngine;

public class CustomFreeSpinsSounds : MonoBehaviour {

    public FCMusicClip _freeSpinsMusic;
    public FCSoundClip _toFreeSpins;

    private SlotMachine _slotMachine;

    private void Awake() {
        _slotMachine = SlotMachine.instance;
        _slotMachine.AddStartFreeSpinsCallback(OnStartFreeSpins);
        _slotMachine.OnAfterSpinResultCalculation += OnAfterSpinResultCalculation;
        _slotMachine.OnEndFreeSpins += OnEndFreeSpins;
        // Subscribed only when a clip exists; OnDestroy checks the same condition so the
        // unsubscription matches.
        if(_toFreeSpins._audioClip != null) {
            _slotMachine.ShouldPlayFreeSpinsWinAccent += ShouldPlayFreeSpinsWinAccent;
        }
    }

    private void OnDestroy() {
        _slotMachine.OnStartFreeSpins -= OnStartFreeSpins;
        _slotMachine.OnAfterSpinResultCalculation -= OnAfterSpinResultCalculation;
        _slotMachine.OnEndFreeSpins -= OnEndFreeSpins;
        if(_toFreeSpins._audioClip != null) {
            _slotMachine.ShouldPlayFreeSpinsWinAccent -= ShouldPlayFreeSpinsWinAccent;
        }
    }

    private bool ShouldPlayFreeSpinsWinAccent() {
        return false;
    }

    private void OnStartFreeSpins(int numSpins) {
        MusicController.instance.SetFreeSpinsMusic(_freeSpinsMusic);
        MusicController.instance.PlayFreeSpinsMusic(0);
    }

    private void OnAfterSpinResultCalculation(List<PaylineResult> results, SpinResultSummary summary) {
        // Fires for any spin result that awards free spins, including awards made while already
        // free spinning.
        if(summary._freeSpins != 0) {
            if(_toFreeSpins._audioClip != null) {
                AudioPlayer.instance.PlaySoundEffect(_toFreeSpins);
            }
        }
    }

    private void OnEndFreeSpins(double freeSpinPayout) {
        MusicController.instance.PlayMusic();
    }
}
