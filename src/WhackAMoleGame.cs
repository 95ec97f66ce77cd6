/*
 * Runs a whack-a-mole bonus round. On the first Update it instantiates the setup prefab under
 * _backgroundRoot and takes the ball and target prefabs from it. It then creates one target per
 * WhackAMoleTargetConfig found in its children, loads the payout table, draws the allowed hit
 * count and starts the countdown. After the countdown, targets pop up at spaced intervals, each
 * randomly hittable or not. A click launches a ball, and a target still visible when the ball
 * arrives counts as hit and is paid from the payout table and last bet; reaching the allowed hits
 * hides the remaining hittable targets and ends the round.
 */
using UnityEngine;

using System;
using System.Xml.Serialization;
using System.Collections.Generic;

using Facebook.MiniJSON;

using FeatherSdk;
using Json = Facebook.MiniJSON.Json;

using com.FenleRex.FromSlotsFw.DataPersistance;
using ClientModel;

public class WhackAMoleGame : MiniGameBase
{
	public static WhackAMoleGame instance;

	public float _ballAnimationTime = 0.3f;

	public Transform _ballStart;

	public TextAsset _configWeights;

	public TextAsset _configPayout;

	/// <summary>
	/// Until this many targets have been shown, each new one is hittable with _earlyChanceToHit;
	/// after that, with _chanceToHit.
	/// </summary>
	public int _numTargetsMustSee = 5;

	/// <summary>
	/// When set, Start overwrites the setup prefab with it.
	/// </summary>
	public GameObject _testGameSetup;

	public float _chanceToHit = 0.5f;

	public float _earlyChanceToHit = 0.2f;

	public GameObject _hitParticlesPrefab;

	public CountdownAnimator _countdown;

	public Transform _backgroundRoot;

	private GameObject _ballPrefab;

	private GameObject _targetPrefab;

	private GameObject _gameSetupPrefab;

	bool _isGameIntitialized;

	bool _isGameStarted;

	List <WhackAMoleTarget> _targets = new List <WhackAMoleTarget> ();

	[SerializeField] private float _timeBetweenTargetShow = 0.7f;

	[SerializeField] private float _minShowTimeNoHit = 2.8f;
	[SerializeField] private float _maxShowTimeNoHit = 6.9f;
	[SerializeField] private float _minShowTimeHit = 8.5f;
	[SerializeField] private float _maxShowTimeHit = 11.5f;

	WhackAMoleTargetConfig[] _targetsConfigs;

	int _numTargetsSeen = 0;

	int _targetsHit = 0;

	int _coinsPayed = 0;

	float _timeBetweenTargetShowElapsed = 0.0f;

	Dictionary <int, float> _payoutTable = new Dictionary <int, float> ();

	/// <summary>
	/// Drawn from _configWeights at startup; reaching it ends the round.
	/// </summary>
	int _numTargetsToHit = 0;

	URandom.ShuffleBagCollection<int> _targetsShuffleBag;
	
	public void SetGameSetup(GameObject setup)
	{
		_gameSetupPrefab = setup;
	}
	
	protected override void Awake ()
	{
		// Skipped outside play mode, so editor instances never claim the static instance.
		if (!Application.isPlaying)
		{
			return;
		}

		instance = this;

		base.Awake ();
	}

	// Use this for initialization
	protected override void Start ()
	{

		if (!Application.isPlaying)
		{
			return;
		}

		if (_testGameSetup != null)
		{
			_gameSetupPrefab = _testGameSetup;
		}

		base.Start ();
	}
	
	// Update is called once per frame
	void Update ()
	{
		if (!_isGameIntitialized)
		{
			_isGameIntitialized = true;

			if (_gameSetupPrefab != null)
			{
				GameObject setupObj = GameObject.Instantiate(_gameSetupPrefab) as GameObject;
				setupObj.transform.parent = _backgroundRoot;
				setupObj.transform.localPosition = Vector3.zero;

				WhackAMoleSetup setup = setupObj.GetComponent <WhackAMoleSetup>();
				_ballPrefab = setup._ballPrefab;
				_targetPrefab = setup._targetPrefab;
			}
			else
			{
				Debug.LogError ("Setup for Whack-A-Mole game not set");
			}

			if (_countdown == null)
			{
				_countdown = GetComponent <CountdownAnimator>();
			}
			
			if (_countdown != null)
			{
				// Subscribed before Animate is called, so the completion that sets _isGameStarted
				// is received.
				_countdown.OnCountdownComplete += OnCountdownComplete;
			}

			// CreateTargets needs _targetPrefab from the setup above; without a setup no targets
			// exist.
			CreateTargets ();
			ReadPayoutTable ();

			_numTargetsToHit = ReadNumberCanBeHit ();

			if (_countdown != null)
			{
				_countdown.Animate();
			}
		}

		if (_isGameStarted && !_endingGame)
		{
			_timeBetweenTargetShowElapsed += Time.deltaTime;

			if (_timeBetweenTargetShowElapsed >= _timeBetweenTargetShow)
			{
				if (ShowNextTarget ())
				{
					// Restarting from a random offset between -0.3 and 0.3 varies the gap: with
					// the default 0.7 it falls between 0.4 and 1.0 seconds.
					_timeBetweenTargetShowElapsed = UnityEngine.Random.Range (-0.3f, 0.3f);
				}
			}
		}

		// after _numTargetsToHit we just hide all unhit targets and end the game
		if (_targetsHit >= _numTargetsToHit)
		{
			// Targets without a ball in flight hide after a random delay of 0.5 to 2 seconds.
			for (int i = 0; i < _targets.Count; i++)
			{
				WhackAMoleTarget tg = _targets[i];

				if (tg._canBeHit)
				{
					tg._canBeHit = false;

					if (tg._ball != null)
					{
						// it will soon arrive, let it to play animation
						tg.Hide();
					}
					else
					{
						tg.Hide(UnityEngine.Random.Range (0.5f, 2.0f));
					}
				}
			}

			StartCoroutine (EndGame (2.5f, true, null));
		}
	}

	void FixedUpdate ()
	{
	}

	protected override void AfterShow()
	{
	}
	
	struct ShowTargetQueueEntry
	{
		public int _index;
		public WhackAMoleTarget _target;

		public ShowTargetQueueEntry (int index, WhackAMoleTarget tg)
		{
			_index = index;
			_target = tg;
		}
	}

	void CreateTargets ()
	{
		if (_targetPrefab == null)
		{
			Debug.LogError ("Target prefab is null");
			return;
		}

		// Each target is placed under its config's parent, with the config's position, rotation
		// and scale.
		_targetsConfigs = GetComponentsInChildren <WhackAMoleTargetConfig>();

		for (int i = 0; i < _targetsConfigs.Length; i++)
		{
			WhackAMoleTargetConfig conf = _targetsConfigs[i];

			GameObject tgObj = GameObject.Instantiate (_targetPrefab) as GameObject;

			if (tgObj != null)
			{
				WhackAMoleTarget target = tgObj.GetComponent <WhackAMoleTarget>();

				if (target != null)
				{
					target.transform.parent = conf.transform.parent;
					target.transform.position = conf.transform.position;
					target.transform.rotation = conf.transform.rotation;
					target.transform.localScale = conf.transform.localScale;

					target.InitWithConfig (conf);

					target.OnClick += TargetOnClick;
					target.OnHide += TargetOnHide;
					
					_targets.Add (target);
				}
			}
		}

		// prepare shuffle bag
		_targetsShuffleBag = new URandom.ShuffleBagCollection<int> (Brain.instance._secureRnd._rand);

		// The bag holds each target index once and feeds ShowNextTarget.
		for (int i = 0; i < _targets.Count; i++)
		{
			_targetsShuffleBag.Add (i);
		}
	}

	bool ShowNextTarget ()
	{
		for (int i = 0; i < _targets.Count; i++)
		{
			// At most one draw per target is made. The first drawn target that is hidden and has
			// no ball is shown; if none qualifies, nothing appears this time.
			WhackAMoleTarget tg = _targets [_targetsShuffleBag.Next ()];

			if (!tg.isVisible && tg._ball == null)
			{
				// target can be hit?
				_numTargetsSeen++;

				float r = UnityEngine.Random.Range (0.0f, 1.0f);

				// The counter is raised before this test. With the default of 5, the first four
				// targets use the early chance and the fifth onward use the normal one.
				if (_numTargetsSeen >= _numTargetsMustSee)
				{
					tg._canBeHit = (r <= _chanceToHit) ? true : false;
				}
				else
				{
					tg._canBeHit = (r <= _earlyChanceToHit) ? true : false;
				}

				tg.Show (TargetShowTime (tg._canBeHit));
				break;
			}
		}

		return true;
	}

	bool TargetCanBeHit (int index)
	{
		if (_endingGame)
		{
			return false;
		}

		return true;
	}

	float TargetShowTime (bool canBeHit)
	{
		float time = canBeHit ? UnityEngine.Random.Range (_minShowTimeNoHit, _maxShowTimeNoHit) : UnityEngine.Random.Range (_minShowTimeHit, _maxShowTimeHit);

		return time;
	}
	
	void OnCountdownComplete (CountdownAnimator sender)
	{
		_isGameStarted = true;
	}

	void TargetOnClick (WhackAMoleTarget target)
	{
		// Already-hit targets and targets with a ball in flight ignore further clicks.
		if (target.IsHit() || target._ball != null)
		{
			return;
		}

		if (_ballPrefab == null)
		{
			Debug.LogError ("Ball prefab is null");
			return;
		}

		GameObject ballObj = GameObject.Instantiate (_ballPrefab) as GameObject;

		if (ballObj != null)
		{
			ballObj.transform.parent = _ballStart.transform.parent;
			ballObj.transform.localPosition = _ballStart.transform.localPosition;

			WhackAMoleBall ball = ballObj.GetComponent <WhackAMoleBall>();

			if (ball != null)
			{
				ball.OnArrive += BallOnArrive;
				ball.Animate (target, _ballAnimationTime);
			}
		}

		// Example: with 5 allowed hits, 3 already scored and only 4 targets seen, this click is
		// turned into a miss.
		if (_targetsHit >= (_numTargetsToHit - 2) && _numTargetsSeen < _numTargetsMustSee)
		{
			// do not hit after this
			target._canBeHit = false;
		}

		// The hide delay is 20 to 70 percent of the ball animation time. The target is therefore
		// normally invisible before the ball arrives, and BallOnArrive then treats the shot as a
		// miss.
		if (!target._canBeHit)
		{
			// "MISSED" case, hide target soon
			target.Hide (UnityEngine.Random.Range (_ballAnimationTime * 0.2f, _ballAnimationTime * 0.7f));
		}
	}

	void TargetOnHide (WhackAMoleTarget target)
	{
	}

	void BallOnArrive (WhackAMoleBall ball)
	{
		if (ball.target.isVisible)
		{
			OnTargetHit (ball.target, ball);
		}
		else
		{
			OnTargetMissed (ball.target);
		}
	}

	void OnTargetHit (WhackAMoleTarget target, WhackAMoleBall ball)
	{
		// IsHit turns true as soon as Hide with hit set starts, so a second ball cannot count the
		// same target twice.
		if (!target.IsHit())
		{
			_targetsHit++;

			// Multipliers are cumulative. With a bet of 100 and table entries 0.1 and 0.5, the
			// first hit pays 10 and the second pays 50 - 10 = 40. The running total keeps only the
			// integer part.
			double coins = (this.PayoutMultiplier (_targetsHit) * SlotMachine.instance._model._lastBetAmount) - _coinsPayed;
			_coinsPayed += (int) coins;

			this.AddCoins (coins);

			target.Hide (0.0f, true);

			if (_hitParticlesPrefab != null)
			{
				GameObject hitPartObj = GameObject.Instantiate(_hitParticlesPrefab, ball.transform.position + new Vector3(0,0,30.0f), Quaternion.identity) as GameObject;
				
				if (hitPartObj)
				{
					hitPartObj.transform.parent = this.transform;
					hitPartObj.transform.localScale = target.transform.localScale;
				}
			}
		}
	}

	void OnTargetMissed (WhackAMoleTarget target)
	{
	}

	void AddCoins (double coins)
	{
		_totalCoinsCreditBalance.AddCredits (coins, true, false, CreditBalanceModel.Giver.Normal);
	}

	int ReadNumberCanBeHit()
	{
		string fileText = _configWeights.text;

		int result = 0;

		if (fileText != null)
		{
			URandom.ShuffleBagCollection<int> bag = new URandom.ShuffleBagCollection<int>(Brain.instance._secureRnd._rand);

			// Each line is "value count", split on spaces or commas, and adds value count times:
			// "3 2" and "5 1" give a bag of 3, 3, 5. Lines of other shapes are skipped.
			string[] allLines = fileText.Split(new string[]{"\r\n", "\n"}, StringSplitOptions.RemoveEmptyEntries);
			foreach( string strLine in allLines )
			{
				string[] lineParts = strLine.Split(new string[]{" ", ","}, StringSplitOptions.RemoveEmptyEntries);
				if( lineParts.Length == 2 )
				{
					int index = int.Parse(lineParts[0]);
					int count = int.Parse(lineParts[1]);
					
					for( int i = 0; i < count; i++ )
					{
						bag.Add(index);
					}
				}
				result++;
			}

			// after this, shuffle bag will be uniform
			for( int i = 0; i < 25; ++i )
			{
				bag.Next();
			}
			
			// The 26th draw, after 25 discarded ones, becomes the allowed hit count.
			return bag.Next();
		}

		result = 3;	// default value 

		return result;
	}

	void ReadPayoutTable ()
	{
		string fileText = _configPayout.text;

		if (fileText != null)
		{
			// Lines are "hitNumber multiplier". A repeated hit number keeps its last value, and
			// lines of other shapes are skipped.
			string[] allLines = fileText.Split(new string[]{"\r\n", "\n"}, StringSplitOptions.RemoveEmptyEntries);
			foreach( string strLine in allLines )
			{
				string[] lineParts = strLine.Split(new string[]{" ", ","}, StringSplitOptions.RemoveEmptyEntries);
				if( lineParts.Length == 2 )
				{
					int hitNum = int.Parse(lineParts[0]);
					float amount = float.Parse(lineParts[1], System.Globalization.CultureInfo.InvariantCulture);

					if (_payoutTable.ContainsKey (hitNum))
					{
						_payoutTable [hitNum] = amount;
					}
					else
					{
						_payoutTable.Add (hitNum, amount);
					}
				}
			}
		}
	}


	float PayoutMultiplier (int hitNum)
	{
		if (_payoutTable.ContainsKey (hitNum))
		{
			return _payoutTable [hitNum];
		}

		// A hit number missing from the table logs an error and uses a built-in multiplier for
		// hits 1 to 8; any other hit pays 0.
		Debug.LogError ("Payout table not loaded, using default values");

		switch (hitNum)
		{
		case 1:
			return 0.1f;

		case 2:
			return 0.5f;

		case 3:
			return 1.0f;

		case 4:
			return 2.0f;

		case 5:
			return 3.0f;

		case 6:
			return 5.0f;

		case 7:
			return 10.0f;

		case 8:
			return 20.0f;
		}

		return 0.0f;
	}
}
