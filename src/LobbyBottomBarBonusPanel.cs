/*
 * Lays out a bottom-bar bonus panel on Awake and, when opened, plays a star animation. After 0.15
 * s each left star flies along a curved path to its matching right star and is reparented under a
 * right base. Meanwhile a looping coroutine pulses the title and right star bases and spins the
 * rays. RestoreStars stops every coroutine, puts the stars back under their left bases with the
 * transforms saved in Start, and scales the left bases up from zero. OnStart and OnEnd show or
 * hide the content, and the invite press raises an event.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using System;

public class LobbyBottomBarBonusPanel : LobbyBottomBarComponent {

	public Transform _rays;
	public Transform _title;
	public ParticleSystem _buttonParticles;
	public TMPro.TextMeshPro _lbbTabTimer;
	public GameObject _content;
	
	public Transform[] _leftStars;
	public Transform[] _rightStars;

	public Transform[] _leftStarBases;
	public Transform[] _rightStarBases;

	float _titleAnimCounter = 0.0f;

	public float _rayRotationSpeed = 1.0f;
	public float _titleScaleSpeed = 1.0f;
	public float _titleMaxScaleSize = 1.1f;
	public float _titleMinScaleSize = 0.95f;
	public float _starMinScaleSize = 0.95f;
	public float _starMaxScaleSize = 1.1f;
	public float _starMinUp = 100.0f;
	public float _starMaxUp = 200.0f;
	public float _starFlyTimeMin = 1.2f;
	public float _starFlyTimeMax = 1.5f;

	public SizedObject _swallowTouches;
	[SerializeField]
	private SizedObject _bg;
	[SerializeField]
	private SizedObject _bgUnder1;
	[SerializeField]
	private SizedObject _bgUnder2;

	public event Action _onInviteButtonPress;

	/// <summary>
	/// LOCAL COORDINATES FOR CORDS
	/// </summary>
	Vector3[] _leftStarsLocalPositions;
	Vector3[] _leftStarsLocalScale;
	Quaternion[] _leftStarsLocalRotation;

	protected override void Awake() {
		base.Awake();
		_rp._anchor = new Vector2(1, 0.0f);
		_rp._contentAnchor = new Vector2(0.0f, 0.0f);
		// Keeps the existing z and replaces x and y with 10 and 0.
		_rp._position = _rp._position.Map(v => {
			return new Vector3(10, 0, v.z);
		});
		_so._customModifiers = new Vector2(0.1f, 0f);
		_bg._customModifiers = new Vector2(0.1f, 0f);
		_bgUnder1._customModifiers = new Vector2(0.1f, 0f);
		_bgUnder2._customModifiers = new Vector2(0.1f, 0f);
		_swallowTouches._customModifiers = new Vector2(0.1f, 0f);
		_rp.UpdateValues();
	}

	void Start() {
		if (!HelperMethods.IsApplicationPlaying()) {
			return;
		}

		// Saved only in play mode; RestoreStars reads these arrays to put the stars back.
		_leftStarsLocalPositions = new Vector3[_leftStars.Length];
		_leftStarsLocalRotation = new Quaternion[_leftStars.Length];
		_leftStarsLocalScale = new Vector3[_leftStars.Length];

		for (int i = 0; i < _leftStars.Length; i++) {
			_leftStarsLocalPositions[i] = new Vector3(_leftStars[i].localPosition.x, _leftStars[i].localPosition.y, _leftStars[i].localPosition.z);
			_leftStarsLocalScale[i] = new Vector3(_leftStars[i].localScale.x, _leftStars[i].localScale.y, _leftStars[i].localScale.z);
			_leftStarsLocalRotation[i] = new Quaternion(_leftStars[i].localRotation.x, _leftStars[i].localRotation.y, _leftStars[i].localRotation.z, _leftStars[i].localRotation.w);
		}
	}

	public void RestoreStars() {
		StopAllCoroutines();

		for (int i = 0; i < _leftStars.Length; i++) {
			// The first half of the stars go under base 0 and the rest under base 1; with 5 stars,
			// 5/2 is 2, so indices 0–1 use base 0 and 2–4 use base 1.
			_leftStars[i].parent = _leftStarBases[i < _leftStars.Length / 2 ? 0 : 1];
			_leftStars[i].localPosition = _leftStarsLocalPositions[i];
			_leftStars[i].localScale = _leftStarsLocalScale[i];
			_leftStars[i].localRotation = _leftStarsLocalRotation[i];
		}

		for (int i = 0; i < _leftStarBases.Length; i++) {
			// The current scale is kept as the target, then the base is zeroed and tweened back to
			// it over 0.15 s, so it pops in.
			Vector3 target = new Vector3(_leftStarBases[i].localScale.x, _leftStarBases[i].localScale.y, _leftStarBases[i].localScale.z);
			_leftStarBases[i].localScale = Vector3.zero;
			HOTween.To(_leftStarBases[i], 0.15f, new TweenParms().Prop("localScale", target).Ease(EaseType.EaseOutQuad));
		}
	}

	public void StartAnimation() {
		StartCoroutine(StartAnimationCor());
	}

	IEnumerator StartAnimationCor() {
		yield return new WaitForSeconds(0.15f);
		AudioPlayer.instance.PlayRandomSoundEffect(AudioPlayer.instance._globalAudio._starAccent);
		for (int i = 0; i < _leftStars.Length; i++) {
			// _rightStars is indexed in parallel, so it needs at least as many entries as
			// _leftStars.
			StartCoroutine(MoveStar(_leftStars[i], _rightStars[i], i < _leftStars.Length / 2 ? 0 : 1));
		}
		StartCoroutine(AnimateRaysCor());

	}
	
	IEnumerator MoveStar(Transform start, Transform end, int baseIndex) {
		Vector3 startPos = start.position;
		Vector3 endPos = end.position;
		Quaternion startRot = start.localRotation;
		Quaternion endRot = end.localRotation;
		float totalTime = UnityEngine.Random.Range(_starFlyTimeMin, _starFlyTimeMax);
		float time = 0;
		float t = 0;

		Vector3 diff = (endPos - startPos).normalized;
		// Crossing the flight direction with forward gives a perpendicular in the XY plane. For a
		// flight along +x the cross is (0,-1,0), and a random height of 150 gives (0,150,0): an
		// upward arc.
		Vector3 upVec = Vector3.Cross(diff, Vector3.forward) * -UnityEngine.Random.Range(_starMinUp, _starMaxUp);

		AnimationCurve upRotateCurve = SpewManager.instance._upRotateCurve;

		while (t < 1.0f) {
			// t is computed before moving, so the first frame draws t = 0; the loop exits after
			// the frame where t reaches 1 or more.
			t = time / totalTime;

			Vector3 upMovement = Vector3.Lerp(Vector3.zero, upVec, upRotateCurve.Evaluate(t));
			// The end transform's position is read every frame, so the star follows a target that
			// moves; the start stays fixed. The z shift of -5 puts the star 5 units along -z.
			Vector3 pos = Vector3.Lerp(startPos, end.position, SpewManager.instance._prizeMoveCurve.Evaluate(t)) + upMovement;
			pos.z -= 5.0f;
			start.position = pos;
			start.localRotation = Quaternion.Lerp(startRot, endRot, SpewManager.instance._prizeMoveCurve.Evaluate(t));

			yield return 1;
			time += Time.deltaTime;
		}
		// After landing, the star keeps the end transform's local position under the right base.
		start.parent = _rightStarBases[baseIndex];
		start.localPosition = end.localPosition;
	}

	IEnumerator AnimateRaysCor() {
		_buttonParticles.Play();
		while (true) {
			_titleAnimCounter += Time.deltaTime;
			// Maps cos into 0..1, starting at 1 (full scale) when the counter is 0. The counter is
			// never reset, so a later run continues the pulse phase. With a speed of 1 the period
			// is about 6.28 s.
			float cosValue = (Mathf.Cos(_titleAnimCounter * _titleScaleSpeed) + 1.0f) / 2.0f;
			_title.localScale = Vector3.Lerp(new Vector3(_titleMinScaleSize, _titleMinScaleSize, 1), new Vector3(_titleMaxScaleSize, _titleMaxScaleSize, 1), cosValue);
			_rightStarBases[0].localScale = Vector3.Lerp(new Vector3(_starMinScaleSize, _starMinScaleSize, 1), new Vector3(_starMaxScaleSize, _starMaxScaleSize, 1), cosValue);
			// Base 1 uses a negative x scale, so it is drawn mirrored.
			_rightStarBases[1].localScale = Vector3.Lerp(new Vector3(-_starMinScaleSize, _starMinScaleSize, 1), new Vector3(-_starMaxScaleSize, _starMaxScaleSize, 1), cosValue);
			_rays.transform.Rotate(0, 0, _rayRotationSpeed * Time.deltaTime);
			// The loop ends only once the rays are inactive in the hierarchy, and only after this
			// frame's changes have been applied.
			if (!_rays.gameObject.activeInHierarchy) {
				yield break;
			}
			yield return 1;
		}
	}

	public void OnStart(bool isOpen) {
		// Content is switched on as an opening starts and off only when a closing ends.
		if (isOpen) {
			_content.SetActive(isOpen);
			StartAnimation();
		}
	}

	public void OnEnd(bool isOpen) {
		if (!isOpen) {
			_content.SetActive(isOpen);
		}
	}

	public void InviteFriendsButtonPressed() {
		if (_onInviteButtonPress != null) {
			_onInviteButtonPress();
		}
	}
}
