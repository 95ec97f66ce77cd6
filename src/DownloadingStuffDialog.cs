/*
 * Loading dialog shown while a cloud save downloads: three coins spin until the save is ready, and
 * then an OK button lets the player continue. SetDialogState switches between the downloading
 * layout and the ready layout. The SetWaiting and SetSave methods change the message only when the
 * matching state is already set. Pressing OK runs the registered callback once and lets Advance
 * report that the dialog may close. On destruction, a debug tracking event records the final
 * state, the texts and how long the dialog lived.
 */
using System;
using UnityEngine;

public class DownloadingStuffDialog : FullScreenWindow
{
	/// <summary>
	/// Set in Awake and cleared in OnDestroy, so callers must check it for null.
	/// </summary>
	public static DownloadingStuffDialog instance;
	public TripleTextBox _text;
	public TripleTextBox _statusText;
	public TripleTextBox _titleText;
	public TripleTextBox _errorText;
	public Transform[] _coins;
	public Vector3[] _coinRotations;
	public GameObject _okButton;

	public DownloadingStuffDialogState _state;
	public Action _onOkButtonPressed;

	private bool _readyToClose;

	private float _dialogStartedTime;

	

	public override void Awake()
	{
		instance = this;
		base.Awake();

		// This is the start point for the duration logged from OnDestroy.
		_dialogStartedTime = Time.time;
	}

	private void OnDestroy()
	{
		instance = null;
		float duration = Time.time - _dialogStartedTime;
		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug)
		{
			sub1 = TrackingEventSub1.loading_message,
			sub6 = _state.ToString(),
			val = duration,
			txt_val = "[" + _text.Text + "] [" + _errorText.Text + "]",
			cnt = 1
		}, true);
	}

	public override void Start()
	{
		base.Start();
		DoneLoading();
	}

	private void Update()
	{
		float speedScale = 1.0f;
		// Indexes 0 to 2 are read directly, so _coins and _coinRotations each need at least three
		// entries.
		_coins[0].Rotate(_coinRotations[0] * Time.deltaTime * speedScale);
		_coins[1].Rotate(_coinRotations[1] * Time.deltaTime * speedScale);
		_coins[2].Rotate(_coinRotations[2] * Time.deltaTime * speedScale);
	}

	public override void Hide()
	{
		base.Hide();
	}

	public override void Hide(bool overrideAdvance)
	{
		base.Hide(overrideAdvance);
	}

	public override void HideOrHideImmediately(bool runPendingActions = true)
	{
		base.HideOrHideImmediately(runPendingActions);
	}

	public override void HideImmediately()
	{
		base.HideImmediately();
	}

	private void BlackClicked()
	{
	}

	public void DownloadStatus(int status)
	{
		// A status of 42 shows as "42%", and any earlier error text is cleared.
		_statusText.Text = string.Format("{0}%", status);
		_errorText.Text = string.Empty;
	}

	public void SetDialogState(DownloadingStuffDialogState state)
	{
		_state = state;
		_errorText.Text = string.Empty;
		// DownloadingSaveReloadAutomatically leaves the button, the percentage and the coins
		// untouched; only the state and the error text change.
		if (state == DownloadingStuffDialogState.DownloadingSave)
		{
			_okButton.SetActive(false);
			_statusText.gameObject.SetActive(true);
			_statusText.Text = "0%";
			SetCoinStatus(true);
		}
		else if (state == DownloadingStuffDialogState.DownloadedSaveReadyToLoad)
		{
			_okButton.SetActive(true);
			_statusText.gameObject.SetActive(false);
			SetCoinStatus(false);
		}
	}

	private void SetCoinStatus(bool status)
	{
		// Unity's overloaded null check catches a destroyed dialog or coin, so a late call returns
		// quietly instead of throwing.
		if (this == null || gameObject == null)
		{
			return;
		}
		foreach (Transform coin in _coins)
		{
			if (coin != null && coin.gameObject != null)
			{
				coin.gameObject.SetActive(status);
			}
		}
	}

	public void SetWaitingForGuid()
	{
		// Calls made in any other state are ignored, so SetDialogState must come first.
		if(	_state == DownloadingStuffDialogState.DownloadingSave
			|| _state == DownloadingStuffDialogState.DownloadingSaveReloadAutomatically)
		{
			_text.Text = "Waiting for Cloud sync to finish.";
			_titleText.Text = "Cloud Sync";
		}
	}

	public void SetSaveDownloading()
	{
		if(	_state == DownloadingStuffDialogState.DownloadingSave
			|| _state == DownloadingStuffDialogState.DownloadingSaveReloadAutomatically)
		{
			_text.Text = "Now syncing your game with the Cloud.";
			_titleText.Text = "Cloud Sync";
		}
	}

	public void SetSaveDownloadedReadyToReload()
	{
		if (_state == DownloadingStuffDialogState.DownloadedSaveReadyToLoad)
		{
			_text.Text = "We found your existing game on our servers. Press \"OK\" to load your saved game.";
			_titleText.Text = "Cloud Sync";
		}
	}

	private void OkButtonPressed()
	{
		_readyToClose = true;
		// The callback is cleared after it runs, so repeated taps invoke it only once.
		if (_onOkButtonPressed != null)
		{
			_onOkButtonPressed();
			_onOkButtonPressed = null;
		}
	}

	private void FeedbackButtonPressed()
	{
		string dimension = _state.ToString();
		OptionsScreen.ShowFaq(_errorText.Text, dimension);
	}

	protected override bool Advance()
	{
		// Never close while transitioning in/out
		if (_inStateTransition)
		{
			return true;
		}
		// Once OK has set _readyToClose, this returns false.
		return !_readyToClose;
	}

	public enum DownloadingStuffDialogState
	{
		DownloadingSave = 1,
		DownloadedSaveReadyToLoad = 2,
		DownloadingSaveReloadAutomatically = 3
	}
}
