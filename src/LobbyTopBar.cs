/*
 * Runs the top bar shared by the lobby and slot screens. It moves and tweens the credit balance
 * between the lobby, game and tournament anchors, passes button presses on to UiManager, and keeps
 * a notification badge in step with the support notification count. Awake registers the static
 * instance, hides the debug buttons, sets up the background and starts a coroutine. That coroutine
 * waits for DataPersister to finish loading, then destroys the debug buttons and starts the key
 * manager. Start hides the back and quit buttons, snaps the balance to the lobby anchor and
 * subscribes the badge to count events. MoveAboveBlack shifts the bar 950 units along z and uses
 * _aboveBlack so that only real changes apply the shift.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;
using Holoville.HOTween.Plugins;

public class LobbyTopBar : MonoBehaviour
{
	public UIComponent _mainScreenTop;
	public tk2dFcButtonWrapper[] _buttons;
	public tk2dFcButtonWrapper _backButton;
	public tk2dFcButtonWrapper _quitButton;
	public Transform _coinBankFlyTarget;
	public Transform _addCreditsButton;
	public Transform _optionsButton;
	public Transform _infoButton;
	public Transform _paytableButton;
	public Transform _collectionButton;
	public NotificationBadge _notifBadge;
	public tk2dSlicedSprite _background;
	public RelativePosition _bgRP;
	public SizedObject _bgSO;
	public Transform _creditBalanceLobbyPos;
	public Transform _creditBalanceGamePos;
	public Transform _creditBalanceTournamentPos;
	public CreditBalance _creditBalance;
	public Transform _coinHitFxPos;
	public GameObject _debugPrizeWheelButton;
	public GameObject _debugTournamentButton;
	public tk2dTextMesh _devModeText;
	public KeyManager _keyManager;
	public KeyManagerUI _keyManagerUI;
	/// <summary>
	/// Assigned in Awake, so it holds whichever LobbyTopBar woke most recently.
	/// </summary>
	public static LobbyTopBar instance;
	/// <summary>
	/// Current depth state. MoveAboveBlack applies its ±950 z shift only when the requested state
	/// differs from this value, which keeps the shift from stacking.
	/// </summary>
	public bool _aboveBlack;


	private void Awake()
	{
		instance = this;
		if (_debugPrizeWheelButton != null)
		{
			_debugPrizeWheelButton.SetActive(false);
		}
		if (_debugTournamentButton != null)
		{
			_debugTournamentButton.SetActive(false);
		}
		if (_bgSO != null)
		{
			// Set before the relative position below is refreshed, so that refresh runs after the
			// modifier change.
			_bgSO._customModifiers = new Vector2(1f, 0f);
		}
		if (_bgRP != null)
		{
			_bgRP.UpdateValues();
		}
		// _devModeText must be assigned in the inspector, because it is used here without a null
		// check. The text object is then destroyed and the field is cleared.
		_devModeText.gameObject.SetActive(false);
		Destroy(_devModeText.gameObject);
		_devModeText = null;
		StartCoroutine(DelayedStart());
	}

	private System.Collections.IEnumerator DelayedStart()
	{
		// Polls once per frame until DataPersister exists and reports _loadedData. Yielding 1 only
		// waits a frame.
		while (DataPersister.instance == null || !DataPersister.instance._loadedData)
		{
			yield return 1;
		}
		// After this, EnableDebugButtons finds these fields null once destruction completes, so
		// its null checks skip them.
		Destroy(this._debugPrizeWheelButton);
		Destroy(this._debugTournamentButton);
		if (this._keyManager != null)
		{
			this._keyManager.DelayedStart();
		}
		yield break;
	}

	private void Start()
	{
		// A duration of 0 hides the back button instantly.
		_backButton.Show(status: false, 0f);
		if (_quitButton != null)
		{
			_quitButton.Show(status: false, 0f);
		}
		MoveCreditBalanceToLobbyPos();
		if (_notifBadge != null)
		{
			_notifBadge.gameObject.SetActive(true);
			// Later count events update the badge directly. The call below fills in the current
			// count at once instead of waiting for the first event.
			FCHelpshift.instance._onGetNotificationCount += _notifBadge.SetBadgeNumber;
			UpdateCustomerSupportBadgeCount();
		}
	}

	public void UpdateCustomerSupportBadgeCount()
	{
		if (_notifBadge != null)
		{
			// The badge shows the count from the delta:false query. A count of zero or less hides
			// the badge.
			_notifBadge.SetBadgeNumber(FCHelpshift.instance._support.getNotificationCount(delta: false));
			FCHelpshift.instance._support.getNotificationCount(delta: true);
		}
	}

	/// <summary>
	/// Hides the back button and moves the balance to the game anchor. When immediately is false,
	/// it tweens there linearly over 0.4 s.
	/// </summary>
	public void SetupForSlots(bool immediately = true)
	{
		_backButton.Show(false, 0f);
		MoveCreditBalanceToGamePos(immediately);
	}

	public void SetupForLobby(bool immediately = true)
	{
		_backButton.Show(false, 0f);
		// The balance snaps to the lobby anchor here, with the default immediately = true.
		MoveCreditBalanceToLobbyPos();
	}

	public void SetupTournamentMode()
	{
		// Tournament mode changes only the balance's scale, to match the tournament anchor's
		// localScale. The balance's position stays where it is.
		HOTween.To(_creditBalance.transform, 0.4f, 
			new TweenParms().Prop("localScale", _creditBalanceTournamentPos.localScale)
			.Ease(EaseType.Linear));
		if (_collectionButton != null)
		{
			_collectionButton.gameObject.SetActive(false);
		}
	}

	public void EndTournamentMode()
	{
		// Reverses SetupTournamentMode by tweening the scale back to 1 over 0.2 s and showing the
		// collection button again.
		HOTween.To(_creditBalance.transform, 0.2f, 
			new TweenParms().Prop("localScale", new Vector3(1f, 1f, 1f))
			.Ease(EaseType.Linear));
		if (_collectionButton != null)
		{
			_collectionButton.gameObject.SetActive(true);
		}
	}

	public void MoveAboveBlack(bool aboveBlack, bool moveXp = true)
	{
		if (aboveBlack != _aboveBlack)
		{
			_aboveBlack = aboveBlack;
			// Example: going from false to true moves the bar by -950 on z, and going back moves
			// it by +950, so a round trip returns it to its start. Calling twice with true moves
			// it only once.
			base.transform.Translate(0f, 0f, _aboveBlack ? (-950f) : 950f);
			_optionsButton.gameObject.SetActive(!_aboveBlack);
			if (moveXp)
			{
				// Paired calls must pass the same moveXp value. Otherwise the XP display ends up
				// 950 units out of step with the bar.
				ExpManager.instance.transform.Translate(0f, 0f, aboveBlack ? (-950f) : 950f);
			}
			// Gives the background's stored relative-position offset the same z shift as the bar
			// itself.
			_bgRP._position += new Vector3(0f, 0f, aboveBlack ? (-950f) : 950f);
		}
	}

	public void MoveCreditBalanceToGamePos(bool immediately = true)
	{
		MoveGameObjectToPos(_creditBalance.transform, _creditBalanceGamePos, immediately);
	}

	public void MoveCreditBalanceToLobbyPos(bool immediately = true)
	{
		MoveGameObjectToPos(_creditBalance.transform, _creditBalanceLobbyPos, immediately);
	}

	/// <summary>
	/// Does nothing when desiredPos is null. Otherwise it either sets the world position at once or
	/// tweens it linearly over animationTime. The tween target is the anchor's position at call
	/// time, so later movement of the anchor is not followed.
	/// </summary>
	private void MoveGameObjectToPos(Transform button, Transform desiredPos, bool immediately = true, float animationTime = 0.4f)
	{
		if (desiredPos != null)
		{
			if (immediately)
			{
				button.position = desiredPos.position;
			}
			else
			{
				HOTween.To(button, animationTime, new TweenParms()
					.Prop("position", desiredPos.position)
					.Ease(EaseType.Linear));
			}
		}
	}

	private void ShowPaytable()
	{
		// A static value that FullScreenWindow reads. It has to be set before ShowPaytable runs.
		FullScreenWindow._sExpandFromPosition = _paytableButton.transform;
		UiManager.instance.ShowPaytable(PaytablePage.Layout.None, 0);
	}

	private void ShowVIPMainWindow()
	{
		UiManager.instance.ShowVIPMainWindow();
	}

	private void ShowPrizeWheel()
	{
		// Random.Range with int arguments excludes the upper bound, so the wheel gets a value from
		// 1 to 6.
		UiManager.instance.ShowBonusWheelWindow(UnityEngine.Random.Range(1, 7), true);
	}

	public void BackButtonPressed()
	{
		UiManager.instance.BackButtonPressed();
	}

	public void AddCreditsButton()
	{
		UiManager.instance.AddCreditsButton(this._addCreditsButton, false);
	}

	public void OptionsButtonPressed()
	{
		UiManager.instance.OptionsButtonPressed();
	}

	public void QuitButtonPressed()
	{
		UiManager.instance.QuitButtonPressed();
	}

	public void EnableDebugButtons(bool status)
	{
		// Non-admins always get false, so only an admin can switch the debug buttons on.
		if (!DataPersister.IsAdmin)
		{
			status = false;
		}
		if (this._debugPrizeWheelButton != null)
		{
			this._debugPrizeWheelButton.SetActive(status);
		}
		if (this._debugTournamentButton != null)
		{
			this._debugTournamentButton.SetActive(status);
		}
		this.ToggleDevModeText(status);
	}

	public void ToggleDevModeText(bool status)
	{
	}

	public void DebugTournamentButtonPressed()
	{
		TournamentDataManager.instance.LoadTournaments(false);
	}

	public void RunExpandAnimation(float duration = 0.5f)
	{
	}

	public void RunCollapseAnimation(float duration = 0.5f)
	{
	}
}
