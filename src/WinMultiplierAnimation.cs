/*
 * Shows the wild multiplier after a spin. When all reels stop and WildsMultiplier reports a
 * trigger, a container is spawned and a multiplier animation plays at its position. A static
 * container is shown during free spins, hidden while a multiplier animation plays, and shown again
 * on the next spin start. Spawned objects are destroyed on spin start and on destroy.
 */
using UnityEngine;
using FC;

public class WinMultiplierAnimation : MonoBehaviour
{
    public GameObject _animationContainerPrefab;
    public GameObject _animationContainerStaticPrefab;
    public WildsMultiplierAnimation _animationPrefab;
    private GameObject _animationContainer;
    private GameObject _animationContainerStatic;

    private WildsMultiplier _wildsMultiplier;
    private SlotMachine _slotMachine;
    private WildsMultiplierAnimation _multiplierAnimation;
    private bool _freeSpinning;

    void Awake()
    {
        _slotMachine = SlotMachine.instance;
        _wildsMultiplier = _slotMachine._model.GetCustomMechanics<WildsMultiplier>();
        _slotMachine.OnReelsStopped += this.OnReelsStopped;
        _slotMachine.OnSpinStart += this.OnSpinStart;
    }

    void Start()
    {
        // Created hidden once; free spin start and end toggle it.
        _animationContainerStatic = Instantiate(_animationContainerStaticPrefab);
        _animationContainerStatic.SetActive(false);
        // The free spin events are subscribed in Start, unlike the others in Awake, and all of
        // them are removed in OnDestroy.
        _slotMachine.OnStartFreeSpins += this.OnStartFreeSpins;
        _slotMachine.OnEndFreeSpins += this.OnEndFreeSpins;
    }

    void OnDestroy()
    {
        _slotMachine.OnReelsStopped -= this.OnReelsStopped;
        _slotMachine.OnSpinStart -= this.OnSpinStart;
        _slotMachine.OnStartFreeSpins -= this.OnStartFreeSpins;
        _slotMachine.OnEndFreeSpins -= this.OnEndFreeSpins;

        if (_animationContainer != null)
        {
            Destroy(_animationContainer);
        }
        if (_animationContainerStatic != null)
        {
            Destroy(_animationContainerStatic);
        }
        if (_multiplierAnimation != null)
        {
            Destroy(_multiplierAnimation.gameObject);
        }
    }

    void OnReelsStopped()
    {
        if (_wildsMultiplier != null && _wildsMultiplier._triggered)
        {
            var multiplier = 0;
            // The loop leaves the last wild's multiplier, e.g. wilds with 2 then 3 give 3. No
            // wilds give 0, and no animation plays.
            foreach (var w in _wildsMultiplier._wilds)
            {
                multiplier = w._multiplier;
            }
            if (_animationContainerPrefab != null && multiplier > 0)
            {
                // A new container is made for each triggered stop; OnSpinStart destroys the
                // previous one.
                _animationContainer = Instantiate(_animationContainerPrefab);
                PlayMultiplierAnimation(multiplier, _animationContainer.transform);
            }
        }
    }

    void OnStartFreeSpins(int numSpins)
    {
        if (_animationContainerStatic != null)
        {
            _animationContainerStatic.SetActive(true);
            _freeSpinning = true;
        }
    }

    /// <summary>
    /// Only hides the static container; the payout argument is not used here.
    /// </summary>
    void OnEndFreeSpins(double freeSpinPayout)
    {
        if (_animationContainerStatic != null)
        {
            _animationContainerStatic.SetActive(false);
            _freeSpinning = false;
        }
    }

    void OnSpinStart()
    {
        if (_animationContainer != null)
        {
            Destroy(_animationContainer);
        }
        if (_freeSpinning)
        {
            // Shows the static container again after PlayMultiplierAnimation hid it for the
            // previous spin.
            _animationContainerStatic.gameObject.SetActive(true);
        }
        if (_multiplierAnimation != null)
        {
            Destroy(_multiplierAnimation.gameObject);
        }
    }

    void PlayMultiplierAnimation(int multiplier, Transform symbol)
    {
        if (_animationPrefab == null)
        {
            return;
        }
        // The static container is hidden so it does not show next to the animated multiplier.
        _animationContainerStatic.gameObject.SetActive(false);
        var multAnim = Instantiate(_animationPrefab);
        if (multAnim != null)
        {
            // Placed at the container's position, moved 300 units along z, under the slot
            // machine's transform.
            var pos = symbol.position + new Vector3(0, 0, -300);
            multAnim._t.parent = _slotMachine._t;
            multAnim._t.position = pos;
            multAnim.AnimateX(multiplier);
            _multiplierAnimation = multAnim;
        }
    }
}
