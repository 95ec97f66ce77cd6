/*
 * Shows a custom big win banner announcing the free spins count when free spins start. It skips
 * the banner while the machine is in the free spins summary state or when no spins were awarded.
 */
using UnityEngine;

public class CustomFreeSpinsBanner : MonoBehaviour {
    
    private const string _message = "%FREE_SPINS% FREE SPINS WON!";
    private const string _rotatorText = "TAP TO START";
    private const float _message1Time = 3.0f;
    private const float _message2Time = 3.0f;

    private SlotMachine _slotMachine;

    private void Awake() {
        _slotMachine = SlotMachine.instance;
        _slotMachine.OnStartFreeSpins += OnStartFreeSpins;
    }

    private void OnDestroy() {
        _slotMachine.OnStartFreeSpins -= OnStartFreeSpins;
    }

    private void OnStartFreeSpins(int numFreeSpins) {
        if(_slotMachine._state == SlotMachine.State.FreeSpinsSummary) {
            return;
        }

        if(numFreeSpins != 0) {
            // Example: 10 free spins produce "10 FREE SPINS WON!".
            string message = _message.Replace("%FREE_SPINS%", numFreeSpins.ToString());
            BigWinText.CustomBigWin.Message msg = new BigWinText.CustomBigWin.Message(message);
            // The caption and both message durations, 3 seconds each, come from the constants
            // above.
            msg._rotatorText = _rotatorText;
            msg._message1Time = _message1Time;
            msg._message2Time = _message2Time;
            BigWinText.instance.ShowCustomBanner(msg, 2.5f);
        }
    }
}
