/*
 * Runs an endless attract loop on the friend-bonus area. A "ready" logo pops in, pulses, and
 * shrinks away; then the spin object scales in, every LobbyBottomBarSpinItem spins, and once all
 * have finished the spin object shrinks and StartAnimation runs again. _isPlaying records whether
 * that loop is live, so StopAnimation kills tweens only when it is. HaltAnimation and
 * ResumeAnimation switch between the loop and a static spin display.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;

public class LobbyBottomBarSpin : MonoBehaviour
{
    public List<LobbyBottomBarSpinItem> _spinItems;
    public Transform _friendBonusReadyLogo;
    public GameObject _friendBonusReadyObject;
    public Transform _spinTransform;
    public GameObject _spinObject;

    private int _completedSpins;
    private bool _isPlaying;
    private Sequence _sequence;

	public void StartAnimation()
    {
        _isPlaying = true;

        AnimateLogo( () => {
            // Passing StartAnimation as the final callback is what makes the cycle repeat until
            // its tweens are killed.
            AnimateSpin(StartAnimation); 
        }, true, true );
    }

    public void StopAnimation()
    {
        for(int i = 0, n = _spinItems.Count; i < n; i++)
        {
            // Items are reset to their start layout in every case, but their tweens are killed
            // only while the loop is playing.
            if(_isPlaying) _spinItems[i].StopAnimation();
            _spinItems[i].Setup();
        }
        if(_isPlaying)
        {
            HOTween.Kill(_friendBonusReadyLogo);
            HOTween.Kill(_spinTransform);
            if(_sequence != null) HOTween.Kill(_sequence);
        }
    }

    public void HaltAnimation()
    {
        StopAnimation();
        // The shrink time scales with the logo's current size. At scale 1 it is 1/2.8, about 0.36
        // s. Afterwards the spin object is shown and grown to full size over 0.4 s, and no further
        // cycle is started.
        ScaleTransform(_friendBonusReadyLogo, 0f, _friendBonusReadyLogo.localScale.x / 2.8f, 0f, delegate() {
            _spinObject.SetActive(true);
            ScaleTransform(_spinTransform, 1f, 0.4f, 0f);
        });
        _isPlaying = false;
    }

    public void ResumeAnimation()
    {
        StopAnimation();
        _isPlaying = true;
        // Shrinks the spin object over half its current scale in seconds, then restarts the full
        // cycle.
        ScaleTransform(_spinTransform, 0f, _spinTransform.localScale.x * 0.5f, 0f, StartAnimation);
    }

    void AnimateSpin(Action cb)
    {
        _spinTransform.localScale = new Vector3(0, 0, 1);
        _friendBonusReadyObject.SetActive(false);
        _spinObject.SetActive(true);
        // Each item reports completion once. The closing tween and cb run only when the count
        // equals the number of items.
        _completedSpins = 0;
        ScaleTransform(_spinTransform, 1f, 0.7f, 0f, delegate() {
            for(int i = 0, n = _spinItems.Count; i < n; i++)
            {
                _spinItems[i].StartAnimation(delegate() {
                    _completedSpins++;
                    if(_completedSpins == _spinItems.Count)
                    {
                        ScaleTransform(_spinTransform, 0f, 0.7f, 0.5f, cb);
                    }
                });
            }
        });
    }

    void AnimateLogo(Action cb, bool shouldHide = true, bool resetLogo = true)
    {
        _friendBonusReadyLogo.localScale = new Vector3(0, 0, 1);
        _friendBonusReadyObject.SetActive(true);
        _spinObject.SetActive(false);
        
        ScaleTransform(_friendBonusReadyLogo, 1f, 0.7f, 0f, delegate() {
            // Yoyo with three loops plays the four-step pulse forward, back and forward again.
            // After that the logo shrinks to zero and cb continues to the spin phase.
            _sequence = new Sequence(new SequenceParms().Loops(3,LoopType.Yoyo).OnComplete(()=>{
                ScaleTransform(_friendBonusReadyLogo, 0f, 0.7f, 0f, cb);
            }));
            _sequence.autoKillOnComplete = true;
            _sequence.Append(ScaleTransform(_friendBonusReadyLogo, 0.9f, 0.5f, 0f));
            _sequence.Append(ScaleTransform(_friendBonusReadyLogo, 1.05f, 0.7f, 0f));
            _sequence.Append(ScaleTransform(_friendBonusReadyLogo, 1f, 0.6f, 0f));
            _sequence.Append(ScaleTransform(_friendBonusReadyLogo, 1.05f, 0.8f, 0f));
            _sequence.Play();
        });
    }

    Holoville.HOTween.Tweener ScaleTransform(Transform t, float s, float tau, float delay, Action cb = null)
    {
        // Only x and y are scaled, and z stays 1. The tweener is returned so it can be appended to
        // a Sequence.
        return HOTween.To(t, tau, new TweenParms().Prop("localScale", new Vector3(s, s, 1)).Ease(EaseType.EaseInOutQuad).Delay(delay).OnComplete(()=> {
            if(cb != null) cb();
        }));
    }
}
