/*
 * Spawns a prefab instance under this object at the reels position when free spins start, and
 * removes it when they end. Returning false from ShouldUseDefaultFreeSpinsEffect turns off the
 * machine's built-in effect.
 */
using UnityEngine;

public class CustomFreeSpinsAnimation : MonoBehaviour {

    public Transform _animationPrefab;

    private Transform _animation;
    private SlotMachine _slotMachine;

    private void Awake() {
        _slotMachine = SlotMachine.instance;
        _slotMachine.OnStartFreeSpins += OnStartFreeSpins;
        _slotMachine.OnEndFreeSpins += OnEndFreeSpins;
        _slotMachine.ShouldUseDefaultFreeSpinsEffect += ShouldUseDefaultFreeSpinsEffect;
    }

    private void OnDestroy() {
        _slotMachine.OnStartFreeSpins -= OnStartFreeSpins;
        _slotMachine.OnEndFreeSpins -= OnEndFreeSpins;
        _slotMachine.ShouldUseDefaultFreeSpinsEffect -= ShouldUseDefaultFreeSpinsEffect;
    }

    private void OnStartFreeSpins(int numSpins) {
        // Clears any instance left from an earlier start, so at most one exists at a time.
        DestroyAnimation();
        if(_animationPrefab != null) {
            _animation = Instantiate(_animationPrefab);
            _animation.parent = transform;
            _animation.position = _slotMachine._uiManagerSlotMachine._reels.position;
        }
    }

    private void OnEndFreeSpins(double freeSpinPayout) {
        DestroyAnimation();
    }

    private bool ShouldUseDefaultFreeSpinsEffect() {
        return false;
    }

    private void DestroyAnimation() {
        if(_animation != null) {
            Destroy(_animation.gameObject);
            // Nulling the field makes a repeated call do nothing.
            _animation = null;
        }
    }
}
