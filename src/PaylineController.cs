/*
 * Shows winning paylines one after another. ShowPaylineResults activates the object, shuffles the
 * palette and starts a coroutine that shows each result for _NUM_PULSES pulses, waiting
 * SlotMachine._PAYLINE_ANIM_TIME after each. ShowPayline picks the line color, calls virtual
 * drawing hooks that subclasses override, and plays symbol animations through the SymbolHighlight
 * list. After a full pass the coroutine fires the done callbacks once per ShowPaylineResults call
 * and, when looping and still active, starts again. Hide ends the cycle by stopping all
 * coroutines.
 */
using System;
using FC;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PaylineController : MonoBehaviour
{
	public enum PaylineAnimationStyle
	{
		TweenFromPreviousPayline,
		TweenFromLeftToRight
	}

	/// <summary>
	/// Handed to symbol animations to tell them which pass and pulse is being shown.
	/// </summary>
	public class PaylineAnimationState
	{
		public bool _firstLoop;

		public bool _firstItem;

		public int _pulseNumber;

		public bool _animateIcons = true;
	}

	private const float _musicFadeVolume = 0.2f;

	public static PaylineController instance;

	public PaylineAnimationStyle _ANIMATION_STYLE;

	public PaylineColors _colorsPrefab;

	public GameObject _go;

	public Transform _t;

	public List<SymbolHighlight> _symbolHighlights;

	protected bool _isPaylineShown;

	protected bool _arePaylinesShown;

	public int _NUM_REELS = 5;

	public int _NUM_SYMBOLS = 3;

	public float _PAYLINE_WIDTH = 10f;

	public int _NUM_PULSES = 1;

	public float _PAYLINE_CHANGE_ANIMATION_TIME = 0.15f;

	protected Color _lastColor;

	protected Color _targetColor;

	protected bool _animatingVertChange;

	protected float _originalZ;

	public SpriteMaskHelper _defaultSymbolAnimData;

	public Shader _defaultSymbolAnimShaderSlow;

	protected Material _symbolHighlightMat;

	private bool _loop;

	private bool _skipFirstPaylineText;

	private bool _stopAfterNextAnimFinishes;

	private bool _firstAnimLoop;

	private bool _resultsCallbackOneTimeTrigger;

	private Action _oneTimeResultsCallback;

	private List<Color> _currentColors;

	private int _currentColorIdx;

	private event Action _doneShowingResultsCallback;

	protected virtual void Awake()
	{
		instance = this;
		// Works on a copy, so shuffling never reorders the prefab's own array. This needs
		// _colorsPrefab assigned.
		_currentColors = new List<Color>(_colorsPrefab._colors8);
	}

	public void ShuffleColors()
	{
		HelperMethods.Shuffle(_currentColors);
		_currentColorIdx = 0;
	}

	public void RestartColors()
	{
		_currentColorIdx = 0;
	}

	public Color GetNextColor()
	{
		// Cycles through the palette, so with 8 colors the tenth call uses index 9 % 8 = 1. The
		// palette must not be empty.
		return _currentColors[_currentColorIdx++ % _currentColors.Count];
	}

	/// <summary>
	/// Shows a random payline every two seconds and restarts itself until coroutines are stopped.
	/// Each row index is 0, 1 or 2.
	/// </summary>
	protected IEnumerator Test()
	{
		yield return new WaitForSeconds(2f);
		ShowPayline(new PaylineSymbolPositions(new int[5]
		{
			UnityEngine.Random.Range(0, 3),
			UnityEngine.Random.Range(0, 3),
			UnityEngine.Random.Range(0, 3),
			UnityEngine.Random.Range(0, 3),
			UnityEngine.Random.Range(0, 3)
		}), new PaylineAnimationState());
		StartCoroutine(Test());
	}

	public void AddDoneShowingResultsCallback(Action cb, bool oneTime = false)
	{
		// Only one one-time callback is held, so a second call replaces the first before it fires.
		if (oneTime)
		{
			_oneTimeResultsCallback = cb;
		}
		else
		{
			this._doneShowingResultsCallback += cb;
		}
	}

	public void RemoveDoneShowingResultsCallback(Action cb)
	{
		this._doneShowingResultsCallback -= cb;
	}

	protected void DoneShowingResultsCallback()
	{
		// A pending one-time callback runs instead of the persistent event, and the event only
		// runs on later calls.
		if (_oneTimeResultsCallback != null)
		{
			_oneTimeResultsCallback();
			_oneTimeResultsCallback = null;
		}
		else if (this._doneShowingResultsCallback != null)
		{
			this._doneShowingResultsCallback();
		}
	}

	public void ShowPaylineResults(List<PaylineResult> results, bool skipFirstPaylineText = true, bool loop = true, bool showAllWins = true, bool playFirstSound = true)
	{
		if (results.Count == 0)
		{
			return;
		}
		_stopAfterNextAnimFinishes = false;
		bool turnPaylineOn = true;
		// In 1024-payline mode no line is drawn and the all-wins pass is skipped.
		if (SlotMachine.instance._themeConfig._use1024Paylines)
		{
			showAllWins = false;
			turnPaylineOn = false;
		}
		Show(turnPaylineOn);
		_skipFirstPaylineText = skipFirstPaylineText;
		_loop = loop;
		_firstAnimLoop = true;
		// Lets the done callbacks fire once for this call, even though the coroutine keeps
		// restarting.
		_resultsCallbackOneTimeTrigger = true;
		// The palette is only shuffled here, and each looped pass restarts at index 0, so the
		// lines repeat the same colors.
		ShuffleColors();
		StartCoroutine(ShowPaylineResultsCor(results, false, showAllWins));
	}

	private void ShowPaylineResult(PaylineResult result, PaylineAnimationState state, bool showMessage = true)
	{
		ShowPayline(new PaylineSymbolPositions(result), state);
		if (showMessage)
		{
			InformationMessages.instance.ShowPayline(result);
		}
	}

	private IEnumerator ShowPaylineResultsCor(List<PaylineResult> results, bool skipFirstPayline = false, bool showAllWins = true, bool playFirstSound = true)
	{
		if (results.Count == 0)
		{
			yield break;
		}
		bool firstItemFirstLoop = _firstAnimLoop;
		bool skippedFirstPayline = false;
		bool firstItem = true;
		bool playWinAccents = false;
		bool noFreeSpins = !SlotMachine.instance._model._isFreeSpinning;
		if (showAllWins && results.Count > 0 && noFreeSpins)
		{
			playWinAccents = true;
		}
		if (playWinAccents && playFirstSound && _firstAnimLoop && !firstItemFirstLoop)
		{
			bool winLineWhooshDefault = true;
			winLineWhooshDefault = false;
			bool playSound = (SlotMachine.instance.ShouldPlayWinLineWhooshSound != null) ? SlotMachine.instance.ShouldPlayWinLineWhooshSound() : winLineWhooshDefault;
			if (playSound)
			{
				AudioPlayer.instance.PlayRandomSoundEffect(AudioPlayer.instance._globalAudio._winLineWoosh);
			}
		}
		// A stop request is only noticed before the next result, not between pulses.
		foreach (PaylineResult result in results)
		{
			if (_stopAfterNextAnimFinishes)
			{
				yield break;
			}
			PaylineAnimationState state = new PaylineAnimationState();
			for (int i = 0; i < _NUM_PULSES; i++)
			{
				state._pulseNumber = i;
				// The first pulse of the first result in the first pass is flagged as the first
				// item. With _skipFirstPaylineText it is shown without its message, then replayed
				// with it after the loop.
				if (firstItemFirstLoop)
				{
					firstItemFirstLoop = false;
					state._firstLoop = _firstAnimLoop;
					state._firstItem = true;
					if (_skipFirstPaylineText)
					{
						skippedFirstPayline = true;
						ShowPaylineResult(result, state, false);
					}
					else
					{
						ShowPaylineResult(result, state);
					}
				}
				else
				{
					// On a pass that follows a skipped first line, one pulse of the first result
					// is dropped, along with its wait.
					if (firstItem && skipFirstPayline)
					{
						firstItem = false;
						continue;
					}
					state._firstLoop = _firstAnimLoop;
					state._firstItem = firstItemFirstLoop;
					ShowPaylineResult(result, state);
				}
				yield return new WaitForSeconds(SlotMachine._PAYLINE_ANIM_TIME);
			}
		}
		if (skippedFirstPayline)
		{
			for (int j = 0; j < _NUM_PULSES; j++)
			{
				PaylineAnimationState state = new PaylineAnimationState
				{
					_firstLoop = false,
					_firstItem = false,
					_pulseNumber = j
				};
				ShowPaylineResult(results[0], state);
				yield return new WaitForSeconds(SlotMachine._PAYLINE_ANIM_TIME);
			}
		}
		// Shows every result together, once per pulse, with a single wait per pulse.
		if (showAllWins)
		{
			for (int k = 0; k < _NUM_PULSES; k++)
			{
				foreach (PaylineResult result2 in results)
				{
					PaylineAnimationState state = new PaylineAnimationState
					{
						_firstLoop = false,
						_firstItem = false,
						_pulseNumber = k
					};
					ShowPaylineResult(result2, state);
				}
				yield return new WaitForSeconds(SlotMachine._PAYLINE_ANIM_TIME);
			}
		}
		if (_firstAnimLoop)
		{
			_firstAnimLoop = false;
		}
		if (_resultsCallbackOneTimeTrigger)
		{
			_resultsCallbackOneTimeTrigger = false;
			DoneShowingResultsCallback();
		}
		// A deactivated object does not restart. The new pass gets skippedFirstPayline, which is
		// only set on the first pass.
		if (_go.activeInHierarchy)
		{
			if (_stopAfterNextAnimFinishes)
			{
				yield break;
			}
			if (_loop)
			{
				RestartColors();
				StartCoroutine(ShowPaylineResultsCor(results, skippedFirstPayline, showAllWins));
			}
		}
		else
		{
			FC.Debug.Log("not looping because we are disabled");
		}
	}

	protected virtual void ShowInARowMatchPayline(PaylineSymbolPositions payline, bool firstLoop)
	{
	}

	protected virtual void ShowScatterMatchPayline(PaylineSymbolPositions payline)
	{
	}

	protected virtual void CreatePayline(PaylineSymbolPositions payline)
	{
	}

	public void HighlightSymbol(int reelId, int symbolId, int symbolHighlightCounter)
	{
		SlotReelSymbol symbolForPosition = SlotMachine.instance.GetSymbolForPosition(reelId, symbolId);
		instance.gameObject.SetActive(true);
		// Places the highlight at the symbol's world position with z forced to 0. Setup gets the
		// row index with 1 taken off.
		Vector3 position = symbolForPosition._t.position;
		position.z = 0f;
		_symbolHighlights[symbolHighlightCounter].gameObject.SetActive(true);
		_symbolHighlights[symbolHighlightCounter].Setup(position, reelId, symbolId - 1);
		SymbolHighlight._gotHighlightController = false;
		symbolForPosition.PlaySymbolAnim(_symbolHighlights[symbolHighlightCounter], new PaylineAnimationState());
	}

	private void ShowPayline(PaylineSymbolPositions payline, PaylineAnimationState state)
	{
		SymbolHighlight._gotHighlightController = false;
		int[] symbolPositions = payline._paylineResult._symbolPositions;
		int[] reelPositions = payline._paylineResult._reelPositions;
		switch (payline._paylineResult._match)
		{
		case PaylineResultMatchType.InARow:
			if (!SlotMachine.instance._themeConfig._use1024Paylines)
			{
				CreatePayline(payline);
				_targetColor = GetNextColor();
				ShowInARowMatchPayline(payline, state._firstItem);
			}
			else
			{
				_targetColor = GetNextColor();
			}
			// On the first pulse of the first pass each matched symbol gets a highlight, staggered
			// by 0.1 s per position, so the fifth starts after 0.4 s.
			if (state._firstLoop && state._firstItem)
			{
				for (int j = 0; j < symbolPositions.Length; j++)
				{
					SlotReelSymbol symbolForPosition2 = SlotMachine.instance.GetSymbolForPosition(reelPositions[j], symbolPositions[j] + 1);
					symbolForPosition2.PaylineHighlight((float)j * 0.1f);
				}
			}
			_isPaylineShown = true;
			break;
		// A scatter has no line, so the line is hidden and the target color is the last color made
		// fully transparent.
		case PaylineResultMatchType.Scatter:
			HidePayline();
			_targetColor = _lastColor;
			_targetColor.a = 0f;
			_isPaylineShown = false;
			_animatingVertChange = false;
			ShowScatterMatchPayline(payline);
			break;
		}
		int lastReelId = -1;
		if (!state._animateIcons || symbolPositions == null)
		{
			return;
		}
		// Outside 1024 mode only the first _count positions animate. Positions with their own
		// SymbolHighlight use it, and the rest share the first one, or none when the list is
		// empty.
		for (int i = 0; i < symbolPositions.Length; i++)
		{
			bool animate = false;
			bool allWays = false;
			if (SlotMachine.instance._themeConfig._use1024Paylines)
			{
				animate = true;
				allWays = true;
			}
			else if (payline._paylineResult._count > i)
			{
				animate = true;
			}
			if (i < _symbolHighlights.Count)
			{
				if (animate)
				{
					SlotReelSymbol symbolForIdx = payline.GetSymbolForIdx(i);
					symbolForIdx.PlaySymbolAnim(_symbolHighlights[i], state);
				}
			}
			else
			{
				if (!animate)
				{
					continue;
				}
				SlotReelSymbol symbolForIdx2 = payline.GetSymbolForIdx(i);
				// In 1024 mode a symbol attached to a tall symbol is skipped when the previous
				// such symbol was on the same reel, so each tall symbol plays once.
				if (allWays && symbolForIdx2._attachedTallSymbol != null)
				{
					if (symbolForIdx2._reelId == lastReelId)
					{
						animate = false;
					}
					else
					{
						lastReelId = symbolForIdx2._reelId;
					}
				}
				if (animate)
				{
					symbolForIdx2.PlaySymbolAnim((_symbolHighlights.Count <= 0) ? null : _symbolHighlights[0], state);
				}
			}
		}
	}

	public void Hide()
	{
		// Stopping all coroutines also ends a looping results pass, and clearing enabled turns off
		// the component as well as the object.
		SlotReelSymbol.StopAllAnimations();
		StopAllCoroutines();
		foreach (SymbolHighlight symbolHighlight in _symbolHighlights)
		{
			if (symbolHighlight != null)
			{
				symbolHighlight.Hide();
			}
		}
		_go.SetActive(false);
		enabled = false;
		HidePayline();
	}

	public void Show(bool turnPaylineOn)
	{
		_go.SetActive(true);
		enabled = true;
		if (turnPaylineOn)
		{
			ShowPayline();
		}
	}

	protected virtual void HidePayline()
	{
		if (SlotMachine.instance == null)
		{
			return;
		}
		// Returns early while the reels are not all created. Otherwise it moves each symbol sprite
		// back to its parent's origin.
		int numReels = SlotMachine.instance._model._numReels;
		if (SlotMachine.instance._reels.Count < numReels)
		{
			return;
		}
		for (int i = 0; i < numReels; i++)
		{
			int numSymbols = SlotMachine.instance._model._reels[i]._numSymbols;
			for (int j = 0; j < numSymbols; j++)
			{
				if (!(SlotMachine.instance._reels[i] != null) || SlotMachine.instance._reels[i]._symbolsList == null)
				{
					continue;
				}
				SlotReelSymbol slotReelSymbol = SlotMachine.instance._reels[i]._symbolsList[j];
				slotReelSymbol._sprite.transform.localPosition = Vector3.zero;
			}
		}
	}

	protected virtual void ShowPayline()
	{
	}

	protected virtual void CreateHighlight()
	{
	}

	private void OnDestroy()
	{
		if (_symbolHighlightMat != null)
		{
			UnityEngine.Object.Destroy(_symbolHighlightMat);
			_symbolHighlightMat = null;
		}
	}

	public void SetZ()
	{
		SetZ(_originalZ);
	}

	public void SetZ(float z)
	{
		Vector3 localPosition = _t.localPosition;
		localPosition.z = z;
		_t.localPosition = localPosition;
	}

	public virtual void SetupSymbolHighlightSprites()
	{
	}

	public void StopAfterNextAnimFinishes()
	{
		// Checked before each result and after each pass, so the current pulse and its wait still
		// finish.
		_stopAfterNextAnimFinishes = true;
	}

	public float GetPaylineChangeAnimationTime()
	{
		return _PAYLINE_CHANGE_ANIMATION_TIME;
	}
}
