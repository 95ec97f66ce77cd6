/*
 * Replaces the base scale animation with an instance of _animPrefab created as a child, and
 * removes that child on Stop. The object itself is left for its owner to destroy.
 */
using UnityEngine;

using FC;

public class SymbolLandAnimatorWithPrefab: SymbolLandAnimator
{
    public Transform _animPrefab;
    Transform _animInstance;

    protected override void DoAnimate()
    {
        // With no prefab assigned nothing plays, and the object stays until its owner removes it.
        if (_animPrefab != null)
        {
            _animInstance = Utils.InstantiateAsChild(_animPrefab, transform);
        }
    }

    public override void Stop()
    {
        // Only the child is destroyed here; the base Stop is not called because no sequence was
        // started.
        if (_animInstance != null)
        {
            Destroy(_animInstance.gameObject);
        }
    }
}
