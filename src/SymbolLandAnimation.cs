/*
 * Plays a short "land" effect on each visible symbol whose final value matches a configured entry,
 * as each reel stops. The entry list is replaced through NewDataLoaded, and falls back to
 * _defaultAnimations on load only if still empty. Instances are parented to the reel symbol and
 * tracked in _instances so they can be removed on reset, on symbol cycling and when reel 0 stops.
 * Entries marked _blocking make OnReelsStopBlocking hold the flow by the largest blocking delay.
 * Cells flagged _wasModifiedDuringExpanding are skipped.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using FC;

public class SymbolLandAnimation : MonoBehaviour
{
    [Serializable]
    public class AnimationEntry
    {
        public SymbolValue _symbolValue;
        public SymbolLandAnimator _animation;
        /// <summary>
        /// When set, playing this entry makes the slot flow wait after all reels stop; see
        /// OnReelsStopBlocking.
        /// </summary>
        public bool _blocking;
        public float _blockingDelay;
    }

    public List<AnimationEntry> _defaultAnimations;

    /// <summary>
    /// Optional filter called with (reelId, row); returning false suppresses the animation for that
    /// cell.
    /// </summary>
    public Func<int, int, bool> ShouldPlayAnimationForSymbol;
    /// <summary>
    /// Called after each instance is created and parented, with the reel symbol it sits on.
    /// </summary>
    public Action<SymbolLandAnimator, SlotReelSymbol> OnAnimationCreated;

    List<AnimationEntry> _animations = new List<AnimationEntry>();
    List<SymbolLandAnimator> _instances = new List<SymbolLandAnimator>();

    /// <summary>
    /// Set when any blocking entry plays during the spin; reset when reel 0 stops.
    /// </summary>
    bool _blockFlowThisSpin;
    SlotMachine _slotMachine;

    /// <summary>
    /// Set in Awake so SymbolLandAnimationContainer can pass it entries.
    /// </summary>
    public static SymbolLandAnimation instance;

    void Awake()
    {
        instance = this;
        _slotMachine = SlotMachine.instance;
        _slotMachine.OnLoad += OnLoad;
        _slotMachine.OnResetForSpin += OnResetForSpin;
        _slotMachine.OnReelStopLate += OnReelStopLate;
        _slotMachine.OnReelsStopBlocking += OnReelsStopBlocking;

        foreach (SlotReelDistance r in _slotMachine._reels)
        {
            // Subscribed per reel so an animation is removed when the symbol it sits on cycles to
            // a new sprite.
            r.OnCycleSymbol += this.OnCycleSymbol;
        }
    }

    void OnDestroy()
    {
        _slotMachine.OnLoad -= OnLoad;
        _slotMachine.OnResetForSpin -= OnResetForSpin;
        _slotMachine.OnReelStopLate -= OnReelStopLate;
        _slotMachine.OnReelsStopBlocking -= OnReelsStopBlocking;
        RemoveAnimations();
    }

    void RemoveAnimations()
    {
        foreach (var inst in _instances)
        {
            if (inst != null)
            {
                Destroy(inst.gameObject);
            }
        }
        _instances.Clear();
    }

    public void NewDataLoaded(List<AnimationEntry> animations)
    {
        // Replaces any earlier entries. Because OnLoad adds defaults only to an empty list,
        // entries loaded here before OnLoad take the place of the defaults.
        _animations.Clear();
        foreach (AnimationEntry a in animations)
        {
            _animations.Add(a);
        }
    }

    void OnLoad()
    {
        if (_animations.Count == 0)
        {
            foreach (AnimationEntry a in _defaultAnimations)
            {
                _animations.Add(a);
            }
        }
    }

    void OnCycleSymbol(int reelId, SlotReelSymbol symbol, SymbolSpriteData newSprite)
    {
        foreach (SymbolLandAnimator inst in _instances)
        {
            // Only instances parented to the cycled symbol are destroyed; they stay in _instances
            // until RemoveAnimations clears it.
            if (inst != null && inst._t.parent == symbol._t)
            {
                Destroy(inst.gameObject);
            }
        }
    }

    void OnReelStopLate(int reelId)
    {
        // Reel 0 stopping is where the previous spin's animations and blocking flag are cleared.
        if (reelId == 0)
        {
            RemoveAnimations();
            _blockFlowThisSpin = false;
        }

        SlotReelDistance reel = _slotMachine._reels[reelId];
        foreach (AnimationEntry anim in _animations)
        {
            // The outer loop is over entries, so a cell matching two entries gets two animations.
            for (var symbolId = 0; symbolId < reel._model._numSymbolsVisible; ++symbolId)
            {
                if (_slotMachine._symbolCollectionManager._model._finalBoard[reelId, symbolId]._symbolValue == anim._symbolValue)
                {
                    // Reel views keep one extra symbol before the visible rows, so visible row r
                    // is element r + 1.
                    var symbol = reel._symbolsFromTopToBottom[symbolId + 1];
                    // Cells that ExpandingSymbolsView marked as covered by an expansion get no
                    // land animation.
                    if (symbol._wasModifiedDuringExpanding)
                    {
                        continue ;
                    }
                    var play = true;
                    if (ShouldPlayAnimationForSymbol != null)
                    {
                        play = ShouldPlayAnimationForSymbol(reelId, symbolId);
                    }
                    if (play)
                    {
                        if (anim._blocking)
                        {
                            _blockFlowThisSpin = true;
                        }
                        var inst = Instantiate<SymbolLandAnimator>(anim._animation);
                        inst._t.parent = symbol._t;
                        inst._t.localPosition = Vector3.zero;
                        inst._t.localScale = Vector3.one;
                        _instances.Add(inst);

                        if (OnAnimationCreated != null)
                        {
                            OnAnimationCreated(inst, symbol);
                        }
                    }
                }
            }
        }
    }

    void OnResetForSpin()
    {
        // Stop is called before Destroy so a running sequence does not act on the object being
        // removed. Entries stay in the list until reel 0 stops.
        foreach (var inst in _instances)
        {
            if (inst != null)
            {
                inst.Stop();
                Destroy(inst.gameObject);
            }
        }
    }

    IEnumerator OnReelsStopBlocking()
    {
        if (!_blockFlowThisSpin)
        {
            yield break;
        }

        // Starting at -1 means no wait when no entry is blocking. The longest delay over all
        // blocking entries is used, even those that did not play this spin; e.g. delays 0.5 and
        // 1.2 give a 1.2 second wait.
        var delay = -1.0f;
        foreach (AnimationEntry anim in _animations)
        {
            if (!anim._blocking)
            {
                continue;
            }
            if (anim._blockingDelay > delay)
            {
                delay = anim._blockingDelay;
            }
        }
        if (delay >= 0)
        {
            yield return new WaitForSeconds(delay);
        }
    }

}
