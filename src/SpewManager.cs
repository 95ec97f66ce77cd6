/*
 * Animates pooled coin, star and tournament-symbol objects flying from a start point to a target,
 * crediting a balance, experience or points as each one lands, and runs a level-up jackpot
 * sequence as a full-screen window. The spew coroutines only pace the launches and start one
 * MoveCoin coroutine per object. MoveCoin takes the object from the back of one of three
 * linked-list pools and returns it to the front when the flight ends. The counters _spewing and
 * _spewingStars mark spews still launching, and Advance, ActivateJackpotModeCor and
 * DisableGameObjectCor wait on or check them. A separate looping coin effect runs on HOTween
 * tweens, stopped by a timer in Update, which also fades or sets the volume of the shared coin
 * loop audio source.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using UnityEngine;
using Object = UnityEngine.Object;

public class SpewManager : MonoBehaviour, iWindow
{
	[HideInInspector] public bool _speedUpPrize;
	/// <summary>
	/// Raised by SpewFakeCoinsCor before its launch loop and lowered after it. The last coin's
	/// callback plays the end sound only when this is zero.
	/// </summary>
	[HideInInspector] public int _spewing;
	/// <summary>
	/// Raised and lowered by SpewFakeStarsCor around its launch loop.
	/// </summary>
	[HideInInspector] public int _spewingStars;
	/// <summary>
	/// Read by DisableGameObjectCor together with the other two counters.
	/// </summary>
	[HideInInspector] public int _spewingJackpot;
	[HideInInspector] public bool _inJackpotMode;
	[HideInInspector] public bool _jackpotModeClicked;

	/// <summary>
	/// Stored by ActivateJackpotModeCor and called once by OnPrizeGive, which then clears it.
	/// </summary>
	private Action _onJackpotPrizeGiven;
	/// <summary>
	/// Launch interval for a small spew. SpewFakeCoinsCor lerps to the next value by numCoins /
	/// _coins.Length. With 40 pooled coins and 20 launched, the interval is 0.065 s.
	/// </summary>
	public float _coinSpewTimeMinCoins = 0.1f;
	public float _coinSpewTimeMaxCoins = 0.03f;
	public GameObject _coinPrefab;
	/// <summary>
	/// Coin pool. SpewCoinsLoop indexes the first 10 entries directly, so it needs at least that
	/// many.
	/// </summary>
	public TreasureCoin[] _coins;
	public GameObject[] _starsPrefab;
	public TreasureCoin[] _stars;
	public GameObject _tournamentSymbolPrefab;
	public TreasureCoin[] _tournamentSymbols;
	public Transform _coinParent;
	/// <summary>
	/// _upRotateCurve is MoveCoin's default shape for the sideways arc. _upRotateCurveEarly is used
	/// by the coin spews. _prizeMoveCurve maps flight time to progress along the straight line.
	/// </summary>
	public AnimationCurve _upRotateCurve, _upRotateCurveEarly, _upRotateCurveLate, _debugRotateCurve, _prizeMoveCurve;
	/// <summary>
	/// Divisor in MoveCoin's flight-time formula.
	/// </summary>
	public float _coinSpewMovementSpeed = 1200;
	private LevelUpAnimationNew _levelUpAnimation;

	public CoinHitAnimation _coinHitFxPrefab;
	public CoinHitAnimation _coinHitFxPrefabTablet;

	/// <summary>
	/// Set by StopCoinsLoop. Each loop tween checks it at the end of a cycle to retire its coin,
	/// and it also blocks the loop sound from restarting.
	/// </summary>
	private bool _stopCoinsLoop;
	/// <summary>
	/// The coin that most recently finished a cycle before the stop. When this coin retires, the
	/// end sound plays and the loop audio is asked to stop.
	/// </summary>
	private TreasureCoin _coinLoopLastCoin;
	private float _coinsLoopAnimationTimeElapsed;
	private float _coinsLoopAnimationTime = 1;
	/// <summary>
	/// A request handled in Update. It stays set until a playing source is seen and faded.
	/// </summary>
	private bool _stopCoinsLoopAudio;
	/// <summary>
	/// Filled in by the loop sound's start callback, so Update can set its volume or fade it.
	/// </summary>
	private AudioSource _coinsLoopAudioSource;

	public ExpManager _xpView { get; private set; }
	public bool _coinsLoopRunning { get; private set; }

	private CoinHitAnimation _coinHitFx;

	/// <summary>
	/// Pairs a loop coin with its looping tweener and a flag, so the coin is retired only once.
	/// </summary>
	private class AnimatedCoin
	{
		public TreasureCoin _coin;
		public bool _isAnimated;
		public Tweener _tweener;

		public AnimatedCoin(TreasureCoin tr)
		{
			_coin = tr;
			_isAnimated = false;
		}
	}

	private List<AnimatedCoin> _animatedCoins = new List<AnimatedCoin>();

	public static SpewManager instance;

	/// <summary>
	/// MoveCoin takes from Last and returns to First, so a coin that has just landed is the last
	/// one reused.
	/// </summary>
	private LinkedList<TreasureCoin> _coinQueue = new LinkedList<TreasureCoin>();
	private LinkedList<TreasureCoin> _starQueue = new LinkedList<TreasureCoin>();
	private LinkedList<TreasureCoin> _tournamentSymbolQueue = new LinkedList<TreasureCoin>();

	[HideInInspector] public float _diceFaceSize = -8.5f;

	/// <summary>
	/// One count per tournament symbol from launch until after its points are applied in MoveCoin.
	/// </summary>
	private int _tournamentPointsFlying;

	private AudioSource _starsAudioSource;

	private bool _currentFromSpin;
	private bool _shown;

	/// <summary>
	/// Advance completes any unfinished entries and then empties the list.
	/// </summary>
	private List<Holoville.HOTween.Tweener> _tweenersToAdvance = new List<Holoville.HOTween.Tweener>();

	private event Action _onClose;

	public float _coinHitVolume { get; set; }

	private void Awake()
	{
		instance = this;
		_xpView = ExpManager.instance;
		_coinsLoopRunning = false;

		// Adding each coin to the front leaves _coins[0] at the back, so MoveCoin hands out coins
		// in array order. The stars are shuffled first, so their order is random.
		foreach (TreasureCoin t in _coins)
		{
			_coinQueue.AddFirst(t);
		}

		HelperMethods.Shuffle(_stars);
		foreach (var t in _stars)
		{
			_starQueue.AddFirst(t);
		}

		foreach (var t in _tournamentSymbols)
		{
			_tournamentSymbolQueue.AddFirst(t);
		}

		// A widescreen layout picks _coinHitFxPrefab; other layouts pick the tablet prefab. The
		// instance is parented at the top bar's hit position.
		var prefab = (Brain._widescreen)
			? _coinHitFxPrefab
			: _coinHitFxPrefabTablet;
		_coinHitFx = (CoinHitAnimation)Instantiate(prefab);

		if (_coinHitFx != null)
		{
			_coinHitFx._t.parent = LobbyTopBar.instance._coinHitFxPos;
			_coinHitFx._t.localPosition = Vector3.zero;
		}
	}

	private void OnEnable()
	{
		instance = this;
		// Clearing the flag makes MoveCoin wait its extra frame again after a landing.
		_wantsToDisable = false;
	}

	public void AddOnCloseCallback(Action cb)
	{
		_onClose += cb;
	}

	private void Update()
	{
		// Times the loop effect and stops it once animationTime has passed.
		if (_coinsLoopRunning)
		{
			_coinsLoopAnimationTimeElapsed += Time.deltaTime;
			if (_coinsLoopAnimationTimeElapsed >= _coinsLoopAnimationTime)
			{
				StopCoinsLoop();
			}
		}

		if (_stopCoinsLoopAudio)
		{
			// A stop request is only consumed once a playing source exists. Until then the flag
			// stays set.
			if (_coinsLoopAudioSource != null && _coinsLoopAudioSource.isPlaying)
			{
				AudioPlayer.instance.FadeAudioSource(_coinsLoopAudioSource, 0);
				_coinsLoopAudioSource = null;
				_stopCoinsLoopAudio = false;
			}
		}
		else
		{
			// While not stopping, the loop sound follows _coinHitVolume every frame.
			if (_coinsLoopAudioSource != null && _coinsLoopAudioSource.isPlaying)
			{
				_coinsLoopAudioSource.volume = _coinHitVolume;
			}
		}
	}

	/// <summary>
	/// When set, MoveCoin skips its one-frame wait after a landing.
	/// </summary>
	private bool _wantsToDisable;

	/// <summary>
	/// Sets the disable flag, waits one frame (Unity treats a plain object yield as a frame wait),
	/// then calls Advance.
	/// </summary>
	private IEnumerator WantsToDisableCor()
	{
		_wantsToDisable = true;
		yield return 1;
		Advance();
	}

	/// <summary>
	/// Does nothing while coins or stars are still launching. Otherwise it finishes pending
	/// tweeners, sets the speed-up flag and, in jackpot mode, records the click.
	/// </summary>
	public void Advance()
	{
		if (_spewing > 0 || _spewingStars > 0)
		{
			return;
		}

		foreach (var t in _tweenersToAdvance)
		{
			if (t != null && !t.destroyed && !t.isComplete)
			{
				t.Complete();
			}
		}

		_tweenersToAdvance.Clear();

		_speedUpPrize = true;

		if (_inJackpotMode)
		{
			_jackpotModeClicked = true;
		}
	}

	/// <summary>
	/// The iWindow hide calls all route to Advance. HideOrHideImmediately ignores its argument.
	/// </summary>
	public void HideImmediately()
	{
		Hide();
	}

	public void HideOrHideImmediately(bool runPendingActions = true) { HideImmediately(); }

	public void Hide()
	{
		Advance();
	}

	private void OnPrizeGive()
	{
		if (_onJackpotPrizeGiven != null)
		{
			_onJackpotPrizeGiven();
			_onJackpotPrizeGiven = null;
		}
	}

	/// <summary>
	/// The count is round(amount × pool size), at least 5, and at most 7 on slow devices. With 40
	/// pooled coins, amount 0.3 gives 12, or 7 on a slow device. Amount 0.05 gives 2, which is
	/// raised to 5.
	/// </summary>
	public void SpewFakeCoins(double coinsToAddToBank, float amount, Transform startTransform, Vector3 startPosMod, CreditBalance creditBalance, float speedMod = 1, bool allCoinsAtOnce = false, Action onCoinSpewDone = null, CoinSpewType spewType = CoinSpewType.Normal, Action<double> onCoinHit = null, bool playSounds = true)
	{
		amount = Mathf.Clamp01(amount);
		int numCoins = Mathf.RoundToInt(amount * _coins.Length);

		numCoins = Mathf.Max(5, numCoins);

		if (Brain._slowDevice)
		{
			numCoins = Mathf.Min(7, numCoins);
		}

		if (startTransform == null)
		{
			// A null start falls back to _coinParent.
			startTransform = _coinParent;
		}

		StartCoroutine(SpewFakeCoinsCor(numCoins, startTransform, startPosMod, creditBalance._coinTarget, speedMod, allCoinsAtOnce, true, spewType, onCoinSpewDone, coinsToAddToBank, onCoinHit, creditBalance, playSounds));
	}

	/// <summary>
	/// Ten coins are put on looping 1-second curved tweens, staggered 0.1 s apart. Each curve
	/// passes a point 60% of the way to the target, shifted 120 on x. Update calls StopCoinsLoop
	/// after animationTime, and each coin then disappears at the end of its current cycle. A second
	/// call while running only logs an error.
	/// </summary>
	public void SpewCoinsLoop(float animationTime, Transform startTransform, Vector3 startPosMod, CreditBalance creditBalance, bool playSounds = true, Action onCoinSpewDone = null)
	{
		if (_coinsLoopRunning)
		{
			FC.Debug.LogError("COINS LOOP ALREADY RUNNING!");
			return;
		}

		Vector3 startPosition = startTransform.position + startPosMod;

		Vector3 endPos = creditBalance._coinTarget.position;
		// A target z below -1200 is raised to -1200.
		endPos.z = Mathf.Max(endPos.z, -1200);

		int numCoins = 10;
		float totalTime = 1.0f;
		float coinDelay = totalTime / numCoins;
		Vector3 middlePosition = Vector3.Lerp(startPosition, endPos, 0.6f) + new Vector3(120, 0, 0);
		Vector3[] curvePath = new[] { startPosition, middlePosition, endPos };

		// Kills tweens left from an earlier loop before the coins are reused.
		foreach(AnimatedCoin anim in _animatedCoins)
		{
			if(anim._tweener != null)
			{
				anim._tweener.Kill();
			}
		}
		_animatedCoins.Clear();

		_coinsLoopRunning = true;
		_stopCoinsLoop = false;
		_coinsLoopAnimationTimeElapsed = 0;
		_coinsLoopAnimationTime = animationTime;

		_stopCoinsLoopAudio = false;

		bool playSoundsDuringFreeSpins = false;

		if (playSounds)
		{
			if (playSoundsDuringFreeSpins || !SlotMachine.instance._model._isFreeSpinning)
			{
				// The start sound plays first. When it finishes, the loop sound starts only if
				// nothing has stopped the loop and no loop source is set yet.
				Action<AudioSource> loopStartCb = delegate(AudioSource src)
				{
					_coinsLoopAudioSource = src;
				};
				Action<AudioSource> finishCb = delegate(AudioSource src)
				{
					if (!_stopCoinsLoop && !_stopCoinsLoopAudio && _coinsLoopAudioSource == null)
					{
						AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._coinAccentLoop, 0, 1.0f, loopStartCb);
					}
				};
				AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._coinAccentStart, 0, 1, null, finishCb);
			}
		}

		for (int i = 0; i < numCoins; i++)
		{
			var anim = new AnimatedCoin(_coins[i]);
			_animatedCoins.Add(anim);

			HelperMethods.ChangeLayer(anim._coin.gameObject, LayerMask.NameToLayer("Treasure"), false);
			anim._coin._topT.position = startPosition;
			anim._isAnimated = true;

			// Coin i starts after 0.1 × i s. Loops(-1) restarts the coin forever until its
			// OnStepComplete kills the tween.
			Holoville.HOTween.TweenParms tweenParams = new Holoville.HOTween.TweenParms()
				.Prop("position", new Holoville.HOTween.Plugins.PlugVector3Path(curvePath, Holoville.HOTween.PathType.Curved))
				.Delay(coinDelay * i)
				.Loops(-1, Holoville.HOTween.LoopType.Restart)
				.OnStart(delegate()
				{
					anim._coin.gameObject.SetActive(true);
				})
				.OnStepComplete(delegate()
				{
					// Runs at the end of every cycle: after a stop it retires the coin, otherwise
					// it records the coin as the latest. The hit effect plays in both cases.
					if (_stopCoinsLoop)
					{
						if (anim._isAnimated)
						{
							anim._isAnimated = false;
							if(anim._tweener != null)
							{
								anim._tweener.Kill();
								anim._tweener = null;
							}

							anim._coin.gameObject.SetActive(false);

							// Only the coin that finished last before the stop ends the audio.
							if (anim._coin == _coinLoopLastCoin)
							{
								if (playSounds)
								{
									if (playSoundsDuringFreeSpins || !SlotMachine.instance._model._isFreeSpinning)
									{
										AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._coinAccentEnd);
									}
								}
								_stopCoinsLoopAudio = true;
							}
						}
					}
					else
					{
						_coinLoopLastCoin = anim._coin;
					}

					StartCoroutine(PlayCoinHitFxCor(0, endPos, 2));
				});

			anim._tweener = Holoville.HOTween.HOTween.To(anim._coin._topT, totalTime, tweenParams);
		}
	}

	/// <summary>
	/// Tweens are not killed here. Coins finish their current cycle first.
	/// </summary>
	public void StopCoinsLoop()
	{
		_stopCoinsLoop = true;
		_coinsLoopRunning = false;
	}

	public bool TournamentPointsFlying()
	{
		return _tournamentPointsFlying > 0;
	}

	/// <summary>
	/// The symbol count is sized from _coins.Length, not the symbol pool, using the same
	/// round-and-minimum-5 rule. AddPointsToView becomes the callback only when neither a balance
	/// nor a callback is given.
	/// </summary>
	public void SpewTournamentPoints(double points, float amount, Transform start, Transform end = null, Action<double> onHitCb = null, CreditBalance creditBalance = null, float delay = 0)
	{
		amount = Mathf.Clamp01(amount);
		int numTournamentSymbols = Mathf.RoundToInt(amount * _coins.Length);
		numTournamentSymbols = Mathf.Max(5, numTournamentSymbols);

		if (creditBalance == null && onHitCb == null && TournamentDataManager.instance != null)
		{
			onHitCb = TournamentDataManager.instance.AddPointsToView;
		}

		StartCoroutine(SpewTournamentPointsCor(TreasureCoin.Type.Tournament, points, numTournamentSymbols, start, end, onHitCb, creditBalance, delay));
	}

	/// <summary>
	/// Waits for a free symbol and finds the target from the tournament UI if none is given. The
	/// first symbol carries all the points and the rest carry 0, so only the first one credits or
	/// calls back.
	/// </summary>
	private IEnumerator SpewTournamentPointsCor(TreasureCoin.Type type, double points, float amount, Transform start, Transform end, Action<double> onHitCb, CreditBalance creditBalance = null, float delay = 0)
	{
		if (delay > 0)
		{
			yield return new WaitForSeconds(delay);
		}

		var queue = _tournamentSymbolQueue;

		while (queue.Count <= 0)
		{
			yield return 1;
		}

		if (end == null)
		{
			if (TournamentGameUiFCE.instance != null)
			{
				end = TournamentGameUiFCE.instance.GetPointsHitTransform();
			}
		}

		if (end == null || start == null)
		{
			FC.Debug.LogError("NULL START OR END POSITION IN SPEWTOURNAMENTPOINTSCOR");
			yield break;
		}

		Vector3 endPosition = end.position;

		// The interval is 0.2 / count, so launching takes about 0.2 s in total: 10 symbols are
		// spaced 0.02 s apart.
		float starSpewTime = 0.2f / amount;

		float onHitCbDelay = -0.1f;
		for (int i = 0; i < amount; i++)
		{
			// With the pool empty, the iteration is skipped without waiting. A started coroutine
			// runs to its first yield, so MoveCoin takes its symbol at once.
			if (queue.Count > 0)
			{
				double starXp = 0;
				if (i == 0)
				{
					starXp = points;
				}

				var startPosition = start.position;
				StartCoroutine(MoveCoin(startPosition, endPosition, false, 0.3f, null, 70, 250, type, null, onHitCbDelay, end, starXp, onHitCb, creditBalance));

				yield return new WaitForSeconds(starSpewTime);

				// Stops launching if either transform was destroyed during the wait.
				if (end == null || start == null)
				{
					break;
				}
			}
		}
	}

	public void SpewFakeStars(float starAmount, Transform startT, Transform endT, Action onFirstHitCB, Action onLastHitCB, FlowControl flowControl, bool fromBonusXpMsg, double totalXp, bool noCurve, float minUp = 70, float maxUp = 250, bool fromSpin = false, float zOffsetStart = 0, float zOffsetEnd = 0)
	{
		// starAmount 0.5 gives 4 stars and 2 gives 16. On a slow device, 16 becomes 5 after
		// dividing by 3 and clamping to 2..7.
		int numTowers = Mathf.RoundToInt(Mathf.Max(3, starAmount * 8.0f));

		if (Brain._slowDevice)
		{
			numTowers = numTowers / 3;
			numTowers = Mathf.Min(7, Mathf.Max(2, numTowers));
		}

		StartCoroutine(SpewFakeStarsCor(numTowers, startT, endT, onFirstHitCB, onLastHitCB, flowControl, fromBonusXpMsg, totalXp, noCurve, minUp, maxUp, fromSpin, zOffsetStart, zOffsetEnd));
	}

	private IEnumerator SpewFakeStarsCor(int numStars, Transform startTransform, Transform endTransform, Action onFirstHitCallback, Action onLastHitCallback, FlowControl flowControl, bool fromBonusXpMsg, double totalXp, bool noCurve, float minUp, float maxUp, bool fromSpin, float zOffsetStart = 0, float zOffsetEnd = 0)
	{
		while (_starQueue.Count <= 0)
		{
			yield return 1;
		}

		Vector3 endPosition = endTransform.position;

		_spewingStars++;

		// Each star gets an equal share of the 0.2 s launch time.
		float starSpewTime = 0.2f / numStars;

		// The first star carries onFirstHitCallback plus OnStarsStart. onHitCb is cleared after
		// every launch, so only the first and last stars call back.
		Action onHitCb = onFirstHitCallback;
		onHitCb += OnStarsStart;
		_currentFromSpin = fromSpin;

		const float delay = 0.1f;

		float onHitCbDelay = -0.1f;

		// At least two stars keep the first and last callbacks on separate stars.
		if(numStars <= 1)
		{
			numStars = 2;
			FC.Debug.Log("ERROR!! ######### min stars is 2.");
		}

		double xpAdded = 0;
		// Each star gets the rounded average, capped at what remains, and the last star gets the
		// remainder. 100 XP over 3 stars gives 33, 33 and 34.
		double averageXpPerStar = Math.Round(totalXp / numStars);
		for (int i = 0; i < numStars; i++)
		{
			// A disabled flowControl jumps straight to the last star after the first, which then
			// carries all the remaining XP.
			if (flowControl != null && !flowControl._enabled && i > 0)
			{
				i = (numStars - 1);
			}

			if (startTransform != null && _starQueue.Count > 0)
			{
				double starXp = averageXpPerStar;
				if (i == (numStars - 1))
				{
					onHitCb = onLastHitCallback;
					onHitCb += OnStarsEnd;
					// Other stars fire their callback 0.1 s before landing; the last star fires
					// 0.1 s after.
					onHitCbDelay = delay;
					starXp = totalXp - xpAdded;
				}
				else if (xpAdded + averageXpPerStar > totalXp)
				{
					starXp = totalXp - xpAdded;
				}

				Vector3 startPosition = startTransform.position;

				if(fromBonusXpMsg)
				{
					// A random offset is applied in the big-text camera's space. The point is
					// converted to screen space and then into world space for the UI camera, with
					// z replaced by the distance from the camera each time.
					startPosition += (startTransform.up * UnityEngine.Random.Range(200f, 400f));			
					startPosition += (startTransform.right * UnityEngine.Random.Range(-800f, 1000f));
					startPosition += (startTransform.forward) * zOffsetStart;

					startPosition.z = Mathf.Abs(BigWinText.instance._bigTextCamera.transform.position.z - startPosition.z);

					startPosition = BigWinText.instance._bigTextCamera.WorldToScreenPoint(startPosition);

					startPosition.z = Mathf.Abs(BigWinText.instance._bigTextCamera.transform.position.z - startPosition.z);

					startPosition = UiManager.instance._cameraUi.ScreenToWorldPoint(startPosition);
				}

				xpAdded += starXp;
				StartCoroutine(MoveCoin(startPosition, endPosition + (endTransform.forward * zOffsetEnd), false, 0.3f, null, minUp, maxUp, TreasureCoin.Type.Star, onHitCb, onHitCbDelay, endTransform, starXp, null, null, noCurve));
				onHitCb = null;
				yield return new WaitForSeconds(starSpewTime);
			}
		}

		// XP from stars that were skipped (empty pool or null start) goes straight to the view.
		if (xpAdded < totalXp)
		{
			double toAdd = totalXp - xpAdded;
			_xpView.AddExperienceToView(toAdd);
		}

		_spewingStars--;
	}

	/// <summary>
	/// Plays at most one star sound at a time, never for spin stars, and only in the editor state
	/// or when the theme enables experience sounds.
	/// </summary>
	private void OnStarsStart()
	{
		if (_currentFromSpin)
		{
			return;
		}

		if (_starsAudioSource == null)
		{
			if (UiManager.instance.GetCurrentGameState() == EGameState.EditorDefault
				|| (SlotMachine.instance != null && SlotMachine.instance._themeConfig != null && SlotMachine.instance._themeConfig._playExperienceSound))
			{
				AudioPlayer.instance.PlayRandomSoundEffect(AudioPlayer.instance._globalAudio._starAccent, 0, 1, audioSource => _starsAudioSource = audioSource);
			}
		}
	}

	private void OnStarsEnd()
	{
		if (_starsAudioSource != null)
		{
			// Fades the star sound to zero and forgets the source so the next spew can start a new
			// one.
			AudioPlayer.instance.FadeAudioSource(_starsAudioSource, 0.2f, 0);
			_starsAudioSource = null;
		}
	}

	/// <summary>
	/// Each coin gets floor(total / count). The remainder, together with the value of any skipped
	/// coin, is credited after the loop and passed to the last-hit callback. 103 coins over 5 gives
	/// 20 each, with 3 credited at the end.
	/// </summary>
	private IEnumerator SpewFakeCoinsCor(int numCoins, Transform startTransform, Vector3 startPosMod, Transform endTransform,
											float speedMod, bool allCoinsAtOnce, bool closeLidWhenDone, CoinSpewType spewType,
											Action onCoinSpewDone, double totalCoinsToAddToBank, Action<double> onCoinHit = null, CreditBalance creditBalance = null, bool playSounds = true)
	{
		Vector3 endPosition = endTransform.position;
		endPosition.z = Mathf.Max(endPosition.z, -1200);

		// Every coin spew resets the loop volume to 1.
		_coinHitVolume = 1;

		_stopCoinsLoop = false;
		float coinSpewTime;
		if (allCoinsAtOnce)
		{
			coinSpewTime = 0.001f;
			if (playSounds)
			{
				AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._coinAccentEnd);
			}
		}
		else
		{
			coinSpewTime = Mathf.Lerp(_coinSpewTimeMinCoins, _coinSpewTimeMaxCoins, numCoins / (float)(_coins.Length));

			if (playSounds)
			{
				// Only a spew that starts while no other is launching starts the coin sound.
				if (_spewing == 0)
				{
					Action<AudioSource> loopStartCb = delegate(AudioSource src)
					{
						_coinsLoopAudioSource = src;
					};
					Action<AudioSource> finishCb = delegate(AudioSource src)
					{
						if (!_stopCoinsLoop && !_stopCoinsLoopAudio && _coinsLoopAudioSource == null)
						{
							AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._coinAccentLoop, 0, 1.0f, loopStartCb);
						}
					};

					_stopCoinsLoopAudio = false;
					AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._coinAccentStart, 0, _coinHitVolume, null, finishCb);
				}
			}
		}

		_spewing++;

		double averageCoinValue = Math.Floor(totalCoinsToAddToBank / numCoins);
		double coinsAdded = 0;

		// Checks _spewing when it is called, so the end sound and the audio stop wait until no
		// coin spew is still launching.
		Action<double> lastCoinHitCb = delegate(double amt)
		{
			if (_spewing == 0)
			{
				if (playSounds)
				{
					AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._coinAccentEnd, 0, _coinHitVolume);
				}

				_stopCoinsLoopAudio = true;
			}

			if (onCoinHit != null)
			{
				onCoinHit(amt);
			}
		};

		for (int i = 0; i < numCoins; i++)
		{
			if ((_coinQueue.Count > 0) && (startTransform != null))
			{
				Vector3 startPosition = startTransform.position + startPosMod;

				double coinsToAdd = averageCoinValue;

				if (coinsToAdd + coinsAdded > totalCoinsToAddToBank)
				{
					coinsToAdd = totalCoinsToAddToBank - coinsAdded;
				}
				coinsAdded += coinsToAdd;

				// Only the last coin gets the end-of-spew callback. The others get onCoinHit
				// directly.
				Action<double> hitCb = (i == numCoins - 1) ? lastCoinHitCb : onCoinHit;
				// Normal arcs to one side, NormalReversed mirrors it with negative offsets, and
				// other types use a 50..150 arc.
				if (spewType == CoinSpewType.Normal)
				{
					StartCoroutine(MoveCoin(startPosition, endPosition, false, speedMod, _upRotateCurveEarly, 200, 10, TreasureCoin.Type.Coin, null, 0, null, coinsToAdd, hitCb, creditBalance));
				}
				else if (spewType == CoinSpewType.NormalReversed)
				{
					StartCoroutine(MoveCoin(startPosition, endPosition, false, speedMod, _upRotateCurveEarly,-200, -10, TreasureCoin.Type.Coin, null, 0, null, coinsToAdd, hitCb, creditBalance));
				}
				else
				{
					StartCoroutine(MoveCoin(startPosition, endPosition, false, speedMod, _upRotateCurveEarly, 50, 150, TreasureCoin.Type.Coin, null, 0, null, coinsToAdd, hitCb, creditBalance));
				}

				if (!allCoinsAtOnce)
				{
					// Outside all-at-once mode, the hit effect plays 0.2 s after each launch.
					StartCoroutine(PlayCoinHitFxCor(0.2f, endPosition, 5));
				}
				yield return new WaitForSeconds(coinSpewTime);
			}
		}

		_spewing--;
		double coinsDiff = totalCoinsToAddToBank - coinsAdded;
		if (coinsDiff > 0)
		{
			var targetCreditBalance = (creditBalance == null)
				? CreditBalance.instanceTotalCredits
				: creditBalance;

			targetCreditBalance.AddCredits(coinsDiff, true, false, CreditBalanceModel.Giver.Normal);
			lastCoinHitCb(coinsDiff);
		}

		if (onCoinSpewDone != null)
		{
			onCoinSpewDone();
		}
	}

	/// <summary>
	/// Waits the delay, then plays the hit effect, and a random hit sound if asked.
	/// </summary>
	private IEnumerator PlayCoinHitFxCor(float delay, Vector3 endPosition, int amount, bool playAudio = false)
	{
		yield return new WaitForSeconds(delay);

		if (_coinHitFx != null)
		{
			_coinHitFx.Play();
		}

		if (playAudio)
		{
			AudioPlayer.instance.PlayRandomSoundEffect(AudioPlayer.instance._globalAudio._coinHit, 0.2f, 1.0f);
		}
	}

	private IEnumerator RunCallbackWithDelay(float delay, Action cb)
	{
		yield return new WaitForSeconds(delay);
		cb();
	}

	/// <summary>
	/// The chosen pool must not be empty, because Last.Value is read unchecked. Flight time is
	/// distance / speed × 0.55 / speedMod: 1200 units at speed 1200 takes 0.55 s, or about 1.83 s
	/// at speedMod 0.3.
	/// </summary>
	private IEnumerator MoveCoin(Vector3 startPos, Vector3 endPos, bool inJackpot = false, float speedMod = 1, AnimationCurve upRotateCurve = null, float minUp = -100, float maxUp = 100, TreasureCoin.Type type = TreasureCoin.Type.Coin, Action onHitCallback = null, float hitCbDelay = 0, Transform endTransform = null, double credits = 0, Action<double> onCoinHit = null, CreditBalance creditBalance = null, bool noCurve = false)
	{
		LinkedList<TreasureCoin> queue;
		if (type == TreasureCoin.Type.Star)
		{
			queue = _starQueue;
		}
		else if (type == TreasureCoin.Type.Tournament)
		{
			queue = _tournamentSymbolQueue;
		}
		else
		{
			queue = _coinQueue;
		}

		TreasureCoin coin = queue.Last.Value;
		queue.RemoveLast();

		coin._topT.position = startPos;
		coin._middleT.LookAt(endPos);
		coin.StartMoving(inJackpot);
		HelperMethods.ChangeLayer(coin.gameObject, LayerMask.NameToLayer("Treasure"), false);

		// The jitter, up to radius 5, moves only the start of the lerp. The coin was already
		// placed at the unjittered start.
		Vector2 rndStart = UnityEngine.Random.insideUnitCircle * 5;
		startPos.x += rndStart.x;
		startPos.y += rndStart.y;

		float totalTime = Vector3.Distance(startPos, endPos) / _coinSpewMovementSpeed * 0.55f / speedMod;
		float time = 0;
		float t = 0;

		if (onHitCallback != null)
		{
			StartCoroutine(RunCallbackWithDelay(totalTime + hitCbDelay, onHitCallback));
		}

		Vector3 diff = (endPos - startPos).normalized;
		// A sideways offset perpendicular to the flight in the XY plane, with a random size
		// between minUp and maxUp. A negative size flips it to the other side, and the curve
		// scales it over t.
		Vector3 upVec = Vector3.Cross(diff, Vector3.forward) * UnityEngine.Random.Range(minUp, maxUp);
		upVec.z = 0;

		if (upRotateCurve == null)
		{
			upRotateCurve = _upRotateCurve;
		}

		if (type == TreasureCoin.Type.Tournament)
		{
			_tournamentPointsFlying++;
		}

		while (t < 1)
		{
			t = time / totalTime;

			// The flight follows a moving target every frame. Non-star objects keep the start z;
			// stars use the target z minus 150.
			if (endTransform != null)
			{
				endPos = endTransform.position;

				if (type != TreasureCoin.Type.Star)
				{
					endPos.z = startPos.z;
				}
				else
				{
					endPos.z -= 150;
				}
			}

			Vector3 upMovement = (!noCurve)
				? Vector3.Lerp(Vector3.zero, upVec, upRotateCurve.Evaluate(t))
				: Vector3.zero;

			coin._topT.position = Vector3.Lerp(startPos, endPos, _prizeMoveCurve.Evaluate(t)) + upMovement;
			yield return 1;

			time += Time.deltaTime;
		}

		coin.Hide();

		queue.AddFirst(coin);

		// Yielding a float waits one frame; Unity does not treat the value as a duration.
		if (!_wantsToDisable)
		{
			yield return hitCbDelay;
		}

		// Stars add XP, coins credit the given balance or else the total balance, and tournament
		// symbols credit only a given balance.
		if (credits > 0)
		{
			if (type == TreasureCoin.Type.Star)
			{
				_xpView.AddExperienceToView(credits);
			}
			else if (type == TreasureCoin.Type.Coin)
			{
				if (creditBalance == null)
				{
					CreditBalance.instanceTotalCredits.AddCredits(credits, true, false, CreditBalanceModel.Giver.Normal);
				}
				else
				{
					creditBalance.AddCredits(credits, true, false, CreditBalanceModel.Giver.Normal);
				}
			}
			else
			{
				if (creditBalance != null)
				{
					creditBalance.AddCredits(credits, true, false, CreditBalanceModel.Giver.Normal);	
				}
			}
		}

		if (onCoinHit != null && credits > 0)
		{
			onCoinHit(credits);
		}

		if (type == TreasureCoin.Type.Tournament)
		{
			// Lowered only after the points and the callback are applied, so
			// TournamentPointsFlying stays true until then.
			_tournamentPointsFlying--;
		}
	}

	public bool Shown()
	{
		return _shown;
	}

	public void ActivateJackpotMode(Action onJackpotPrizeGiven, Action onJackpotStart, Action onCongratsScreenShow)
	{
		StartCoroutine(ActivateJackpotModeCor(onJackpotPrizeGiven, onJackpotStart, onCongratsScreenShow));
	}

	/// <summary>
	/// Registers as a full-screen window and waits for running spews to finish. It then calls the
	/// start callback, dims the screen, and loads and runs the level-up animation from Resources.
	/// Once the result shows, it assigns prizes, calls the prize callback, resets the XP bar, and
	/// after 0.3 s destroys the animation, hides the window, saves and calls _onClose. If the
	/// component is missing, the coroutine stops at that point.
	/// </summary>
	private IEnumerator ActivateJackpotModeCor(Action onJackpotPrizeGiven, Action onJackpotStart, Action onCongratsScreenShow)
	{
		FullScreenWindow.WindowIsShowing(this);
		_wantsToDisable = false;
		_shown = true;

		while (_spewing > 0 || _spewingStars > 0)
		{
			yield return 1;
		}

		_onJackpotPrizeGiven = onJackpotPrizeGiven;

		if (onJackpotStart != null)
		{
			onJackpotStart();
		}

		_inJackpotMode = true;
		_jackpotModeClicked = false;

		SetBlackStatus(true);

		var levelUpGo = Instantiate(Resources.Load("Level Up Animation")) as GameObject;
		_levelUpAnimation = levelUpGo.GetComponent<LevelUpAnimationNew>();

		if (_levelUpAnimation == null)
		{
			FC.Debug.LogError("Level up animation failed to load");
			yield break;
		}

		// Waits one frame after instantiating before starting the animation.
		yield return 1;

		_levelUpAnimation.StartAnimation();

		yield return StartCoroutine(_levelUpAnimation.WaitForShowingResult());

		_levelUpAnimation.AssignPrizes();

		OnPrizeGive();

		_wantsToDisable = false;

		_xpView.ResetBar(false);

		yield return new WaitForSeconds(0.3f);

		_levelUpAnimation.FinalizeAnim();
		Destroy(_levelUpAnimation.gameObject);

		FullScreenWindow.WindowIsHiding(this);
		FullScreenWindow.WindowIsHidden(this);

		_shown = false;
		_inJackpotMode = false;

		DataPersister.instance.SaveData(true);

		if (_onClose != null)
		{
			_onClose();
		}
	}

	/// <summary>
	/// Turns the dimming overlay on or off with the same fade settings and 0.8 alpha.
	/// </summary>
	public virtual void SetBlackStatus(bool status)
	{
		if (status)
		{
			UiManager.instance.SetBlackStatus(true, true, 1.0f, 0, alpha: 0.8f);
		}
		else
		{
			UiManager.instance.SetBlackStatus(false, true, 1.0f, 0, alpha: 0.8f);
		}
	}

	/// <summary>
	/// Fixed answers for the iWindow interface.
	/// </summary>
	public bool StillShowTopBar()
	{
		return false;
	}

	public bool CanCloseFromBlackClick()
	{
		return true;
	}

	public void StartDisabling()
	{
		_wantsToDisable = true;
	}

	public void DisableGameObject()
	{
		StartCoroutine(DisableGameObjectCor());
	}

	/// <summary>
	/// Waits until no coin, star or jackpot spew is running, then clears the disable flag.
	/// </summary>
	private IEnumerator DisableGameObjectCor()
	{
		while (_spewing > 0 || _spewingStars > 0 || _spewingJackpot > 0)
		{
			yield return 1;
		}

		_wantsToDisable = false;
	}

	public bool IsBlackEnabled()
	{
		return true;
	}

	public void LostFocus()
	{
	}

	public void GainedFocus()
	{
	}
}
