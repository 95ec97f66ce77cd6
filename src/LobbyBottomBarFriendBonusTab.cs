/*
 * A bottom-bar tab that shows a timer or a ready indicator, driven by Bonus ready and collected
 * events. While the tab is ready, it runs the spin animation unless Toggle has halted it. Toggle
 * also rotates the arrow.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
public class LobbyBottomBarFriendBonusTab : LobbyBottomBarComponent {

	public LobbyBottomBarSpin _spin;
	public GameObject _timerObject;
	public GameObject _readyObject;

	public Transform[] _starBases;
	public Transform[] _stars;

	bool _isHalt = false;

	public Transform _arrow;

	public TMPro.TextMeshPro _timer;

	bool _isReady {
		get {
			return _readyObject.activeInHierarchy;
		}
	}

	public event Action _onTabPressed;

	protected override void Awake() {
		base.Awake();
		_readyObject.SetActive(false);
		_timerObject.SetActive(true);
	}

	public void Start() {
		Bonus.instance._onBonusCollected += Bonus_onCollected;
		Bonus.instance._onBonusReady += Bonus_onReady;
		// Checks the login state before subscribing, so an already-connected session shows the
		// ready state at once.
		if (SocialNetworkFacebook._loggedIn) {
			SocialNetworkFacebook__onFbConnected();
		}
		SocialNetworkFacebook._onFbConnected += SocialNetworkFacebook__onFbConnected;
	}

	void OnDestroy() {
		Bonus.instance._onBonusCollected -= Bonus_onCollected;
		Bonus.instance._onBonusReady -= Bonus_onReady;
		SocialNetworkFacebook._onFbConnected -= SocialNetworkFacebook__onFbConnected;
	}

	void SocialNetworkFacebook__onFbConnected() {
		if (Bonus.instance._IsBonusReady) {
			Bonus_onReady();
		}
	}

	void StartAnimation() {
		if (!_isHalt) {
			_spin.StartAnimation();
		}
	}

	void StopAnimation() {
		_spin.StopAnimation();
	}

	public void Bonus_onReady() {
		_readyObject.SetActive(true);
		_timerObject.SetActive(false);
		// Stopping first restarts the spin from the beginning; StartAnimation skips it while the
		// tab is halted.
		StopAnimation();
		StartAnimation();
	}

	void Bonus_onCollected() {
		StopAnimation();
		_readyObject.SetActive(false);
		_timerObject.SetActive(true);
	}

	public void Toggle(bool isOn, float duration, float delay) {
		_isHalt = isOn;
		// _isReady reads whether the ready object is active in the hierarchy, so halt and resume
		// are only sent while that object is showing.
		if (_isReady) {
			if (isOn) {
				_spin.HaltAnimation();
			} else {
				_spin.ResumeAnimation();
			}
		}

		// Turns the arrow to 180° when open and back to 0° when closed.
		Holoville.HOTween.HOTween.To(_arrow, duration, new Holoville.HOTween.TweenParms()
			.Prop("rotation", new Vector3(0, 0, isOn ? 180 : 0))
			.Delay(delay)
			.Ease(Holoville.HOTween.EaseType.EaseInOutQuad)
		);
	}

	public void OpenFriendButtonPressed() {
		if (_onTabPressed != null) {
			_onTabPressed();
		}
	}	
}
