/*
 * Scrolls a vertical strip of items like a slot reel. The items are stacked _delta apart, and the
 * whole transform moves up by _delta per step. After each step the item that scrolled off the top
 * is moved below the last one. Speed rises during the first fifth of the steps and falls
 * afterwards. The run stops when _spinIndex reaches _countOfSpins, and then the completion
 * callback fires.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;

public class LobbyBottomBarSpinItem : MonoBehaviour
{
    public List<Transform> _items;
    public float _delta;
    public float _speed;
    public float _z;
    
    public int _countOfSpins = 99;
    public int _spinIndex = 1;

    private Transform _t;
    private Vector3 _defaultPosition;
    /// <summary>
    /// Index of the item currently at the top of the strip, the next one to be recycled.
    /// </summary>
    private int _index;
    private int _n;
    private float _currentSpeed;
    public float _delay;

    // Use this for initialization
    void Awake()
    {
        _t = transform;
        _defaultPosition = _t.localPosition;
        _n = _items.Count;
        Setup();
    }

    public void StartAnimation(Action onCompletion = null)
    {
        StopAnimation();
        StartSpinAnimation( onCompletion );
    }

    public void StopAnimation()
    {
        HOTween.Kill(_t);
    }
        
    public void Setup()
    {
        // Restores the starting layout: item i sits at y = -i * _delta. With _delta 50, the items
        // are at 0, -50, -100 and so on.
        _t.localPosition = _defaultPosition;
        for(int i = 0; i < _n; i++)
        {
            _items[i].localPosition = new Vector3(0, -i * _delta, _z);
        }
        _index = 0;
        _currentSpeed = _speed;
        _spinIndex = 1;
    }

    void StartSpinAnimation( Action onCompletion = null, bool doSetup = true, bool withDelay = true )
    {
        if(doSetup) Setup();
        // The move is relative, so each step goes up exactly _delta. Its time is _delta /
        // _currentSpeed, and only the first step waits _delay.
        HOTween.To(_t, _delta / _currentSpeed, new TweenParms().Prop("localPosition",  new Vector3(0, _delta, 0), true).Ease(EaseType.Linear).Delay( withDelay ? _delay : 0 ).OnComplete(()=> {
            int prevIndex = _index - 1;
            // The item before the top one, wrapping to the last item, is the bottom of the strip.
            // The recycled item goes _delta below it.
            if(prevIndex < 0) prevIndex = _n - 1;
            _items[_index].localPosition = new Vector3(0, _items[prevIndex].localPosition.y - _delta, _z);
            _index++;
            if(_index >= _n)
            {
                _index = 0;
            }

            // The phase limits use integer division. With 99 spins, steps below 19 speed up 2%
            // each, steps below 59 slow by 0.2%, and the rest slow by 0.8%.
            if(_spinIndex < _countOfSpins * 1 / 5)
            {
                _currentSpeed *= 1.020f;
            }
            else if(_spinIndex < _countOfSpins * 3 / 5)
            {
                _currentSpeed *= 0.998f;
            }
            else
            {
                _currentSpeed *= 0.992f;
            }
            _spinIndex++;
            // Because _spinIndex starts at 1, a run of 99 takes 98 steps. Each step chains the
            // next from its own completion callback.
            if(_spinIndex != _countOfSpins)
            {
                StartSpinAnimation( onCompletion, false, false );
            }
            else if(onCompletion != null)
            {
                onCompletion();
            }
        }));
    }
}
