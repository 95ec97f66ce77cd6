/*
 * Plays the win banners on a dedicated big-text camera. There is a banner that zooms in from depth
 * with scattered coins, a "5 in a row" banner that slides across with a slow tilt, and a skinnable
 * custom banner that counts the payout up and waits for user clicks. Each show path is a coroutine
 * that stores its banner in _currentBigWin and runs HOTween stages. After every stage it checks
 * whether HideBigWinMessage cleared that field, and if so it aborts and finalizes. The score
 * count-up tweens the _currentTextAmount property and writes formatted text on each update. Events
 * let other code pick the animation time, veto the sound, and hear about start, hide, click and
 * score completion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;


/// <summary>
/// Singleton-style component: Awake stores itself in the static instance, moves itself under the
/// big-text camera and builds the coin pool.
/// </summary>
public class BigWinText : MonoBehaviour
{	
	// Public variables
	public	Camera		_bigTextCamera				= null;

	// Classes
	[Serializable]
	public class CustomBigWin
	{
		/// <summary>
		/// Root of the custom banner. ShowCustomBannerCor activates, moves and scales it, and
		/// HideBigWinMessageCor compares against it to choose FinalizeCustomBannerAnimation.
		/// </summary>
		public Transform		_t									= null;
		public TextBoxProxy				_text								= null;
		public TextBoxProxy				_extraText							= null;
		public ParticleSystem	_fxRays								= null;
		public SpriteRenderer	_fader								= null;
		/// <summary>
		/// Turned off by both ranged-skin methods and turned on again only for literal messages
		/// that carry rotator text.
		/// </summary>
		public TextMessageRotator _textRotator						= null;

		public CustomBigWin() {
		}

		/// <summary>
		/// Looks up the label for the win-to-wager ratio, swaps in that label's prefab, and turns
		/// the rotator off.
		/// </summary>
		public BigWinTextSkin.RangedLabel ApplyRangedSkin(BigWinTextSkin skin, double winWager)
		{
			BigWinTextSkin.RangedLabel rLabel = skin.GetRangedLabel(winWager);
			ApplyRangedLabel(skin, rLabel);
			
			if (_textRotator != null)
			{
				_textRotator.enabled = false;
			}
			
			return rLabel;
		}
		
		/// <summary>
		/// Same as ApplyRangedSkin, but the label comes from the skin's free-spins ranges.
		/// </summary>
		public BigWinTextSkin.RangedLabel ApplyRangedFreeSpinsSkin(BigWinTextSkin skin, double winWager)
		{
			BigWinTextSkin.RangedLabel rLabel = skin.GetRangedFreeSpinsLabel(winWager);
			ApplyRangedLabel(skin, rLabel);

			if (_textRotator != null)
			{
				_textRotator.enabled = false;
			}

			return rLabel;
		}
		
		/// <summary>
		/// Holds the one prefab instance currently shown under _t; each new label destroys it
		/// before instantiating the next.
		/// </summary>
		private Transform _instantiatedObject = null;
		/// <summary>
		/// A null label leaves the previous instance in place. The skin and captionOnly arguments
		/// are not read here.
		/// </summary>
		public void ApplyRangedLabel(BigWinTextSkin skin, BigWinTextSkin.RangedLabel rLabel, bool captionOnly = false)
		{
			if (rLabel != null)
			{
				if (_instantiatedObject != null)
				{
					UnityEngine.Object.Destroy(_instantiatedObject.gameObject);
				}	
				
				_instantiatedObject = Utils.InstantiateAsChild(rLabel._instantiatedObjectPrefab, _t);
				_instantiatedObject.gameObject.SetActive(true);
			}
		}

	
		/// <summary>
		/// Falls back to the viewport centre (0.5, 0.5) when no ranged label matches the ratio.
		/// </summary>
		public Vector2 BannerPosition(BigWinTextSkin skin, double winWager)
		{
			BigWinTextSkin.RangedLabel rLabel = skin.GetRangedLabel(winWager);
			if (rLabel != null)
			{
				return rLabel._bannerPosition;
			}
			
			return new Vector2(0.5f, 0.5f);
		}

		/// <summary>
		/// Null settings skip both the visibility and the transform copy, but the sprite style is
		/// still copied from source to target.
		/// </summary>
		private void ApplyDecorationSettings(tk2dSprite source, BigWinTextSkin.RangedLabel.DecorationSettings settings, tk2dSprite target)
		{
			if (settings != null)
			{
				target.gameObject.SetActive(settings._visible);
				
				if (settings._transform != null)
				{
					Transform transform = target.transform;
					transform.localPosition = settings._transform.localPosition;
					transform.localRotation = settings._transform.localRotation;
					transform.localScale = settings._transform.localScale;
				}	
			}
			
			Utils.CopyStyleSprite(source, target, false);
		}

	
		/// <summary>
		/// Describes what the custom banner shows; the constructor used decides whether it counts a
		/// payout up or shows fixed text.
		/// </summary>
		public class Message
		{
			public MessageType 	_messageType		= MessageType.WinAmountCountUp;
			public SpinResultSummary _summary				= null;
			public string		_text				= null;
			public bool			_freeSpinsSummary	= false;
			public bool			_centerOnScreen		= false;
			public string		_rotatorText		= null;
			/// <summary>
			/// Passed with _text and _rotatorText to the rotator's StartRotation.
			/// </summary>
			public float		_message1Time		= 3.0f;
			public float		_message2Time		= 3.0f;
	
			/// <summary>
			/// Count-up message. freeSpinsSummary selects the free-spins label range, and
			/// centerOnScreen selects the depth zoom instead of the reel-anchored placement.
			/// </summary>
			public Message(SpinResultSummary summary, bool freeSpinsSummary = false, bool centerOnScreen = false)
			{
				_messageType = MessageType.WinAmountCountUp;
				_summary = summary;
				_freeSpinsSummary = freeSpinsSummary;
				_centerOnScreen = centerOnScreen;
			}
	
			/// <summary>
			/// Literal message: ShowCustomBannerCor uses the skin's _specificLabel and writes the
			/// text as given.
			/// </summary>
			public Message(string text)
			{
				_messageType = MessageType.Literal;
				_text = text;
				_freeSpinsSummary = false;
				_centerOnScreen = false;
			}
		}
	
		public enum MessageType
		{
			Literal = 0,
			WinAmountCountUp,
		}
	}
	
	/// <summary>
	/// With more than one subscriber, C# multicast returns only the last handler's value.
	/// </summary>
	public delegate float FloatDelegate(double winAmount);
	/// <summary>
	/// When subscribed, its result replaces the time CreditBalance derives from the payout.
	/// </summary>
	public event FloatDelegate OnDetermineAnimationTime;

	public event Action OnHide;
	public event Action<BigWinText.CustomBigWin.Message> OnStart;
	
	public event Action OnBigWinSoundStarted;
	public event Action OnBigWinSoundFinished;
	
	/// <summary>
	/// No subscriber means the sound plays; with several subscribers only the last handler's answer
	/// counts.
	/// </summary>
	public event Func<bool> ShouldPlayBigWinSound;

	/// <summary>
	/// The animation time chosen for the latest custom banner, set before its coroutine starts.
	/// </summary>
	public float _customAnimationTime
	{
		get;
		private set;
	}

	/// <summary>
	/// Set when the user clicks while the score is still counting. In that case a second click is
	/// needed before the banner leaves.
	/// </summary>
	public bool _interrupted
	{
		get;
		private set;
	}

	public event Action OnStopScoreAnimation;
	public event Action OnUserClicked;

	private Vector3			_bigTextBonusXpStartPosition	= Vector3.zero;

	// Private variables
	private Vector3			_bigWinEndPos						= Vector3.zero;
	/// <summary>
	/// The banner now on screen. Setting it to null is the cancel signal that every show coroutine
	/// polls after each stage.
	/// </summary>
	private Transform		_currentBigWin						= null;
	public	Transform		_bigTextBigWin						= null;
	public	Transform		_bigText5InARow						= null;
	public	TextBoxProxy			_5InARowText					= null;
	public	TextBoxProxy			_bigWinText					= null;
	public			Transform		_bigTextBonusXp				= null;
	public			tk2dSprite		_bigTextBonusXpSprite		= null;
	public			Transform		_bigTextTournamentPoints		= null;
	public			tk2dSprite		_bigTextTournamentPointsSprite = null;
	/// <summary>
	/// Only one TextBoxProxy counts at a time; starting a new count retargets this field and the
	/// older label stops updating.
	/// </summary>
	private TextBoxProxy			_animatedText						= null;
	private CCText			_animatedCCText						= null;
	/// <summary>
	/// Non-null while a count-up runs; its OnComplete sets it back to null, which
	/// ShowCustomBannerCor reads to detect an early click.
	/// </summary>
	private Tweener			_animatedTextTweener				= null;
	/// <summary>
	/// Looping coin-rain tweens; they never end by themselves, so StopCoins and
	/// FinalizeCustomBannerAnimation kill them.
	/// </summary>
	private List<Tweener>	_coinsTweeners						= new List<Tweener>();
	
	/// <summary>
	/// True from the start of a custom banner until its shrink-out begins or it is finalized.
	/// </summary>
	public bool				_isBlockingFlow						= false;
	
	public Light			_coinsLight							= null;
	public ParticleSystem	_bigTextBigWinGlow					= null;
	public Transform		_bigTextBigWinFireball					= null;
	/// <summary>
	/// Read only by CreateCoins in Awake, so changing it later does not resize the pool.
	/// </summary>
	public int				_coinsNumber							= 25;
	public BigWinCoin		_coinPrefab							= null;
	public Transform		_coinsRoot							= null;
	private List<BigWinCoin>	_coins								= new List<BigWinCoin>();
	/// <summary>
	/// Opens the click window; CustomBigWinOnClick only registers a click while this is true.
	/// </summary>
	public bool				_isWaitingForInput					= false;
	public bool				_userClicked						= false;
	
	public BigWinText()
	{
	}

	// Starts
	void Awake()
	{ 
		// If more than one component awakes, the last one wins the static reference.
		instance = this;
		_bigTextCamera = CameraLocator.instance._bigText;
		// The local position is saved before reparenting and then reapplied, so the component
		// keeps its authored offset under the camera rather than its world position.
		Vector3 pos = transform.localPosition;
		transform.parent = _bigTextCamera.transform;
		transform.localPosition = pos;
		
		// Coins
		CreateCoins();
	}

	void Start()
	{
		// The custom banner starts hidden, so _customBigWin must be assigned in the inspector.
		_customBigWin._t.gameObject.SetActive(false);
	}	
	
	public void NotifyBigWinSoundStarted() {
		if (OnBigWinSoundStarted != null) {
			OnBigWinSoundStarted();
		}
	}
	
	public void NotifyBigWinSoundFinished() {
		if (OnBigWinSoundFinished != null) {
			OnBigWinSoundFinished();
		}
	}
	
	// Public methods
	public void HideBigWinMessage(bool killImmediately = false)
	{
		// Does nothing when no banner is showing.
		if (_currentBigWin != null)
		{
			StartCoroutine(HideBigWinMessageCor(killImmediately));
		}
	}

	// Private methods
	private IEnumerator HideBigWinMessageCor(bool killImmediately = false)
	{
		// The field is cleared before anything else, so show coroutines see null at their next
		// check and stop.
		Transform bigWin = _currentBigWin;
		_currentBigWin = null;

		// The immediate path only kills tweens collected in _currentBigWinTweens, which only
		// ShowBigWinMessage fills. It then hides the banner without a slide-out.
		if (killImmediately)
		{
			// Stop Rotation;
			int count = _currentBigWinTweens.Count;
			for (int i = 0; i < count; i++)
			{
				_currentBigWinTweens[i].Kill();
			}

			_currentBigWinTweens = new List<Tweener>();
			bigWin.gameObject.SetActive(false);
			yield break;
		}

		// Slides the banner to the end position of its own path over 0.3 s.
		Tweener hideTween = HOTween.To(bigWin.transform, 0.3f, new TweenParms().Prop("position", _bigWinEndPos).Ease(EaseType.Linear));

		// The zoom banner and the custom banner each get their own cleanup; the 5-in-a-row banner
		// gets only the light switched off below.
		if (bigWin == _bigTextBigWin)
		{
			FinalizeBigWinAnimation();
		}

		if (bigWin == _customBigWin._t)
		{
			FinalizeCustomBannerAnimation();
		}
		
		
		
		if (_coinsLight != null) { _coinsLight.enabled = false; }

		// Wait for animation, unless the same banner is shown again meanwhile
		float hideEndTime = Time.time + 0.3f;
		while (Time.time < hideEndTime)
		{
			// A show call assigned the same banner again during the slide-out, so the hide tween
			// is dropped and the banner stays active.
			if (bigWin == _currentBigWin)
			{
				hideTween.Kill();
				yield break;
			}
			yield return null;
		}
		
		if (bigWin != _currentBigWin) { bigWin.gameObject.SetActive(false); }
		yield break;
	}

	private List<Tweener>	_currentBigWinTweens					= new List<Tweener>();
	/// <summary>
	/// Slides the 5-in-a-row banner across the screen. StartCoroutine runs the immediate hide up to
	/// its first yield at once, so the previous banner is already gone when msg becomes current.
	/// </summary>
	private IEnumerator ShowBigWinMessage(Transform msg, MovementType mType)
	{
		bool playSound = true;
		if (ShouldPlayBigWinSound != null)
		{
			playSound = ShouldPlayBigWinSound();
		}

		if (playSound)
		{
			AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._bigWinSound);
		}
		
		HideBigWinMessage(true);

		if (msg == null || msg.gameObject == null)
		{
			Debug.LogError("big Win message is null!");
			yield break;
		}
		
		msg.gameObject.SetActive(true);
		_currentBigWin = msg;
		Vector3 startPos = Vector3.zero;
		Vector3 slowStartPos = Vector3.zero;
		Vector3 slowEndPos = Vector3.zero;

		msg.rotation = Quaternion.identity;
		
		// Both paths start at depth 2800 near one screen edge and end 1000 units past the
		// viewport's left-edge point and 100 units nearer the camera. The slow stretch spans 79.5%
		// to 82% of that path.
		switch (mType)
		{
			case MovementType.RightToLeft:
				startPos = _bigTextCamera.ViewportToWorldPoint(new Vector3(0.99f, 0.5f, 2800));
				_bigWinEndPos = _bigTextCamera.ViewportToWorldPoint(new Vector3(0, 0.5f, 0));
				_bigWinEndPos.x -= 1000;
				_bigWinEndPos.z -= 100;

				msg.position = startPos;
				msg.rotation = Quaternion.Euler(0, 350, 0);
				
				slowStartPos = Vector3.Lerp(startPos, _bigWinEndPos, 0.795f);
				slowEndPos = Vector3.Lerp(startPos, _bigWinEndPos, 0.82f);
				break;
			case MovementType.LeftToRight:
				startPos = _bigTextCamera.ViewportToWorldPoint(new Vector3(0.01f, 0.5f, 2800));
				_bigWinEndPos = _bigTextCamera.ViewportToWorldPoint(new Vector3(0, 0.5f, 0));
				_bigWinEndPos.x += 1000;
				_bigWinEndPos.z -= 100;	
				
				msg.position = startPos;
				msg.rotation = Quaternion.Euler(0, 10, 0);				

				slowStartPos = Vector3.Lerp(startPos, _bigWinEndPos, 0.795f);
				slowEndPos = Vector3.Lerp(startPos, _bigWinEndPos, 0.82f);
				break;
		}

		// Rotate
		Tweener r1 = HOTween.To(msg, 7, new TweenParms().Prop("rotation", Quaternion.Euler(0, 0, 0)).Ease(EaseType.Linear));
		_currentBigWinTweens.Add(r1);
		
		// Move
		Tweener s1 = HOTween.To(msg, 0.5f, new TweenParms().Prop("position", slowStartPos)
			.Ease(EaseType.Linear));
		_currentBigWinTweens.Add(s1);
		yield return StartCoroutine(s1.WaitForCompletion());
		if (_currentBigWin == null)
		{
			yield break;
		}
		
		// The bonus XP popup runs alongside the slow stretch and arcs to the experience star.
		StartCoroutine(ShowBonusXpCor(_bigTextBonusXp, _bigTextBonusXpSprite, 1.0f, ExpManager.instance._starRootT.position));
		
		Tweener s2 = HOTween.To(_currentBigWin, 2, new TweenParms().Prop("position", slowEndPos).Ease(EaseType.Linear));
		_currentBigWinTweens.Add(s2);
		yield return StartCoroutine(s2.WaitForCompletion());
		if (_currentBigWin == null)
		{
			yield break;
		}
		
		float duration = 0.3f;
		Tweener s3 = HOTween.To(_currentBigWin, duration, new TweenParms().Prop("position", _bigWinEndPos)
			.Ease(EaseType.Linear));
		_currentBigWinTweens.Add(s3);
		yield return StartCoroutine(s3.WaitForCompletion());
		if (_currentBigWin == null)
		{
			yield break;
		}		
		
		// Stop Rotation;
		r1.Kill();
		_currentBigWin.gameObject.SetActive(false);
		_currentBigWin = null;
		if (OnBigWinSoundFinished != null) { OnBigWinSoundFinished(); }
		if (OnHide != null) { OnHide(); }
	}

	/// <summary>
	/// Pops a bonus sprite in over 0.25 s, holds it for 0.75 s, then arcs it to the target while
	/// shrinking it over 0.5 s. It first waits while the popup is still active from an earlier run.
	/// </summary>
	private IEnumerator ShowBonusXpCor(Transform bigText, tk2dSprite bigTextSprite, float scaleFactor, Vector3 tweenToPosition)
	{
		yield return new WaitForSeconds(0.25f);
		while (bigText.gameObject.activeInHierarchy)
		{
			// Any value Unity does not recognize as a yield instruction waits one frame.
			yield return 1;
		}
		
		bigText.gameObject.SetActive(true);

		bigTextSprite.scale = Vector3.zero;
		bigText.position = _bigTextBonusXpStartPosition;
		
		Tweener s1 = HOTween.To(bigTextSprite, 0.25f, new TweenParms().Prop("scale", new Vector3(scaleFactor, scaleFactor, scaleFactor)).Ease(EaseType.Linear));
		yield return StartCoroutine(s1.WaitForCompletion());
		yield return new WaitForSeconds(0.75f);
		
		UiManager.instance.GenericMoveTransformInArc(bigText, tweenToPosition, 0.5f, 250f);
		
		Tweener s2 = HOTween.To(bigTextSprite, 0.5f, new TweenParms().Prop("scale", new Vector3(0, 0, 0)).Ease(EaseType.Linear));
		yield return StartCoroutine(s2.WaitForCompletion());
		
		bigText.gameObject.SetActive(false);	
	}

	/// <summary>
	/// Zoom-in banner with coins and a score count-up for winAmount.
	/// </summary>
	public void ShowBigWinBigWin(double winAmount)
	{
		StartCoroutine(ShowBigWinMessage2(_bigTextBigWin, MovementType.LeftToRight, winAmount));
	}

	public void ShowBigWin5InARow(double winAmount)
	{
		// The score counts over 1.5 s after a 0.5 s delay while the banner slides.
		AnimateScore(_5InARowText, winAmount, 1.5f, 0.5f);
		StopCoroutine("ShowBigWinMessage");
		StartCoroutine(ShowBigWinMessage(_bigText5InARow, MovementType.RightToLeft));
	}

	public void ShowBigWinBigWinCustom(SpinResultSummary summary)
	{
		// The 2.5 s default is overwritten by CreditBalance's payout-based time and then by the
		// event, if one is subscribed.
		float animTime = 2.5f;
		animTime = CreditBalance.AnimationTimeForWinAmount(summary._totalPayout);
		// Invoke event
		if (OnDetermineAnimationTime != null) 
		{ 
			animTime = OnDetermineAnimationTime(summary._totalPayout); 
		}
		_customAnimationTime = animTime;
		StartCoroutine(ShowCustomBannerCor(_customBigWin._t, new CustomBigWin.Message(summary, false, false), animTime));
	}

	public void ShowCustomBanner(string text)
	{
		float animTime = 2.5f;
		CustomBigWin.Message message = new CustomBigWin.Message(text);
		ShowCustomBanner(message, animTime);
	}
	
	public void ShowCustomBanner(CustomBigWin.Message msg, float animationTime = 2.5f)
	{
		_customAnimationTime = animationTime;
		StartCoroutine(ShowCustomBannerCor(_customBigWin._t, msg, animationTime));
	}
	
	/// <summary>
	/// Free-spins summaries use the free-spins label range and the centred zoom path.
	/// </summary>
	public void ShowFreeSpinsSummary(SpinResultSummary summary)
	{
		float animTime = 2.5f;
		animTime = CreditBalance.AnimationTimeForWinAmount(summary._totalPayout);
		// Invoke event
		if (OnDetermineAnimationTime != null) 
		{ 
			animTime = OnDetermineAnimationTime(summary._totalPayout); 
		}
		_customAnimationTime = animTime;
		StartCoroutine(ShowCustomBannerCor(_customBigWin._t, new CustomBigWin.Message(summary, true, true), animTime));
	}
	
	/// <summary>
	/// Stages: an optional 0.3 s fireball that blocks the rest, then 0.2 s to 62% of the path, 1.5
	/// s to 66%, and 0.3 s to the end. Both ends lie on the viewport centre at depths 1400 and
	/// −100, so the slow stretch runs from depth 470 to 410.
	/// </summary>
	private IEnumerator ShowBigWinMessage2(Transform msg, MovementType mType, double winAmount)
	{
		SpinResultSummary summary = new SpinResultSummary(winAmount);
		// Invoke event
		if (OnStart != null) 
		{ 
			// Listeners receive a message built from winAmount alone.
			OnStart(new CustomBigWin.Message(summary)); 
		}
		
		bool playSound = true;
		if (ShouldPlayBigWinSound != null)
		{
			playSound = ShouldPlayBigWinSound();
		}

		if (playSound)
		{
			AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._bigWinSound);
		}	
		
		// The previous banner slides out rather than vanishing. If it is this same transform, its
		// hide coroutine sees it become current again below and stops.
		HideBigWinMessage(false);

		_currentBigWin = msg;
		Vector3 startPos = _bigTextCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 1400.0f));
		Vector3 endPos = _bigTextCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, -100.0f));
		
		Vector3 slowStartPos = Vector3.Lerp(startPos, endPos, 0.62f);
		Vector3 slowEndPos = Vector3.Lerp(startPos, endPos, 0.66f);


		if (_bigTextBigWinGlow != null)
		{	
			_bigTextBigWinGlow.transform.gameObject.SetActive(true);
			_bigTextBigWinGlow.Play();
		}

		if (_bigTextBigWinFireball != null)
		{
			_bigTextBigWinFireball.transform.gameObject.SetActive(true);

			Vector3 fromPos = _bigTextCamera.ViewportToWorldPoint(new Vector3(1.0f, 0, 420f));
			Vector3 toPos = _bigTextCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 420f));

			_bigTextBigWinFireball.position = fromPos;
			ParticleSystem ps = _bigTextBigWinFireball.GetComponent<ParticleSystem>();
			if (ps != null)
			{
				ps.Play();
			}

			Tweener fireballTween = HOTween.To(_bigTextBigWinFireball, 0.3f, new TweenParms().Prop("position", toPos).Ease(EaseType.EaseInSine));
			yield return StartCoroutine(fireballTween.WaitForCompletion());

			_bigTextBigWinFireball.transform.gameObject.SetActive(false);
		}


		msg.gameObject.SetActive(true);
		msg.position = startPos;
		_bigWinEndPos = endPos;
		
		// Coins
		Vector3 minCoin = _bigTextCamera.ViewportToWorldPoint(new Vector3(-0.1f, -0.1f, 620f));
		Vector3 maxCoin = _bigTextCamera.ViewportToWorldPoint(new Vector3(1.1f, 1.1f, 620f));

		if (_coinsLight != null)
		{
			_coinsLight.enabled = true;
		}
		
		// Scatters coins over a rectangle slightly larger than the viewport at depth 620. Each
		// coin gets up to 10 random tries to land at least 40 units from earlier coins; if every
		// try fails, the last one is used anyway.
		List<Vector3> positions = new List<Vector3>();
		foreach (BigWinCoin coin in _coins)
		{
			coin.gameObject.SetActive(true);
			coin._t.position = startPos;
			Vector3 coinEndPos = Vector3.zero;
			
			for (int i = 0; i < 10; i++)
			{
				coinEndPos = new Vector3(UnityEngine.Random.Range(minCoin.x, maxCoin.x), UnityEngine.Random.Range(minCoin.y, maxCoin.y), minCoin.z);
				bool posIsOK = true;
				foreach (Vector3 p in positions)
				{
					if (Vector3.Distance(p, coinEndPos) < 40)
					{
						posIsOK = false;
					}
				}
				
				if (posIsOK)
				{
					break;
				}
			}
			
			positions.Add(coinEndPos);
			
			// The integer Range excludes 4, so the values are 0 to 3, and about half the coins (2
			// or 3) play their animation after a delay of 0.1 to 0.95 s.
			if (UnityEngine.Random.Range(0,4) > 1)
			{
				coin.PlayAnimation(UnityEngine.Random.Range(0.1f,0.2f) + UnityEngine.Random.Range(0.0f,0.75f));
			}

			// A 0.2 s burst covers 95% of the way while the coin spins 1800 to 3600 degrees
			// relative to its rotation. After that delay, a 1.5 s drift finishes the move and adds
			// a random relative tilt.
			HOTween.To(coin._t, 0.2f, new TweenParms().Prop("position", Vector3.Lerp(coin._t.position, coinEndPos, 0.95f)).Ease(EaseType.Linear));
			HOTween.To(coin._t, 0.2f, new TweenParms().Prop("rotation", Quaternion.Euler(0, UnityEngine.Random.Range(1800f,3600f), 0), true).Ease(EaseType.Linear));
			HOTween.To(coin._t, 1.5f, new TweenParms().Prop("position", coinEndPos).Ease(EaseType.Linear).Delay(0.2f));
			HOTween.To(coin._t, 1.5f, new TweenParms().Prop("rotation", Quaternion.Euler(UnityEngine.Random.Range(-70, 70), UnityEngine.Random.Range(-110, 120), 0), true).Ease(EaseType.Linear).Delay(0.2f));
		}

		// The score counts up over 0.75 s after a 0.2 s delay.
		AnimateScore(_bigWinText, winAmount, 0.75f, 0.2f);
		
		Tweener s1 = HOTween.To(msg, 0.2f, new TweenParms().Prop("position", slowStartPos)
			.Ease(EaseType.Linear));
		yield return StartCoroutine(s1.WaitForCompletion());
		// Each abort check restores the coins, light and glow and raises OnHide.
		if (_currentBigWin == null)
		{
			FinalizeBigWinAnimation();
			yield break;
		}


		Tweener s2 = HOTween.To(_currentBigWin, 1.5f, new TweenParms().Prop("position", slowEndPos).Ease(EaseType.Linear));
		yield return StartCoroutine(s2.WaitForCompletion());
		if (_currentBigWin == null)
		{
			FinalizeBigWinAnimation();
			yield break;
		}

		if (_bigTextBigWinGlow != null)
		{
			_bigTextBigWinGlow.Stop();
		}

		foreach (BigWinCoin coin in _coins)
		{
			// The coins fly to the total-credits coin target during the final banner stage; this
			// coroutine does not wait for their 1.5 s tweens.
			HOTween.To(coin._t, 1.5f, new TweenParms().Prop("position", CreditBalance.instanceTotalCredits._coinTarget.position).Ease(EaseType.Linear));
			HOTween.To(coin._t, 1.5f, new TweenParms().Prop("rotation", Quaternion.Euler(0, UnityEngine.Random.Range(1800f,3600f), 0), true).Ease(EaseType.Linear));
		}
		
		Tweener s3 = HOTween.To(_currentBigWin, 0.3f, new TweenParms().Prop("position", endPos).Ease(EaseType.Linear));
		yield return StartCoroutine(s3.WaitForCompletion());
		if (_currentBigWin == null)
		{
			FinalizeBigWinAnimation();
			yield break;
		}


		_currentBigWin.gameObject.SetActive(false);
		_currentBigWin = null;
		FinalizeBigWinAnimation();
		yield break;
	}

	/// <summary>
	/// Turns off the coin light, coins and glow, then raises OnHide.
	/// </summary>
	private void FinalizeBigWinAnimation()
	{
		if (_coinsLight != null)
		{
			_coinsLight.enabled = false;
		}
		
		foreach (BigWinCoin coin in  _coins)
		{
			coin.gameObject.SetActive(false);
		}
		
		if (_bigTextBigWinGlow != null)
		{
			_bigTextBigWinGlow.transform.gameObject.SetActive(false);
		}
		
		if (OnHide != null) 
		{ 
			OnHide(); 
		}
	}

	/// <summary>
	/// Fills the pool once, with each coin parented under _coinsRoot at its origin. Without a
	/// prefab the pool stays empty and the coin loops do nothing.
	/// </summary>
	private void CreateCoins()
	{
		if (_coinPrefab != null)
		{
			for (int i=0; i < _coinsNumber; i++)
			{
				BigWinCoin coin = UnityEngine.Object.Instantiate(_coinPrefab) as BigWinCoin;
				if (coin != null)
				{
					coin._t.parent = _coinsRoot;
					coin._t.localPosition = Vector3.zero;
					_coins.Add(coin);
				}
			}
		}
	}

	/// <summary>
	/// Custom banner sequence: a 0.8 s pop from scale 0.1 to 1, then 0.2 s to 62% of the path, then
	/// a wait for a click. An early click finishes the count and sets _interrupted, then the banner
	/// waits 0.5 s and, if interrupted, for a second click, then shrinks over 0.5 s. Every stage
	/// checks _currentBigWin for cancellation.
	/// </summary>
	private IEnumerator ShowCustomBannerCor(Transform msg, CustomBigWin.Message message, float animTime)
	{
		HideBigWinMessage(false);
		
		_isBlockingFlow = true;
		_isWaitingForInput = false;
		_userClicked = false;
		_currentBigWin = msg;

		_interrupted = false;
		
		_customBigWin._extraText.gameObject.SetActive(false);
		
		if (message._messageType == CustomBigWin.MessageType.WinAmountCountUp)
		{
			// Ratio of payout to the last bet, which selects the skin range. For example, a payout
			// of 500 on a bet of 25 gives 20.
			double winWager = message._summary._totalPayout / SlotMachine.instance._model._lastBetAmount;
			if (message._freeSpinsSummary)
			{
				_customBigWin.ApplyRangedFreeSpinsSkin(_customBigWinSkin, winWager);
			}
			else
			{
				_customBigWin.ApplyRangedSkin(_customBigWinSkin, winWager);
			}
		}
		else if (message._messageType == CustomBigWin.MessageType.Literal)
		{
			// Literal messages always use the skin's fixed label.
			_customBigWin.ApplyRangedLabel(_customBigWinSkin, _customBigWinSkin._specificLabel);
		}

		// Invoke event
		if (OnStart != null) 
		{ 
			OnStart(message); 
		}
		
		bool playSound = true;
		if (ShouldPlayBigWinSound != null)
		{
			playSound = ShouldPlayBigWinSound();
		}

		if (playSound)
		{
			AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._bigWinSound);
		}
		
		float stage1Time = 0.2f;	
		float stage2Time = animTime;
		float stage3Time = 0.5f;
		
		float stage4Time = 0.5f;
		
		Vector3 startPos = Vector3.zero;
		Vector3 endPos = Vector3.zero;
		
		// The centred path zooms from depth 1100 to −100. The other path maps the reel holder from
		// the reels camera through viewport space into this camera, with start and end both at z
		// −2150, so the move stages leave it in place.
		if (message._centerOnScreen)
		{
			startPos = _bigTextCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, 1100.0f));
			endPos = _bigTextCamera.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, -100.0f));
		}
		else
		{
			Vector3 viewportPoint = CameraLocator.instance._reels.ScreenCamera.WorldToViewportPoint(SlotMachine.instance._reelsHolder.position);
			viewportPoint = CameraLocator.instance._bigText.ViewportToWorldPoint(viewportPoint);
			startPos = viewportPoint;
			startPos.z = -2150f;
			endPos = startPos;
			endPos.z = -2150f;
		}

		// On the centred path this is depth 1100 − 0.62 × 1200 = 356.
		Vector3 slowStartPos = Vector3.Lerp(startPos, endPos, 0.62f);

		msg.gameObject.SetActive(true);
		msg.position = startPos;
		if (Brain._widescreen)
		{
			msg.localScale = new Vector3(1.4f, 1.4f, 1);
		}
		
		else
		{
			msg.localScale = new Vector3(1.2f, 1.2f, 1);
		}
			
			
		_bigWinEndPos = endPos;
		
		// FX Rays
		if (_customBigWin._fxRays != null)
		{
			_customBigWin._fxRays.transform.gameObject.SetActive(true);
			_customBigWin._fxRays.Play();
		}

		
		// Fader
		if (_customBigWinSkin._useFader)
		{
			// HOTween.From starts at fully transparent black and fades up to alpha 0.2 over 0.5 s.
			_customBigWin._fader.color = new Color(0,0,0,0.2f);
			HOTween.From(_customBigWin._fader, 0.5f, new TweenParms().Prop("color", new Color(0,0,0,0)).Ease(EaseType.Linear));
		}
		else
		{
			_customBigWin._fader.color = new Color(0,0,0,0);
		}
		
		// Score
		if (message._messageType == CustomBigWin.MessageType.WinAmountCountUp)
		{
			// The count-up spans the whole animTime and starts at once, running alongside the pop.
			AnimateScore(_customBigWin._text, message._summary._totalPayout, stage2Time, 0);
		}
		else
		{
			// Rotator
			if (!String.IsNullOrEmpty(message._rotatorText) && _customBigWin._textRotator != null)
			{
				_customBigWin._textRotator.enabled = true;
				_customBigWin._textRotator.StartRotation(message._text, message._message1Time, message._rotatorText, message._message2Time);
			}

			ShowMessage(_customBigWin._text, message._text);
		}

		// Pop
		_currentBigWin.localScale = new Vector3(0.1f, 0.1f, 1);
		Tweener s0 = HOTween.To(_currentBigWin, 0.8f, new TweenParms().Prop("localScale", new Vector3(1f, 1f, 1f))
			.Ease(EaseType.Linear));
		yield return StartCoroutine(s0.WaitForCompletion());

		// Coins
		if (message._messageType == CustomBigWin.MessageType.WinAmountCountUp)
		{
			// The coin rain accompanies only payout count-ups.
			StartCoins();
		}
		
		Tweener s1 = HOTween.To(msg, stage1Time, new TweenParms().Prop("position", slowStartPos)
			.Ease(EaseType.Linear));
		yield return StartCoroutine(s1.WaitForCompletion());
		if (_currentBigWin == null)
		{
			FinalizeCustomBannerAnimation();
			yield break;
		}

		_isWaitingForInput = true;
		// The polling loop also watches for cancellation, so a hide during the wait still
		// finalizes.
		while (!_userClicked)
		{
			if (_currentBigWin == null)
			{
				FinalizeCustomBannerAnimation();
				yield break;
			}
			yield return 1;
		}	
		
		// A click during the count jumps the score to its final value and stops both credit
		// counters.
		if (_animatedTextTweener != null)
		{
			_interrupted = true;
			CompleteScoreAnimation();
			CreditBalance.instanceLastWin.StopCreditsAnimation();
			CreditBalance.instanceTotalCredits.StopCreditsAnimation();
		}
		
		// Invoke event
		if (OnUserClicked != null) 
		{ 
			OnUserClicked(); 
		}
		
		_userClicked = false;
		_isWaitingForInput = false;
		
		yield return new WaitForSeconds(stage3Time);
		
		if (_currentBigWin == null)
		{
			FinalizeCustomBannerAnimation();
			yield break;
		}
		
		_isWaitingForInput = true;
		// After a normal click the banner leaves without further input; an interrupted count needs
		// one more click.
		if (_interrupted)
		{
			while (!_userClicked)
			{
				if (_currentBigWin == null)
				{
					FinalizeCustomBannerAnimation();
					yield break;
				}
				yield return 1;
			}	
		}
		
		if (_customBigWin._fxRays != null)
		{
			_customBigWin._fxRays.Stop();
		}
		
		if (_currentBigWin == null)
		{
			FinalizeCustomBannerAnimation();
			yield break;
		}
		
		// Shrinks to 0.1 while the fader, if used, fades back to transparent over the same 0.5 s.
		Tweener s3 = HOTween.To(_currentBigWin, stage4Time, new TweenParms().Prop("localScale", new Vector3(0.1f, 0.1f, 0.1f))
			.Ease(EaseType.Linear));

		if (_customBigWinSkin._useFader)
		{
			HOTween.To(_customBigWin._fader, stage4Time, new TweenParms().Prop("color", new Color(0,0,0,0)).Ease(EaseType.Linear));
		}
		
		// Flow is released as the shrink starts, not when it ends.
		_isBlockingFlow = false;
		yield return StartCoroutine(s3.WaitForCompletion());
		if (_currentBigWin == null)
		{
			FinalizeCustomBannerAnimation();
			yield break;
		}

		_userClicked = false;
		_currentBigWin.gameObject.SetActive(false);
		_currentBigWin = null;
		FinalizeCustomBannerAnimation();
		yield break;
	}

	/// <summary>
	/// The coin loops and tween kills here repeat StopCoins' work on purpose. When a rain prefab
	/// instance exists, StopCoins only destroys it, so the pooled coins are handled here.
	/// </summary>
	private void FinalizeCustomBannerAnimation()
	{
		if (_coinsLight != null)
		{
			_coinsLight.enabled = false;
		}
		
		if (_customBigWin._fxRays != null)
		{
			_customBigWin._fxRays.transform.gameObject.SetActive(false);
		}
		
		StopCoins();
		foreach (BigWinCoin coin in  _coins)
		{
			coin.gameObject.SetActive(false);
		}
		
		foreach (Tweener tween in _coinsTweeners)
		{
			tween.Kill();
		}
		_coinsTweeners.Clear();

		_isBlockingFlow = false;
		_isWaitingForInput = false;
		_userClicked = false;
		if (OnHide != null) 
		{ 
			OnHide(); 
		}
	}

	/// <summary>
	/// Registers a click only inside an open window and closes that window, so repeated clicks
	/// count once.
	/// </summary>
	private void CustomBigWinOnClick()
	{
		if (_isWaitingForInput)
		{
			_isWaitingForInput = false;
			_userClicked = true;
		}
	}

	/// <summary>
	/// The skin is read when the next custom banner starts, for the label lookup and the fader
	/// choice.
	/// </summary>
	public void SetCustomBigWinSkin(BigWinTextSkin skin)
	{
		_customBigWinSkin = skin;
	}
	
	public CustomBigWin		_customBigWin					= null;

	public	BigWinTextSkin	_customBigWinSkin				= null;
	/// <summary>
	/// When set, StartCoins spawns this prefab at the origin instead of using the pooled coins.
	/// </summary>
	public	Transform		_coinsRainPrefab				= null;
	public	Transform		_coinsRain						= null;

	/// <summary>
	/// Each pooled coin starts at a random x between viewport −0.2 and 1.2, above the top edge
	/// (viewport y 1.5) at depth 620. It then falls 2000 units relative to its start each second,
	/// spinning, and restarts forever after a random 0 to 1 s delay.
	/// </summary>
	private void StartCoins()
	{
		if (_coinsRainPrefab)
		{
			_coinsRain = UnityEngine.Object.Instantiate(_coinsRainPrefab) as Transform;
			_coinsRain.position = new Vector3(0, 0, 0);
		}
		else
		{
			if (_coinsLight != null)
			{
				_coinsLight.enabled = true;
			}
			
			Vector3 minCoin = _bigTextCamera.ViewportToWorldPoint(new Vector3(-0.2f, 1.5f, 620f));
			Vector3 maxCoin = _bigTextCamera.ViewportToWorldPoint(new Vector3(1.2f, 1.5f, 620f));
			foreach (BigWinCoin coin in _coins)
			{
				coin.gameObject.SetActive(true);
				coin._t.position = new Vector3(UnityEngine.Random.Range(minCoin.x, maxCoin.x), UnityEngine.Random.Range(minCoin.y, maxCoin.y), minCoin.z);
						
				Tweener tween = HOTween.To(coin._t, 1.0f, new TweenParms().Prop("position", new Vector3(0,-2000,0), true).Prop("localRotation", new PlugQuaternion(new Vector3(1000, UnityEngine.Random.Range(-720f, 720f), 90), EaseType.Linear, true)).Delay(UnityEngine.Random.Range(0f,1f)).Ease(EaseType.Linear).Loops(-1, LoopType.Restart));
				_coinsTweeners.Add(tween);
				// About half the coins (integer results 2 or 3 out of 0 to 3) animate, each after
				// a random delay of 0 to 4 s.
				if (UnityEngine.Random.Range(0,4) > 1)
				{
					coin.PlayAnimation(UnityEngine.Random.Range(0.0f,4.0f));
				}
			}
		}
	}
	
	/// <summary>
	/// Destroys the rain instance when one exists; otherwise it hides the pooled coins and kills
	/// their infinite loops.
	/// </summary>
	private void StopCoins()
	{
		if (_coinsRain != null)
		{
			UnityEngine.Object.Destroy(_coinsRain.gameObject);
		}
		else
		{
			foreach (BigWinCoin coin in _coins)
			{
				coin.gameObject.SetActive(false);
			}
			
			foreach (Tweener tween in _coinsTweeners)
			{
				tween.Kill();
			}
			
			_coinsTweeners.Clear();
		}		
	}
	
	// Current score textboxes
	public float _currentTextAmount
	{
		get;
		set;
	}
	
	public static BigWinText instance;
	
	/// <summary>
	/// "N0" uses the current culture's grouping with no decimals, for example 12345 becomes
	/// "12,345".
	/// </summary>
	private void ShowScore(TextBoxProxy label, double winAmount)
	{
		ShowMessage(label, winAmount.ToString("N0"));
	}

	private void ShowMessage(TextBoxProxy label, string val)
	{
		label.text = val;
	}

	/// <summary>
	/// Resets the label to "0" and kills any unfinished count. It then tweens _currentTextAmount
	/// from 0 to winAmount with EaseInQuad after the delay. For example, 1000 over 2 s shows 250 at
	/// the 1 s mark. OnComplete clears the tweener and raises OnStopScoreAnimation.
	/// </summary>
	private void AnimateScore(TextBoxProxy label, double winAmount, float animationTime, float delay)
	{
		_animatedText = label;
		if (_animatedText != null)
		{
			_animatedText.text = "0";
		}
		if (_animatedTextTweener != null && !_animatedTextTweener.isComplete)
		{
			_animatedTextTweener.Kill();
		}
		_currentTextAmount = 0;
		_animatedTextTweener = HOTween.To(this, animationTime, new TweenParms().Prop("_currentTextAmount", winAmount).Delay(delay).Ease(EaseType.EaseInQuad).OnUpdate(CurrentTextUpdate).OnComplete(delegate
        {
            _animatedTextTweener = null;
            if (OnStopScoreAnimation != null)
            {
                OnStopScoreAnimation();
            }
        }));
	}

	/// <summary>
	/// Jumps a running count-up to its final value; it does nothing when no count is active.
	/// </summary>
	private void CompleteScoreAnimation()
	{
		if (_animatedTextTweener != null)
		{
			_animatedTextTweener.Complete();
		}
	}

	/// <summary>
	/// Passing a null TextBoxProxy clears _animatedText, so only this CCText label receives the
	/// count updates.
	/// </summary>
	private void AnimateScore(CCText label, double winAmount, float animationTime, float delay)
	{
		_animatedCCText = label;
		_animatedCCText.Text = "0";
		
		AnimateScore((TextBoxProxy)null, winAmount, animationTime, delay);
	}

	/// <summary>
	/// Runs on every tween step and writes the rounded amount to whichever labels are set.
	/// </summary>
	private void CurrentTextUpdate()
	{
		if (_animatedText != null)
		{
			_animatedText.text = _currentTextAmount.ToString("N0");
		}
		
		if (_animatedCCText != null)
		{
			_animatedCCText.Text = _currentTextAmount.ToString("N0");
		}
	}
	
	private enum MovementType
	{
		FromLastWin = 0,
		RightToLeft,
		LeftToRight
	}
}
