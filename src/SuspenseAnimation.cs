/*
 * Shows a suspense effect on the next reel while the reels stop one by one. Each time a reel
 * stops, its own effect is removed, and if the following reel is marked _isSuspense, the prefab is
 * spawned at that reel's position. _animations holds one slot per reel, indexed by reel id. All
 * slots are emptied when every reel has stopped.
 */
using UnityEngine;
using System.Collections.Generic;

using FC;

public class SuspenseAnimation : MonoBehaviour
{
    public Transform _fxSuspensePrefab;

    List<Transform> _animations;

    SlotMachine _slotMachine;

    void Start()
    {
        _slotMachine = SlotMachine.instance;
        _animations = new List<Transform>();
        // One null slot per reel, so reel ids can index the list directly.
        for (var i = 0; i < _slotMachine._reels.Count; ++i) 
        {
            _animations.Add(null);
        }
        _slotMachine.OnReelStop += OnReelStop;
        _slotMachine.OnReelsStopped += OnReelsStopped;
    }

    void OnDestroy()
    {
        _slotMachine.OnReelStop -= OnReelStop;
        _slotMachine.OnReelsStopped -= OnReelsStopped;
        foreach (var a in _animations)
        {
            if (a != null)
            {
                Destroy(a.gameObject);
            }
        }
    }

    void OnReelStop(int reelId)
    {
        if (_animations[reelId] != null)
        {
            Destroy(_animations[reelId].gameObject);
            _animations[reelId] = null;
        }
        // The last reel has no following reel to mark.
        if (reelId != _slotMachine._reels.Count - 1)
        {
            SlotReelDistance nextReel = _slotMachine._reels[reelId + 1];
            if (nextReel._isSuspense)
            {
                // The effect is spawned when the previous reel stops, so it shows while this reel
                // is still spinning, and is removed in OnReelStop for this reel.
                CreateReelsSuspense(nextReel);
            }
        }
    }

    void OnReelsStopped()
    {
        for (var i = 0; i < _animations.Count; ++i)
        {
            Transform t = _animations[i];
            if (t != null)
            {
                Destroy(t.gameObject);
            }
            _animations[i] = null;
        }
    }

    void OnReelSuspense(int reelId)
    {
    }

    void CreateReelsSuspense(SlotReelDistance reel)
    {
        if (_fxSuspensePrefab != null)
        {
            Transform susObj = Instantiate(_fxSuspensePrefab);
            // The reel id is added to the instance name.
            susObj.name = susObj.name + " " + reel._reelId;

            // Parented under this object, so its OnDestroy can also clean up effects still alive.
            susObj.parent = transform;
            susObj.position = reel._t.position;
            _animations[reel._reelId] = susObj;
        }
    }
}
