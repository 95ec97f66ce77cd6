/*
 * Singleton yes/no dialog built on FullScreenWindow. SetData fills the texts and stores a
 * callback, which either button runs once with true or false before the dialog hides, bypassing
 * Advance.
 */
using UnityEngine;
using System;


public class GenericDialog : FullScreenWindow
{

	public static GenericDialog instance;
	public TextBoxProxy _title1;
	public TextBoxProxy _bodyText;
	public TextBoxProxy _yesButtonText;
	public TextBoxProxy _noButtonText;
	public GameObject _yesButton;
	public GameObject _noButton;
	public GameObject _closeButton;
	public Action<bool> _dialogClosedCb;


	public override void Awake()
	{
		instance = this;
		// Clears the shared expand origin so the dialog does not animate from a point left by
		// another window.
		_sExpandFromPosition = null;
		base.Awake();
	}

	public override void Start()
	{
		base.Start();
		base.DoneLoading();
	}

	public void SetData(string title, string bodyText, Action<bool> callback = null, string yesButtonText = "Yes", string noButtonText = "No")
	{
		_dialogClosedCb = callback;
		_title1.text = title;
		_bodyText.text = bodyText;
		_yesButtonText.text = yesButtonText;

        // An empty No label hides that button and centers Yes at x = 0.
        if (string.IsNullOrEmpty(noButtonText))
        {
            _noButton.gameObject.SetActive(false);
            Vector3 lLocal = _yesButton.transform.localPosition;
            lLocal.x = 0;
            _yesButton.transform.localPosition = lLocal;
        }
        else
        {
            _noButtonText.text = noButtonText;
        }
	}

	/// <summary>
	/// While a callback is pending, any generic close, such as CloseButtonOnClick, counts as No.
	/// </summary>
	public override void Hide()
	{
		if (_dialogClosedCb != null)
			NoButtonClicked();
		else
			base.Hide();
	}

	public void YesButtonClicked()
	{
		if (_dialogClosedCb != null)
		{
			_dialogClosedCb(true);
			_dialogClosedCb = null;
		}
		// Calls Hide(bool), not the overridden Hide(), so this does not loop back into
		// NoButtonClicked.
		Hide(true);
	}

	public void NoButtonClicked()
	{
		if (_dialogClosedCb != null)
		{
			_dialogClosedCb(false);
			_dialogClosedCb = null;
		}
		Hide(true);
	}
}
