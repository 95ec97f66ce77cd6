/*
 * Shows one of several modal dialog states: progress while downloading tuning data or a save, a
 * no-internet notice, a save-ready prompt, generic errors and info messages. ShowDialog reuses the
 * instance registered for the state's group, or instantiates the prefab held by Brain.
 * SetDialogState then fills in text, buttons and callbacks, registers the instance and logs an
 * opened event. While the progress bar is visible, Update fills it over 30 seconds and then
 * reveals the buttons with a timeout error. The tuning state closes itself once the data arrives,
 * and the no-internet state rechecks the connection periodically.
 */
using UnityEngine;
using UnityEngine.UI;

public class DownloadingAndErrorDialog : FullScreenWindow
{
	public enum DialogState
	{
		None,
		Info,
		GenericErrorTwoButtons,
		GenericError,
		DownloadingTuningData,
		DownloadingSave,
		DownloadedSaveReadyToLoad,
		DownloadingSaveReloadAutomatically,
		NoInternet
	}
	
	const float TIMEOUT_TIME = 30f;

	/// <summary>
	/// Default labels for the two-button pair when the caller passes none.
	/// </summary>
	const string buttonLeftText = "Get Help";
	const string buttonRightText = "Retry";

	public static DownloadingAndErrorDialog instanceSave;
	public static DownloadingAndErrorDialog instanceNoInternet;
	public static DownloadingAndErrorDialog instanceGeneric;
	public static DownloadingAndErrorDialog instanceTuning;

	/// <summary>
	/// Reset by OnPress_Retry. It drives the progress fill and the open time reported on destroy.
	/// </summary>
	float _dialogStartedTime;
	float _nextCheckTime;
	/// <summary>
	/// Set by the closing paths, and Advance returns its negation outside the Info state and state
	/// transitions.
	/// </summary>
	bool _readyToClose;

	public TextBoxProxy _title;
	public TextBoxProxy _mainText;
	public GameObject _twoButtons;
	public GameObject _oneButtons;
	public GameObject _allButtons;
	public Image _progressBar;

	DialogState _dialogState;

	public TextBoxProxy _errorText;
	public TextBoxProxy _oneButtonText;
	public TextBoxProxy _twoButtonText1;
	public TextBoxProxy _twoButtonText2;

	public Color _defaultTextColor;
	public Color _disabledTextColor;

	public float _default2ButtonX;
	public float _defaultWidth = 194;

	public float _longWidth = 310;
	public float _rightDefaultX = 130;
	public float _rightLongX = 140;
	public float _long2ButtonX = 24;

	string _internalError;
	string _errorMsg;

	public System.Action _onOneButtonPressed;

	System.Action _onTwoButtonPressed1;
	System.Action _onTwoButtonPressed2;

	/// <summary>
	/// States share instances in four groups, so showing one save state reuses the window of
	/// another. None, and any unlisted value, map to the generic instance.
	/// </summary>
	public static DownloadingAndErrorDialog GetInstance(DialogState dialogState)
	{
		switch (dialogState)
		{
			case DialogState.Info:
			case DialogState.GenericErrorTwoButtons:
			case DialogState.GenericError:
				return instanceGeneric;
			case DialogState.DownloadingTuningData:
				return instanceTuning;
			case DialogState.DownloadingSave:
			case DialogState.DownloadedSaveReadyToLoad:
			case DialogState.DownloadingSaveReloadAutomatically:
				return instanceSave;
			case DialogState.NoInternet:
				return instanceNoInternet;
		}

		return instanceGeneric;
	}

	/// <summary>
	/// None matches no case and changes nothing, so destroying a dialog that never received a state
	/// leaves every slot alone.
	/// </summary>
	public static void SetInstance( DialogState dialogState, DownloadingAndErrorDialog instance )
	{
		switch (dialogState)
		{
			case DialogState.Info:
			case DialogState.GenericErrorTwoButtons:
			case DialogState.GenericError:
				instanceGeneric = instance;
				break;
			case DialogState.DownloadingTuningData:
				instanceTuning = instance;
				break;
			case DialogState.DownloadingSave:
			case DialogState.DownloadedSaveReadyToLoad:
			case DialogState.DownloadingSaveReloadAutomatically:
				instanceSave = instance;
				break;
			case DialogState.NoInternet:
				instanceNoInternet = instance;
				break;
		}
	}

	public override void Awake()
	{
		base.Awake();
		
		_dialogState = DialogState.None;

		// At wake no callbacks exist yet, so retry resets the timers and re-applies the None
		// state, which hides all buttons and the bar.
		OnPress_Retry();
	}

	/// <summary>
	/// Keeps both strings for later reuse by SetErrorState. Only the displayed text has null
	/// replaced with empty.
	/// </summary>
	internal void SetError( string internalError, string errorMsg )
	{
		_internalError = internalError;
		_errorMsg = errorMsg;

		if (errorMsg == null)
		{
			errorMsg = string.Empty;
		}

		_errorText.text = errorMsg;
	}

	/// <summary>
	/// Chooses the text shown on timeout. Network-backed states get a fixed connection message,
	/// generic errors re-show the stored message, and Info and None add nothing.
	/// </summary>
	void SetErrorState()
	{
		switch (_dialogState)
		{
			case DialogState.None:
				break;
			case DialogState.DownloadingTuningData:
			case DialogState.DownloadingSave:
			case DialogState.NoInternet:
			case DialogState.DownloadedSaveReadyToLoad:
			case DialogState.DownloadingSaveReloadAutomatically:
				SetError( _internalError, "Error: Server connection timeout. Please connect to the internet." );
				break;
			case DialogState.GenericErrorTwoButtons:
			case DialogState.GenericError:
				SetError( _internalError, _errorMsg );
				break;
			case DialogState.Info:
				break;
		}
	}

	public static void ShowDialog(DialogState dialogState, string internalError, System.Action onOneButtonCb = null, string oneButtonText = null, string genericError = null,
		string customTitle = null, bool stillShowTopBar = false, bool closeFromBlack = false, string twoButtonsText1 = null, string twoButtonsText2 = null,
		System.Action onTwoButton1 = null, System.Action onTwoButton2 = null)
	{
		if (Brain.instance == null)
			return;

		DownloadingAndErrorDialog downloadingAndErrorDialog = GetInstance(dialogState);
		if (downloadingAndErrorDialog == null && Brain.instance._downloadingAndErrorDialog != null)
		{
			downloadingAndErrorDialog = GameObject.Instantiate(Brain.instance._downloadingAndErrorDialog);
			// Depth is offset per state so that dialogs of different states sit at distinct
			// depths. Example: NoInternet, value 8, gives -20*8-300 = -460.
			downloadingAndErrorDialog._finalPos.z = -20 * (int)dialogState - 300;
			downloadingAndErrorDialog._closeFromBlackClick = closeFromBlack;
			downloadingAndErrorDialog.name = "generic dialog - " + dialogState;
			downloadingAndErrorDialog._expandFromPosition = null;
			_sExpandFromPosition = null;
		}

		// If there is no existing instance and no prefab on Brain, the call does nothing.
		if (downloadingAndErrorDialog != null)
			downloadingAndErrorDialog.SetDialogState(dialogState, internalError, onOneButtonCb, oneButtonText, genericError, customTitle, stillShowTopBar, twoButtonsText1, twoButtonsText2, onTwoButton1, onTwoButton2);
	}

	void SetDialogState(DialogState dialogState, string internalError, System.Action onOneButtonCb = null, string oneButtonText = null, string genericError = null, string customTitle = null, bool stillShowTopBar = false,
		string twoButtonsText1 = null, string twoButtonsText2 = null, System.Action onTwoButton1 = null, System.Action onTwoButton2 = null)
	{
		// Registering here as well as on creation lets a freshly instantiated dialog claim its
		// group slot.
		SetInstance(dialogState, this);

		_dialogState = dialogState;
		_internalError = internalError;

		_onOneButtonPressed = onOneButtonCb;
		_onTwoButtonPressed1 = onTwoButton1;
		_onTwoButtonPressed2 = onTwoButton2;

		// A null text falls back to the default label, but an empty string is kept.
		_twoButtonText1.text = twoButtonsText1 ?? buttonLeftText;
		_twoButtonText2.text = twoButtonsText2 ?? buttonRightText;

		EnableLeftButton();
		
		// Everything is hidden first, and each case below turns on only what its state needs, so a
		// reused window drops the previous state's controls.
		DisableAll();

		switch (_dialogState)
		{
			case DialogState.None:
				break;
				
			case DialogState.DownloadedSaveReadyToLoad:
				_title.text = "Cloud Sync";
				_mainText.text = "We found your existing game on our servers. Press \"OK\" to load your saved game.";
				_oneButtonText.text = "OK";
				_oneButtons.SetActive(true);
				_allButtons.SetActive(true);
				break;
				
			// _allButtons stays off in the progress states, and Update turns it on when the
			// timeout expires.
			case DialogState.DownloadingSave:
			case DialogState.DownloadingSaveReloadAutomatically:
				_twoButtons.SetActive(true);
				_progressBar.gameObject.SetActive(true);
				_title.text = "Cloud Sync";
				_mainText.text = "Now syncing your game with the Cloud...";
				break;

			case DialogState.DownloadingTuningData:
				_twoButtons.SetActive(true);
				_progressBar.gameObject.SetActive(true);
				_title.text = "Hold on, finding the magic...";
				_mainText.text = "Trying to connect to the internet.";
				break;
			
			case DialogState.NoInternet:
				_twoButtons.SetActive(true);
				_progressBar.gameObject.SetActive(true);
				_title.text = "Internet Connection Required";
				_mainText.text = "Cannot connect to server. Please check your internet connection.";
				break;

			case DialogState.GenericError:
				_oneButtons.SetActive(true);
				_allButtons.SetActive(true);
				_title.text = "Error";
				_oneButtonText.text = oneButtonText;
				_mainText.text = genericError;
				break;

			case DialogState.GenericErrorTwoButtons:
				_allButtons.SetActive(true);
				_twoButtons.SetActive(true);
				_title.text = customTitle ?? string.Empty;
				_mainText.text = genericError;
				break;
				
			case DialogState.Info:
				_oneButtons.SetActive(true);
				_allButtons.SetActive(true);
				
				_title.text = string.IsNullOrEmpty(customTitle) ? "Hollywood Casino" : customTitle;
				
				_oneButtonText.text = oneButtonText;
				_mainText.text = genericError;
				break;
		}

		_stillShowTopBar = stillShowTopBar;
		UiManager.instance.SetTopBarCanGreyOut(!StillShowTopBar());

		// Every state change, retries included, logs an opened event carrying the internal error
		// text.
		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug) { sub1 = TrackingEventSub1.error_dialog, sub3 = _dialogState.ToString(), sub6 = "opened" , cnt = 1 , txt_val = _internalError}, true);

		DoneLoading();
	}

	void OnDestroy()
	{
		SetInstance(_dialogState, null);

		// Measured from the last retry or from wake, not from first display.
		float dialogTime = Time.time - _dialogStartedTime;
		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug) { sub1 = TrackingEventSub1.error_dialog, sub3 = _dialogState.ToString(), sub6 = "closed" , val = dialogTime , cnt = 1, txt_val = _internalError }, true);
	}

	void DisableAll()
	{
		_allButtons.SetActive(false);
		_twoButtons.SetActive(false);
		_oneButtons.SetActive(false);
		_progressBar.gameObject.SetActive(false);

		if (_errorText != null)
		{
			_errorText.text = string.Empty;
		}
	}

	/// <summary>
	/// With a right-button callback, Retry runs it and closes. Otherwise it restarts the timers and
	/// rebuilds the current state from the text already on screen, which restarts the progress bar
	/// and hides the buttons again.
	/// </summary>
	void OnPress_Retry()
	{
		if (_onTwoButtonPressed2 != null)
		{
			_readyToClose = true;
			_onTwoButtonPressed2();
			
			Hide();
			
			return;
		}

		_dialogStartedTime = Time.time;
		_nextCheckTime = Time.time + 5;

		SetDialogState(_dialogState, _internalError, _onOneButtonPressed, _oneButtonText == null ? null : _oneButtonText.text,
			_mainText == null ? string.Empty : _mainText.text, _title == null ? null : _title.text, _stillShowTopBar,
			_twoButtonText1.text, _twoButtonText2.text, _onTwoButtonPressed1, _onTwoButtonPressed2);
	}

	void OnPress_GetHelp()
	{
		if (_onTwoButtonPressed1 != null)
		{
			_readyToClose = true;
			_onTwoButtonPressed1();
			
			Hide();
			
			return;
		}

		// Without a left-button callback, the button opens feedback tagged with the state and the
		// internal error, and the dialog stays open.
		OptionsScreen.FeedbackButtonPressed(_dialogState.ToString(), _internalError);
	}

	void OnPress_Ok()
	{
		if (_onOneButtonPressed != null)
		{
			_onOneButtonPressed();
			_onOneButtonPressed = null;
		}

		// Only GenericError and Info close from OK. Other states keep the window open after
		// running the callback.
		if (_dialogState == DialogState.GenericError || _dialogState == DialogState.Info)
		{
			_readyToClose = true;
			Hide();
		}
	}

	public void OnPress1Button()
	{
		if (_onOneButtonPressed != null)
		{
			_onOneButtonPressed();
			_onOneButtonPressed = null;
		}

		_readyToClose = true;
		Hide();
	}

	public void OnPress2Button1()
	{
		if (_onTwoButtonPressed1 != null)
		{
			_onTwoButtonPressed1();
			_onTwoButtonPressed1 = null;
		}
		
		_readyToClose = true;
		Hide();
	}
	
	public void OnPress2Button2()
	{
		if (_onTwoButtonPressed2 != null)
		{
			_onTwoButtonPressed2();
			_onTwoButtonPressed2 = null;
		}
		
		_readyToClose = true;
		Hide();
	}

	void Update()
	{
		if (_progressBar.gameObject.activeInHierarchy)
		{
			float dialogTime = Time.time - _dialogStartedTime;
			// Example: 15 seconds in, the bar is half full.
			_progressBar.fillAmount = dialogTime / TIMEOUT_TIME;

			// Because this also hides the bar, the outer check fails afterwards and the timeout
			// reveal runs once.
			if (!_allButtons.activeInHierarchy && dialogTime >= TIMEOUT_TIME)
			{
				_allButtons.SetActive(true);

				_progressBar.gameObject.SetActive(false);
				SetErrorState();
			}
		}

		// The tuning dialog closes as soon as the tuning data has downloaded, whether or not a
		// button was pressed.
		if (_shown && _dialogState == DialogState.DownloadingTuningData && TuningDataManager.instance._tuningDataDownloaded)
		{
			HideOrHideImmediately( true );
		}

		if (_dialogState == DialogState.NoInternet)
		{
			if (Time.time >= _nextCheckTime)
			{
				// Reclaims the no-internet slot before each check, so the check runs while this
				// window is registered. The first check comes 5 seconds after a retry and later
				// ones every 10 seconds.
				SetInstance(_dialogState, this);
				RemoteSaves.instance.CheckConnection(null);

				_nextCheckTime = Time.time + 10;
			}
		}
	}

	public void HideGenericErrorDialog()
	{
		if (_dialogState == DialogState.GenericError)
		{
			HideImmediately();
		}
	}

	/// <summary>
	/// A pending one-button callback runs on every hide, so closing by another button or a
	/// background click still fires it, once.
	/// </summary>
	public override void Hide(bool overrideAdvance = false, bool runPendingActions = false )
	{
		if (_onOneButtonPressed != null)
		{
			_onOneButtonPressed();
			_onOneButtonPressed = null;
		}
		
		base.Hide(overrideAdvance, runPendingActions );
	}
	
	
	void BlackClicked()
	{
		if (_closeFromBlackClick)
			Hide(true);
	}

	protected override bool Advance()
	{
		if (_inStateTransition)
		{
			return true;
		}

		// Info always returns false. Other states return true until a closing path sets
		// _readyToClose.
		if (_dialogState == DialogState.Info)
		{
			return false;
		}

		return !_readyToClose;
	}

	public void DisableLeftButton()
	{
	}

	public void EnableLeftButton()
	{
	}
}
