/*
 * Runs a collect feature on a slot machine. When a special symbol shows in the visible window of
 * the reel at index 2, symbols of five listed values anywhere on the board are hidden. Copies of
 * them fly to the special symbol and reappear at the bar, and their count is added to a running
 * total shown as a fill bar out of 25. CheckBoard is the entry point, run as a coroutine after a
 * spin. OnResetForSpin, hooked to the machine's reset event, stops running effects and empties the
 * total once the bar has filled.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using Holoville.HOTween;
using Holoville.HOTween.Core;

public class MidReelAnimation: MonoBehaviour 
{
	/// <summary>
	/// Count at which the bar is full; Play divides the running total by this, so 5 collected
	/// symbols give a fill of 0.2.
	/// </summary>
	private const int _maxValue = 25;
	/// <summary>
	/// Running total of collected symbols; it keeps growing across spins and is set back to 0 only
	/// by OnResetForSpin after the bar has filled.
	/// </summary>
	private int _value = 0;

	public static MidReelAnimation instance;

	public MidReelAnimationSymbol _symbolViewPrefab;
	public tk2dSpriteAnimator _animation;

	public MidReelAnimationBar _barPrefab;
	
	[HideInInspector]
	public bool _barFilled = false;

	[HideInInspector]
	public bool _blockFlow = false;

	private bool _revealingHiddenSymbols = false;

	private Transform _t;
	private float _animationZ;
	private float _symbolZ;

	private MidReelAnimationBar _bar = null;

	private List<SlotReelSymbol> _hiddenSymbols = new List<SlotReelSymbol>();
	
	/// <summary>
	/// Symbol values that Play collects toward the bar.
	/// </summary>
	private SymbolValue[] _suckedSymbols = new SymbolValue[] { SymbolValue.Low4,
		SymbolValue.Low5,
		SymbolValue.Low6,
		SymbolValue.Low7,
		SymbolValue.Mid6 };

	#region Monobehaviour
	void Awake()
	{
		instance = this;
		_t = transform;
		// Effects sit at fixed z offsets from this object: the special-symbol animation 5 units
		// and flying symbol copies 10 units below its z.
		_animationZ = _t.position.z - 5;
		_symbolZ = _t.position.z - 10;
		CreateBar();

		// SlotMachine.instance must already exist when this Awake runs.
		SlotMachine.instance.OnResetForSpin += OnResetForSpin;

	}

	void OnDestroy()
	{
		SlotMachine.instance.OnResetForSpin -= OnResetForSpin;
	}
	#endregion

	#region Public
	/// <summary>
	/// Plays the collect sequence only when BonusSymbolOnBoard finds the special symbol, and
	/// finishes when Play does, including its four-second hold once the bar fills.
	/// </summary>
	public IEnumerator CheckBoard(SlotMachine machine)
	{
		SlotReelSymbol special = null;
		if (BonusSymbolOnBoard(machine, out special))
		{
			yield return StartCoroutine(Play(machine, special));
		}
	}

	#endregion Public

	private void OnResetForSpin()
	{
        StopSpecialSymbolAnimation();

		if (_revealingHiddenSymbols)
        {
            // The reveal coroutine was started by name, so it is stopped by the same name.
            StopCoroutine("RevealHiddenSymbolsCor");
			_revealingHiddenSymbols = false;
		}

		// Play(0, 0) tweens the bar back down from full; the total is only cleared once it has
		// reached the maximum.
		if (_barFilled)
		{
			_barFilled = false;
			_bar.Play(0, 0);
			_value = 0;
		}
	}

	bool BonusSymbolOnBoard(SlotMachine machine, out SlotReelSymbol special)
	{
		special = null;

		// Index 2 is read below, so fewer than three reels means no check.
		if (machine._reels.Count < 3)
			return false;

		SlotReelDistance middleReel = machine._reels[2];

		int symbolsVisible = middleReel._model._numSymbolsVisible;

		for (int symbolIndex = 0; symbolIndex < symbolsVisible; symbolIndex++)
		{
			// The visible window starts at entry 1 of the top-to-bottom list, so entry 0 is
			// skipped; with 3 visible symbols, entries 1 to 3 are checked.
			SlotReelSymbol symbol = middleReel._symbolsFromTopToBottom[symbolIndex + 1];

			// The first match stops the search and starts the special symbol's animation as a side
			// effect.
			if (symbol._symbolValue == SymbolValue.Hi_Special1)
			{
				special = symbol;
				PlaySpecialSymbolAniamtion(special);
				return true;
			}
		}
		return false;
	}

	IEnumerator Play(SlotMachine machine, SlotReelSymbol special)
	{
		List<SlotReelSymbol> symbolsToAnimate = new List<SlotReelSymbol>();
		for (int reelId = 0; reelId < machine._reels.Count; reelId++)
		{
			SlotReelDistance reel = machine._reels[reelId];

			int reelNumSymbolsVisible = reel._model._numSymbolsVisible;

			for (int symbolIndex = 0; symbolIndex < reelNumSymbolsVisible; symbolIndex++)
			{
				SlotReelSymbol symbol = reel._symbolsFromTopToBottom[symbolIndex + 1];

				for (int value = 0; value < _suckedSymbols.Length; value++)
				{
					if (_suckedSymbols[value] == symbol._symbolValue)
					{
						symbolsToAnimate.Add(symbol);
						break;
					}
				}
			}
		}

		// The list is refilled by AnimateSymbol with only this play's symbols.
		_hiddenSymbols.Clear();

		_value += symbolsToAnimate.Count;

		// Each symbol starts 0.1 s after the previous one. With 5 symbols and a total going from 0
		// to 5, the bar is tweened once to 5/25 = 0.2 over 5 * 0.1 + 0.5 = 1.0 s, and hidden
		// symbols return after 1.5 s. With no symbols the bar is left alone, but the reveal still
		// runs after 1 s.
		for (int i = 0; i < symbolsToAnimate.Count; i++)
		{
			if (i == 0)
				_bar.Play((float)_value / (float)_maxValue, symbolsToAnimate.Count * 0.1f + 0.5f);

			AnimateSymbol(symbolsToAnimate[i], special, i * 0.1f);
		}

		RevealHiddenSymbols(symbolsToAnimate.Count * 0.1f + 1f);
		

		// The bar clamps its fill at 1, so totals past 25 still show full; _blockFlow stays true
		// for the four-second hold.
		if (_value >= _maxValue)
		{
			_barFilled = true;

			_blockFlow = true;
			yield return new WaitForSeconds(4f);
			_blockFlow = false;
		}
	}

	void AnimateSymbol(SlotReelSymbol symbol, SlotReelSymbol special, float delay)
	{
		if (_symbolViewPrefab == null || special == null || symbol == null)
			return;

		Vector3 pos = symbol._t.position;
		MidReelAnimationSymbol view = Instantiate(_symbolViewPrefab) as MidReelAnimationSymbol;
		view.SetView(symbol);
		view._t.position = new Vector3(pos.x, pos.y, _symbolZ);
		view._t.parent = _t;
		
		// The real symbol is hidden while its copy flies, and is recorded so
		// RevealHiddenSymbolsCor can show it again.
		symbol.HideSymbol(0);
		_hiddenSymbols.Add(symbol);

		view._trailFx.gameObject.SetActive(true);
		
		// Timeline for one copy, relative to delay: it flies to the special symbol over 0.5 s,
		// fades out from 0.3 to 0.45 s and shrinks to zero from 0.05 to 0.45 s. It is therefore
		// invisible before the flight ends and AnimatSymbolAppear takes over.
		HOTween.To(view._t, 0.5f,
		           new TweenParms()
		           .Prop("position", new Vector3(special._t.position.x, special._t.position.y, _symbolZ))
		           .Ease(EaseType.EaseOutBack)
		           .Delay(delay)
		           .OnComplete(() =>
		            {
						AnimatSymbolAppear(view);
					}));
		
		Color col = view._sprite.color;
		col.a = 0;
		HOTween.To(view._sprite, 0.15f,
		           new TweenParms()
		           .Prop("color", col)
		           .Ease(EaseType.Linear)
		           .Delay(delay + 0.3f));

		
		HOTween.To(view._t, 0.4f,
		           new TweenParms()
		           .Prop("localScale", Vector3.zero)
		           .Ease(EaseType.Linear)
		           .Delay(delay + 0.05f));
	}

	void AnimatSymbolAppear(MidReelAnimationSymbol symbol)
	{
		// The copy jumps to the bar's appear point, still at zero scale from the earlier shrink,
		// and turns fully opaque. It then grows to 1.5 over 0.35 s while fading out between 0.2
		// and 0.3 s, and is destroyed when the growth ends.
		symbol._trailFx.gameObject.SetActive(false);
		symbol._t.position = _bar._appearPosition.position;

		symbol._sprite.color = Color.white;
		
		Color col = symbol._sprite.color;
		col.a = 0;

		HOTween.To(symbol._sprite, 0.1f,
		           new TweenParms()
		           .Prop("color", col)
		           .Delay(0.2f)
		           .Ease(EaseType.Linear));

		HOTween.To(symbol._t, 0.35f,
		           new TweenParms()
		           .Prop("localScale", new Vector3(1.5f, 1.5f, 1.5f))
		           .Ease(EaseType.Linear)
		           .OnComplete(() =>
					{
						Destroy(symbol.gameObject);
					}));
	}

	void PlaySpecialSymbolAniamtion(SlotReelSymbol special)
	{

        if (_animation == null || special == null)
            return;

        _animation.transform.position = new Vector3(special._t.position.x, special._t.position.y, _animationZ);
        _animation.gameObject.SetActive(true);
        _animation.Play();
    }

    void StopSpecialSymbolAnimation()
    {
        if (_animation == null)
            return;

        _animation.Stop();
        _animation.gameObject.SetActive(false);
    }

	void RevealHiddenSymbols(float delay)
	{
		// Only one reveal runs at a time; a call while one is pending does nothing, and that
		// pending reveal shows whatever _hiddenSymbols holds when its delay ends.
		if (_revealingHiddenSymbols)
			return;

		_revealingHiddenSymbols = true;

		StartCoroutine("RevealHiddenSymbolsCor", delay);
	}

	IEnumerator RevealHiddenSymbolsCor(float delay)
	{
		yield return new WaitForSeconds(delay);

		for (int i = 0; i < _hiddenSymbols.Count; i++)
		{
			_hiddenSymbols[i].ShowSymbol();
		}

		_revealingHiddenSymbols = false;
	}

	void CreateBar()
	{
		Vector3 pos = Vector3.zero;

		// Made once in Awake at the origin and parented to this object; Play and OnResetForSpin
		// use _bar without a null check.
		_bar = Instantiate(_barPrefab, pos, Quaternion.identity) as MidReelAnimationBar;

		if(_bar != null)
			_bar.transform.parent = _t;
	}
}
