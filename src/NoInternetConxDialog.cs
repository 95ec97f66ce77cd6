/*
 * Shows a full-screen dialog in one of three modes: lost connection (the default), generic error,
 * or a not-an-error message. In the default mode, Update asks RemoteSaves to check the connection
 * every 10 s, starting 3 s after Awake, and Advance depends on RemoteSaves._connected. The Hide
 * and HideImmediately overrides clear the static instance and run the stored callback once through
 * RunCb. On destroy, unless the dialog is in not-an-error mode, it uploads a tracking event with
 * how long it was open.
 */
using System;
using ZENLANIX;
using UnityEngine;

public class NoInternetConxDialog : FullScreenWindow
{
	public static NoInternetConxDialog instance;
	public GameObject _getHelp;
	public TripleTextBox _text;
	public tk2dTextMesh _buttonText;
	public bool _genericError;
	public bool _notAnError;
	public string _realError = string.Empty;
	/// <summary>
	/// A one-shot callback. RunCb clears it after calling it, so repeated hide calls run it only
	/// once.
	/// </summary>
	private Action _cb;
	private float _dialogStartedTime;
	private float _nextCheckTime;

	public override void Awake()
	{
		NoInternetConxDialog.instance = this;
		base.Awake();
		this._dialogStartedTime = Time.time;
		this._nextCheckTime = Time.time + 3f;
	}

	public override void Start()
	{
		NoInternetConxDialog.instance = this;
		base.Start();
		base.DoneLoading();
	}

	private void OnDestroy()
	{
		base.StopAllCoroutines();
		NoInternetConxDialog.instance = null;
		// Seconds the dialog was open. For example, opened at 12.0 and destroyed at 20.5 gives
		// 8.5.
		float valF = Time.time - this._dialogStartedTime;
		if (!this._notAnError)
		{
			TrackingEvent ev = new TrackingEvent(TrackingEventCategory.debug)
			{
				sub1 = TrackingEventSub1.loading_message, 
				sub6 = (!this._genericError) ? "NoInternetConx" : "GenericError", 
				val = valF, 
				cnt = 1.0
			};
			TrackingEngine.UploadEvent(ev, true);
		}
	}

	private void Update()
	{
		// Only the lost-connection mode polls. Both of the other modes leave the connection alone.
		if (!this._notAnError && !this._genericError)
		{
			if (Time.time >= this._nextCheckTime)
			{
				NoInternetConxDialog.instance = this;
				RemoteSaves.instance.CheckConnection(null);
				this._nextCheckTime = Time.time + 10f;
			}
		}
	}

	private void RetryConnection()
	{
		if (this._genericError)
		{
			// base.HideImmediately skips this class's override, so RunCb does not run here. The
			// callback is invoked directly below instead.
			base.HideImmediately();
			NoInternetConxDialog.instance = null;
			if (this._cb != null)
			{
				this._cb();
			}
		}
		else
		{
			RemoteSaves.instance.CheckConnection(null);
		}
	}

	private void BlackClicked()
	{
	}

	private void RunCb()
	{
		if (this._cb != null)
		{
			this._cb();
			this._cb = null;
		}
	}

	public override void HideOrHideImmediately(bool runPendingActions = true)
	{
		ZENLANIX.Debug.Log("HideOrHideImmediately: hiding no internet conx dialog if _genericError(" + this._genericError + ") is false.");
		// Generic-error and not-an-error dialogs ignore this call, so they stay open until the
		// user acts.
		if (this._genericError || this._notAnError)
		{
			return;
		}
		NoInternetConxDialog.instance = null;
		base.HideOrHideImmediately(runPendingActions);
	}

	public override void Hide()
	{
		NoInternetConxDialog.instance = null;
		ZENLANIX.Debug.Log("Hide: hiding no internet conx dialog");
		this.RunCb();
		base.Hide();
	}

	public override void Hide(bool overrideAdvance)
	{
		NoInternetConxDialog.instance = null;
		ZENLANIX.Debug.Log("Hide(" + overrideAdvance + "): hiding no internet conx dialog");
		this.RunCb();
		base.Hide(overrideAdvance);
	}

	public override void HideImmediately()
	{
		NoInternetConxDialog.instance = null;
		ZENLANIX.Debug.Log("HideImmediately: hiding no internet conx dialog");
		this.RunCb();
		base.HideImmediately();
	}

	protected override bool Advance()
	{
		if (base._inStateTransition || this._genericError || this._notAnError)
		{
			return true;
		}
		bool connected = RemoteSaves.instance._connected;
		// Returns true while disconnected and false once RemoteSaves reports a connection.
		return !connected;
	}

	public void SetStateGenericError(string txt, Action cb, string buttonText = "Retry")
	{
		this._text.Text = txt;
		this._cb = cb;
		this._genericError = true;
		if (!string.IsNullOrEmpty(buttonText))
		{
			this._buttonText.text = buttonText;
			this._buttonText.Commit();
		}
	}

	public void SetStateNotAnError(string txt, Action cb, string buttonText = "OK")
	{
		this._text.Text = txt;
		this._cb = cb;
		// Not-an-error mode also sets _genericError. Every _genericError check therefore treats it
		// as a generic error: Retry runs the callback, and feedback sends the dialog text.
		this._genericError = true;
		this._notAnError = true;
		this._getHelp.SetActive(false);
		if (!string.IsNullOrEmpty(buttonText))
		{
			this._buttonText.text = buttonText;
			this._buttonText.Commit();
		}
		Brain.instance._escapeKeyOverrideCb = new Action(this.BackButtonPressed);
	}

	private void BackButtonPressed()
	{
	}

	private void FeedbackButtonPressed()
	{
		if (this._genericError)
		{
			this.SendFeedback(this._text.Text, "Generic Error");
		}
		else
		{
			this.SendFeedback(this._realError, "Internet Connection Required");
		}
	}

	private void SendFeedback(string a, string b)
	{
		OptionsScreen.SendFeedback(a, b);
	}
}
