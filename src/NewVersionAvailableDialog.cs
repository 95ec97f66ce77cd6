/*
 * Shows a full-screen update prompt, either optional or required depending on _required. While the
 * dialog is open, Update asks RemoteSaves to check the connection every 4.1 s. Each button handler
 * first uploads a tracking event tagged with the required or optional version, then acts. Upgrade
 * and alternate download open store URLs and clear RemoteSaves._forceUpdate. No thanks hides the
 * dialog and records the next optional version. Feedback sends a feedback message. ShowMoreCor
 * tweens the top text and upgrade button into a compact layout, then swaps the bottom section for
 * the hidden section.
 */
using System.Collections;
using ZENLANIX;
using Holoville.HOTween;
using UnityEngine;

public class NewVersionAvailableDialog : FullScreenWindow
{
	public static NewVersionAvailableDialog instance;
	public GameObject _hiddenSectionIos;
	public GameObject _hiddenSectionAndroid;
	/// <summary>
	/// Awake always points this at the Android section. The iOS section is only ever deactivated.
	/// </summary>
	private GameObject _hiddenSection;
	public GameObject _bottomSection;
	public GameObject _closeButton;
	public Transform _topText;
	public Transform _upgradeButton;
	public GameObject _noThanksButton;
	/// <summary>
	/// Must be set before Start, which uses it to show or hide the close and no-thanks buttons. It
	/// also decides which version number and which sub2 value go into every tracking event.
	/// </summary>
	public bool _required;
	/// <summary>
	/// The Time.time at which Update next checks the connection. It starts at 0, so the first
	/// Update checks right away.
	/// </summary>
	public float _nextCheckTime;

	public override void Awake()
	{
		NewVersionAvailableDialog.instance = this;
		this._hiddenSectionAndroid.SetActive(false);
		this._hiddenSectionIos.SetActive(false);
		// Both sections start inactive. Only the Android one becomes visible later, in
		// ShowMoreCor.
		this._hiddenSection = this._hiddenSectionAndroid;
		this._bottomSection.SetActive(true);
		base.Awake();
	}

	public override void Start()
	{
		base.Start();
		base.DoneLoading();
		if (!this._required)
		{
			this._noThanksButton.gameObject.SetActive(true);
			this._closeButton.gameObject.SetActive(true);
		}
		else
		{
			this._noThanksButton.gameObject.SetActive(false);
			this._closeButton.gameObject.SetActive(false);
		}
	}

	protected override TrackingEvent GetWindowOpenCloseTrackingEvent()
	{
		int versionRequired = RemoteSaves.instance._versionRequired;
		int versionOptional = RemoteSaves.instance._versionOptional;
		string newVersionText = RemoteSaves.instance._newVersionText;
		// Example: required 60, optional 58 and text "x" give "req(60 vs 51) opt(58) raw(x)". The
		// same string is logged and sent as txt_val.
		string str3 = string.Format("req({0} vs {1}) opt({2}) raw({3})", new object[]
		{
			versionRequired, 
			51, 
			versionOptional, 
			newVersionText
		});
		ZENLANIX.Debug.Log(str3);
		return new TrackingEvent(TrackingEventCategory.debug)
		{
			sub1 = TrackingEventSub1.download_update, 

			sub2 = ((!this._required) ? TrackingEventSub2.optional_update_open : TrackingEventSub2.required_update_open), 
			sub3 = (!this._required) ? RemoteSaves.instance._versionOptional.ToString() : RemoteSaves.instance._versionRequired.ToString(), 

			sub5 = base.gameObject.name, 
			sub6 = TrackingEventSub6.view.ToString(), 

			val = AppVersion.buildDateInt, 
			txt_val = str3, 
			cnt = 1.0
		};
	}

	private void Update()
	{
		if (Time.time >= this._nextCheckTime)
		{
			// Each check re-registers this dialog as the static instance before calling into
			// RemoteSaves.
			NewVersionAvailableDialog.instance = this;
			RemoteSaves.instance.CheckConnection(null);
			this._nextCheckTime = Time.time + 4.1f;
		}
	}

	protected override bool Advance()
	{
		// While _required is true this always returns true, whether or not a state transition is
		// running.
		return base._inStateTransition || this._required;
	}

	private void QuitClicked()
	{
		UiManager.instance.QuitButtonPressed();
	}

	private void FeedbackClicked()
	{
		TrackingEvent ev = new TrackingEvent(TrackingEventCategory.debug)
		{
			sub1 = TrackingEventSub1.download_update, 
			sub2 = (!this._required) ? TrackingEventSub2.optional_update_open : TrackingEventSub2.required_update_open, 
			sub3 = (!this._required) ? RemoteSaves.instance._versionOptional.ToString() : RemoteSaves.instance._versionRequired.ToString(), 
			sub6 = TrackingEventSub6.feedback_click.ToString(), 
			val = AppVersion.buildDateInt, 
			txt_val = string.Format("req {0} vs {1}, opt {2}. {3}", new object[]
			{
				RemoteSaves.instance._versionRequired, 
				51, 
				RemoteSaves.instance._versionOptional, 
				SystemInfo.deviceModel
			}), 
			cnt = 1.0
		};
		TrackingEngine.UploadEvent(ev, true);
		// The sender is left empty, and only the description carries the version numbers.
		string sender = string.Empty;
		string description = string.Format("Upgrade Dialog: req {0} vs {1}, opt {2}", RemoteSaves.instance._versionRequired, 51, RemoteSaves.instance._versionOptional);
		OptionsScreen.SendFeedback(sender, description);
	}

	private void NoThanksButtonClicked()
	{
		base.Hide(true);
		TrackingEvent ev = new TrackingEvent(TrackingEventCategory.debug)
		{
			sub1 = TrackingEventSub1.download_update, 
			sub2 = (!this._required) ? TrackingEventSub2.optional_update_open : TrackingEventSub2.required_update_open, 
			sub3 = (!this._required) ? RemoteSaves.instance._versionOptional.ToString() : RemoteSaves.instance._versionRequired.ToString(), 
			sub6 = TrackingEventSub6.close.ToString(), 
			val = AppVersion.buildDateInt, 
			cnt = 1.0
		};
		TrackingEngine.UploadEvent(ev, true);
		// Stores the optional version plus one in DataPersister's log. For example, optional 58 is
		// stored as 59.
		DataPersister.instance._log.nextOptionalVersionForDialog = RemoteSaves.instance._versionOptional + 1;
	}

	private void UpgradeClicked()
	{
		TrackingEvent ev = new TrackingEvent(TrackingEventCategory.debug)
		{
			sub1 = TrackingEventSub1.download_update, 
			sub2 = (!this._required) ? TrackingEventSub2.optional_update_open : TrackingEventSub2.required_update_open, 
			sub3 = (!this._required) ? RemoteSaves.instance._versionOptional.ToString() : RemoteSaves.instance._versionRequired.ToString(), 
			sub6 = TrackingEventSub6.click.ToString(), 
			val = AppVersion.buildDateInt, 
			txt_val = string.Format("req {0} vs {1}, opt {2}. {3}", new object[]
			{
				RemoteSaves.instance._versionRequired, 
				51, 
				RemoteSaves.instance._versionOptional, 
				SystemInfo.deviceModel
			}), 
			cnt = 1.0
		};
		TrackingEngine.UploadEvent(ev, true);
		NewVersionAvailableDialog.GoToAppStore();
	}

	/// <summary>
	/// Static, so it can be called without a dialog instance. It records the same next optional
	/// version as No Thanks, clears _forceUpdate and opens the Android store URL.
	/// </summary>
	public static void GoToAppStore()
	{
		DataPersister.instance._log.nextOptionalVersionForDialog = RemoteSaves.instance._versionOptional + 1;
		RemoteSaves._forceUpdate = false;
		ZENLANIX.Debug.Log("NewVersionAvailable: upgrade clicked");
		string empty = string.Empty;
		empty = RemoteSaves.ANDROID_STORE_URL;
		// The parameter is added with "&", so ANDROID_STORE_URL must already contain a query
		// string for the result to be a valid URL.
		empty += "&what=upgradeDialog";
		Application.OpenURL(empty);
	}

	private void AlternateDownload()
	{
		TrackingEvent ev = new TrackingEvent(TrackingEventCategory.debug)
		{
			sub1 = TrackingEventSub1.download_update, 
			sub2 = (!this._required) ? TrackingEventSub2.optional_update_open : TrackingEventSub2.required_update_open, 
			sub3 = (!this._required) ? RemoteSaves.instance._versionOptional.ToString() : RemoteSaves.instance._versionRequired.ToString(), 
			sub6 = TrackingEventSub6.alternate_download.ToString(), 
			val = AppVersion.buildDateInt, 
			txt_val = string.Format("req {0} vs {1}, opt {2}. {3}", new object[]
			{
				RemoteSaves.instance._versionRequired, 
				51, 
				RemoteSaves.instance._versionOptional, 
				SystemInfo.deviceModel
			}), 
			cnt = 1.0
		};
		TrackingEngine.UploadEvent(ev, true);
		RemoteSaves._forceUpdate = false;
		ZENLANIX.Debug.Log("NewVersionAvailable: trying alternate link");
		// The alternate URL is opened unchanged, and no next optional version is recorded on this
		// path.
		Application.OpenURL(RemoteSaves.ANDROID_STORE_URL_ALTERNATE);
	}

	private void ShowMore()
	{
		base.StartCoroutine(this.ShowMoreCor());
	}

	private IEnumerator ShowMoreCor()
	{
		// All four tweens run in parallel over 0.5 s with EaseInOutQuad. The false argument to
		// Prop makes each target an absolute value rather than an offset.
		HOTween.To(this._upgradeButton, 0.5f, new TweenParms()
			.Prop("localPosition", new Vector3(317f, 264f, -2f), false)
			.Ease(EaseType.EaseInOutQuad));
		HOTween.To(this._upgradeButton, 0.5f, new TweenParms()
			.Prop("localScale", new Vector3(0.55f, 0.6f, 1f), false)
			.Ease(EaseType.EaseInOutQuad));
		HOTween.To(this._topText, 0.5f, new TweenParms()
			.Prop("localPosition", new Vector3(-447f, 264f, -3f), false)
			.Ease(EaseType.EaseInOutQuad));
		HOTween.To(this._topText, 0.5f, new TweenParms()
			.Prop("localScale", new Vector3(40f, 40f, 1f), false)
			.Ease(EaseType.EaseInOutQuad));
		// This wait is shorter than the 0.5 s tweens, so the sections swap while the animation is
		// still finishing.
		yield return new WaitForSeconds(0.4f);
		this._noThanksButton.gameObject.SetActive(false);
		this._hiddenSection.SetActive(true);
		this._bottomSection.SetActive(false);
		yield break;
	}
}
