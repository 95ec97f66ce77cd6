/*
 * Base window for bonus mini-games. It opens through the full-screen window system with a
 * horizontal scale-in and plays bonus music. On EndGame it pays out the winnings, shows a
 * congratulations dialog or banner, records the play and closes. Start waits until the UI has
 * loaded and no full-screen window state is active, loading the slot machine with the first theme
 * while waiting. HideWindow scales the window away, then invokes _closeCb once and destroys the
 * object; Hide only calls the overridable Advance.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using DG.Tweening;

public class MiniGameBase : MonoBehaviour, iWindow
{
	public FCMusicClip _music;
	public Vector3 _bonusObjectCoinPosition;
	public TripleTextBox _bonusObjectCoinPrefab;

	public bool _showCongratsDialog = true;
	public bool _fadeBackground = true;
	
	public bool _shown = false;
	public bool _done = false;

	public Transform _t;
	public AnimationCurve _flyinCurve;

	public TextBoxProxy _totalCoinsText;
	private Transform _totalCoinsTextT;
	public CreditBalance _totalCoinsCreditBalance;
	public double _totalWinnings;

	public Vector3 _totalCoinsPosition;
	public AnimationCurve _coinFlyCurve;

	public TreasurePrize _genericCoinPrize;

	public tk2dSprite _topBarCoin;

	public string _name;

	public string _customCongratsDialogText = string.Empty;
	public tk2dSprite _customCongratsDialogArt;

	// This makes the summary screen go straight to big text banner
	public bool _showBigTextBanner = false;

	protected bool _delayedStart = false;

	public static event Action<int> _onBonusGamesPlayedIncremented;
	/// <summary>
	/// Subscribes the callback when removeCallback is false and unsubscribes it when true.
	/// </summary>
	public static void AddOnBonusGamesPlayedCb(Action<int> cb, bool removeCallback = false)
	{
		if (removeCallback)
			_onBonusGamesPlayedIncremented -= cb;
		else
			_onBonusGamesPlayedIncremented += cb;
	}

	public bool _showing = false;

	protected TrackingEventType _miniGameType;
	protected double _trackingVal1;
	protected double _trackingVal2;

	public System.Action _closeCb = null;

	[HideInInspector]
	public bool _endingGame = false;
	
	#region Monobehaviour
	protected virtual void Awake()
	{
		FC.Debug.Log("MiniGameBase: Awake");
		
		_t = transform;

		if (_totalCoinsText != null)
		{
			_totalCoinsTextT = _totalCoinsText.transform;
			_totalCoinsPosition = _totalCoinsTextT.position;
		}

		// _showing stays true until the open tween ends in AfterShow.
		_showing = true;

		_shown = false;
		_done = false;
		
		_delayedStart = false;

		SliderOutOfBoosts.HideAllSliders(true);
	}

	public bool Shown()
	{
		return _shown;
	}
	protected virtual void Start()
	{
		// Deferral happens one round at a time: DelayedStart clears the flag before calling Start
		// again, which defers again if the condition still holds.
		if (!_delayedStart && (UiManager.instance._state == UiState.FullScreenWindow || !UiManager.instance._loaded))
		{
			_delayedStart = true;
			StartCoroutine(DelayedStart());
			return;
		}

		FC.Debug.Log("MiniGameBase: Start");
		if (CongratsScreen.instance != null)
		{
			_flyinCurve = CongratsScreen.instance._flyInCurve;	
		}
		else
		{
			FC.Debug.LogError("Congrats screen does not exist!");
		}
		
		FullScreenWindow.WindowIsShowing(this, _fadeBackground);
		
		_shown = true;

		_showing = true;
		
		MusicController.instance.PlayBonusMusic(_music, 0f);
		
		if (_totalCoinsCreditBalance != null)
		{
			_totalCoinsCreditBalance._uiUpdateTime = 0.1f;
			_totalCoinsCreditBalance.Reset();
		}

		_totalWinnings = 0;
		
		StartCoroutine(StartCor());
	}

	private IEnumerator StartCor()
	{
		// The window is kept off screen for one frame. It is then placed at x 512 and half the
		// screen height with zero x scale before scaling open over 0.5 s.
		_t.position = new Vector3(9999, 9999, _t.position.z);
		yield return 1;
		
		AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._menuSlideOpenIn);
		
		_t.localScale = new Vector3(0, 1, 1);
		_t.position = new Vector3(512, FlexibleUICamera.height * 0.5f, _t.position.z);
		
		DOTween.To(() => _t.localScale, value => _t.localScale = value, new Vector3(1, 1, 1), 0.5f).OnComplete(AfterShow);
	}

	protected virtual void AfterShow()
	{		
		_showing = false;
	}

	private IEnumerator DelayedStart()
	{
		while (!UiManager.instance._loaded)
		{
			yield return 1;
		}

		UiManager.instance.HideLobbyAndLoadSlotMachine(GameSettings.instance._themes[0], true);
		yield return new WaitForSeconds(0.5f);

		_delayedStart = false;
		
		Start();
	}
	
	/// <summary>
	/// The base version does nothing; subclasses override it to step through or close their game,
	/// and Hide, HideImmediately and HideOrHideImmediately all reach it.
	/// </summary>
	protected virtual bool Advance()
	{
		return true;
	}

	public void Hide()
	{
		if (!_shown)
			return;

		Advance();
	}
	
	public void HideImmediately()
	{
		Hide();
	}

	public void HideOrHideImmediately(bool runPendingActions = true) { HideImmediately(); }

	public void HideWindow()
	{
        if (!_shown)
			return;

		_shown = false;
		
		// Colliders are removed so the window takes no more input while it scales closed over 0.25
		// s.
		Collider[] colliders = GetComponentsInChildren<Collider>();
		foreach (Collider collider in colliders)
		{
			Destroy(collider);
		}
		
		FullScreenWindow.WindowIsHiding(this);

		AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._menuSlideClosedOut);
        FC.Debug.Log("MiniGameBase: HideWindow: running hide tween");
		DOTween.To(() => _t.localScale, value => _t.localScale = value, new Vector3(0, 1, 1), 0.25f).OnComplete(OnScaledDownComplete);

	}

	void OnScaledDownComplete()
	{
		FC.Debug.Log("MiniGameBase: done hiding. Destroying it now. _done=" + _done);
		
		// _done makes the close callback and the destruction happen once, even if this runs again.
		if (_done)
			return;
		
		if (_closeCb != null)
		{
			FC.Debug.Log("MiniGameBase: running _closeCb");
			_closeCb.Invoke();
		}
		
		_done = true;
		FullScreenWindow.WindowIsHidden(this);
		Destroy(gameObject);
	}
	
	public virtual void SetBlackStatus(bool status)
	{
		if (status)
			UiManager.instance.SetBlackStatus(true, true, 1, 0, 0.8f);
		else
			UiManager.instance.SetBlackStatus(false, true, 1, 0, 0.8f);
	}
	
	/// <summary>
	/// Fixed answers to the window system: no top bar and no closing by clicking the black
	/// backdrop, while IsBlackEnabled reports the backdrop as enabled.
	/// </summary>
	public bool StillShowTopBar()
	{
		return false;
	}
	
	public bool CanCloseFromBlackClick()
	{
		return false;
	}

	protected IEnumerator EndGame(float delay, bool addCoinsToBank = true, System.Action afterDelayCb = null)
	{
		// Runs once per window: later calls end at once because _endingGame is set before the
		// first yield, so a caller starting it every frame gets only one run.
		if (_endingGame)
			yield break;

		// Global physics and frame-time settings are set to fixed values as the game ends.
		Physics.bounceThreshold = 2f;
		Physics.sleepThreshold = 0.15f;
		Physics.solverIterationCount = 6;
		Physics.gravity = new Vector3(0f, -9.81f, 0f);
		Time.maximumDeltaTime = 0.3333333f;

		_endingGame = true;

		// Winnings tracked in _totalWinnings are used when positive; otherwise the amount shown by
		// the credit balance is paid.
		double amount = _totalWinnings > 0 ? _totalWinnings : _totalCoinsCreditBalance.GetCredits();
		_genericCoinPrize.SetQuantity((double)amount, addCoinsToBank);
		
		if (delay > 0)
		{
			yield return new WaitForSeconds(delay);
		}
		
		if (afterDelayCb != null)
		{
			afterDelayCb();
		}

		// During free spins outside a tournament, the prize is also added here to the free-spin
		// payout and to the player's credits.
		if (SlotMachine.instance._model._isFreeSpinning && !TournamentDataManager.instance.InTournament())
		{
			SlotMachine.instance._model._freeSpinPayout += _genericCoinPrize._quantity;
			Brain.instance._credits.AddCredits(_genericCoinPrize._quantity, false, CreditBalanceModel.Giver.Normal);
		}
		_genericCoinPrize._type = TreasurePrizeType.CoinVariableAmount;
		
		SlotMachine.instance._bonusGameWinnings = _genericCoinPrize._quantity;

		if (SlotMachine.instance.OnEndMinigame != null)
			SlotMachine.instance.OnEndMinigame(this, _genericCoinPrize);
		
		if (_showCongratsDialog)
		{
			if (_showBigTextBanner)
			{
				// On the banner path the payout is rounded to a whole number. Each frame while the
				// banner blocks flow, the coin spew loop is stopped if the banner was interrupted.
				// The prize is given and the window closed only afterwards.
				SpinResultSummary summary = new SpinResultSummary();
				summary._totalPayout = Math.Round(_genericCoinPrize._quantity);
				BigWinText bigWinBanner = BigWinText.instance;
				bigWinBanner.ShowFreeSpinsSummary(summary);
				while (bigWinBanner._isBlockingFlow)
				{
					if (bigWinBanner._interrupted)
					{
						SpewManager.instance.StopCoinsLoop();
					}
					yield return 1;
					
				}
				_genericCoinPrize.GivePrize(null, SyncType.ModelView);
				CongratsScreenBeforeCloseCb();
			}
			else
			{
				CongratsScreen.instance._showTime = 0.2f;
				
				List<TreasurePrize> prizes = new List<TreasurePrize>();
				prizes.Add(_genericCoinPrize);
				// Custom art, when set, is copied onto the congratulations dialog background along
				// with the custom text; otherwise that background is hidden.
				if(_customCongratsDialogArt != null)
				{
					Utils.CopyStyleSprite(_customCongratsDialogArt, CongratsScreen.instance._customDialogBg, false);
					CongratsScreen.instance._customDialogBg.gameObject.SetActive(true);
					CongratsScreen.instance._useCustomDialogBg = true;
					if(CongratsScreen.instance._customDialogText != null)
						CongratsScreen.instance._customDialogText.text = _customCongratsDialogText;
				}
				else
				{
					CongratsScreen.instance._customDialogBg.gameObject.SetActive(false);
				}
				CongratsScreen.instance.Show(prizes, null, null, CongratsScreenBeforeCloseCb, null, null, 0.1f, false, true, true, true, _totalCoinsTextT);
			}
		}
		else
		{
			HideWindow();
		}

		// The played-games count is raised before the model is told, so the model receives the new
		// count.
		DataPersister.instance._data.bonusGamesPlayed++;

		Brain.instance._slotMachineModel.OnBonusGamePlayed(DataPersister.instance._data.bonusGamesPlayed);
		
		SlotMachine.instance._spinTracking.AddFeatureWin(new TrackingEvent(TrackingEventCategory.play, TrackingEventType.feature_win) {
			feature = _miniGameType,
			val     = _trackingVal1,
			val2    = _trackingVal2,
			coin_source = (ulong)_genericCoinPrize._quantity
		});
		
		FC.Debug.Log("_genericCoinPrize._quantity = " + _genericCoinPrize._quantity);
		// On the dialog path _showTime is 0.2, so this waits 0.05 s before the total coins text is
		// moved 130 units along x. It then waits 0.75 s more before _showTime goes back to 1.
		yield return new WaitForSeconds(CongratsScreen.instance._showTime - 0.15f);

		if (_totalCoinsTextT != null) {
			CongratsScreen.instance.MoveAmount(_totalCoinsTextT, new Vector3(130, 0, 0), 0f);
		}
		
		yield return new WaitForSeconds(0.75f);

		CongratsScreen.instance._showTime = 1f;
	}

	void CongratsScreenBeforeCloseCb()
	{
		MusicController.instance.PlaySavedMusic();
		HideWindow();
	}

	#endregion Monobehaviour
	/// <summary>
	/// Only logs an error; the callback is not stored.
	/// </summary>
	public void AddOnCloseCallback(Action cb)
	{
		FC.Debug.LogError("AddOnCloseCallback: not supported");
	}
	
	public bool IsBlackEnabled()
	{
		return true;
	}

	public void LostFocus()
	{}
	
	public void GainedFocus()
	{}
}
