using UnityEngine;

/// <summary>
/// The animated card art of a theme on a lobby tile. Cards of a page take turns in their idle
/// animation (the rotator: card _rotatorIndex of _rotatorTotal); a card off the centred page is
/// greyed and still, and an unlock plays its unlock animation. It also names the border prefabs
/// for its unlocked and locked states.
/// </summary>
public class ThemeSelectorCard : MonoBehaviour
{
    public Transform _borderPrefab;
    public Transform _lockedBorderPrefab;
    public FCSymbolMask _mask;
    public int _rotatorIndex;
    public int _rotatorTotal;
    public Animator _animator;
    public bool _isGrayed;

    private Animator CardAnimator
    {
        get
        {
            if (_animator == null)
                _animator = GetComponentInChildren<Animator>();
            return _animator;
        }
    }

    public void MakeAnimated()
    {
        _isGrayed = false;
        if (CardAnimator != null)
            CardAnimator.enabled = true;
    }

    public void MakeGrayed()
    {
        _isGrayed = true;
        if (CardAnimator != null)
            CardAnimator.enabled = false;
    }

    public void MakeUnlock()
    {
        MakeAnimated();
        if (CardAnimator != null)
            CardAnimator.SetTrigger("Unlock");
    }

    /// <summary>
    /// Restarts the idle animation at this card's turn in the page's rotation.
    /// </summary>
    public void ResetRotator()
    {
        if (CardAnimator != null)
            CardAnimator.Play("Rotator", 0, (float)_rotatorIndex / Mathf.Max(1, _rotatorTotal));
    }
}
