/*
 * The blocking free spins start handler only waits _delay seconds, one by default. Whatever runs
 * that coroutine to the end is held for that long.
 */
using System.Collections;
using UnityEngine;

public class CustomFreeSpinsStartDelay : MonoBehaviour {

    private SlotMachine _slotMachine;
    public float _delay = 1.0f;

    private void Awake() {
        _slotMachine = SlotMachine.instance;
        _slotMachine.OnStartFreeSpinsBlocking += OnStartFreeSpinsBlocking;
    }

    private void OnDestroy() {
        _slotMachine.OnStartFreeSpinsBlocking -= OnStartFreeSpinsBlocking;
    }

    private IEnumerator OnStartFreeSpinsBlocking(int numFreeSpins) {
        yield return new WaitForSeconds(_delay);
    }
}
