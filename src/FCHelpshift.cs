using UnityEngine;
using HSMiniJSON;
using System.Collections.Generic;
using System;
using System.Linq;

/// <summary>
/// Wraps the Helpshift SDK. The lowercase public methods are called by the SDK with string
/// arguments, so their names must stay as they are.
/// </summary>
public class FCHelpshift : MonoBehaviour {

	public static FCHelpshift instance;
	
	/// <summary>
	/// The instance of Helpshift SDK to use for calling functions.
	/// </summary>
	public Helpshift.HelpshiftSdk _support;
	
	public event Action<int> _onGetNotificationCount;
	
	/// <summary>
	/// Helpshift session start callback.
	/// </summary>
	public void helpshiftSessionBegan (string message)
	{
		FC.Debug.Log ("Session Began ************************************************************");
	}
	
	/// <summary>
	/// Helpshift session end callback.
	/// </summary>
	public void helpshiftSessionEnded (string message)
	{
		FC.Debug.Log ("Session ended ************************************************************");
	}
		
	//When player's clicks alert to rate app
	public void alertToRateAppAction (string result)
	{
		FC.Debug.Log ("User action on alert :" + result);
	}
	
	/// <summary>
	/// Observer called with the notification count.
	/// </summary>
		public void didReceiveNotificationCount (string count)
	{


		FC.Debug.Log ("Notification async count : " + count);
        if (_onGetNotificationCount != null)
        {
            int _number = 0;
            // A count that cannot be parsed is reported to listeners as zero.
            if (int.TryParse(count, out _number))
            {
                _onGetNotificationCount(_number);
            }
            else
            {
                _onGetNotificationCount(0);
            }
		}
	}

	/// <summary>
	/// To show In-App Notification Badge Count.
	/// </summary>
	public void didReceiveInAppNotificationCount (string count)
	{
		FC.Debug.Log ("In-app Notification count : " + count);
	}
	
	/// <summary>
	/// Observer called when a new conversation is started
	/// </summary>
	/// <param name="message">Message.</param>
	public void newConversationStarted (string message)
	{
	}
	
	/// <summary>
	/// Observer called when the user replies to a conversation.
	/// </summary>
	/// <param name="newMessage">New message.</param>
	public void userRepliedToConversation (string newMessage)
	{
	}
	

	/// <summary>
	/// Observer called when a user completes a customer satisfaction survey (CSAT).
	/// </summary>
	/// <param name="json">Json.</param>
	public void userCompletedCustomerSatisfactionSurvey (string json)
	{
		// The cast throws if the JSON is not an object.
		Dictionary<string, object> csatInfo = (Dictionary<string, object>)HSMiniJSON.Json.Deserialize(json);
		FC.Debug.Log("Customer satisfaction information : " + csatInfo);
	}
	//End of observers
	
    void Awake()
    {
        instance = this;
    }

	void Start () {
        Dictionary<string, string> config = new Dictionary<string, string>(){
            {"enableDialogUIForTablets", "yes"},
            {"showSearchOnNewConversation", "yes"}
        };
        
        _support = Helpshift.HelpshiftSdk.getInstance ();
        _support.install("YOUR_HELPSHIFT_API_KEY", "support-desk.example", "YOUR_HELPSHIFT_APP_ID", config);

	}
	
	//All the following functions are for opening individual screens
	/// <summary>
	/// Method to call Help Topic View when button is clicked
	/// </summary>
	public void onShowFAQsClick ()
	{
		FC.Debug.Log ("Show FAQs clicked !!");
		_support.showFAQs ();
	}
	
	public void ShowConversation(string errorText = null, string extraText = null)
	{
		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.dialog)
		{ 
			sub2 = TrackingEventSub2.options,
			sub5 = "get-help",
			cnt = 1, 
			sub6 = errorText,
			txt_val = extraText
		}, true);

		List<string> tags = new List<string>();
		Dictionary<string,object> metaData = new Dictionary<string, object>();
		// Player details are attached only once saved data is loaded. Playtime, device id and tags
		// are always sent.
		if(DataPersister.instance != null && DataPersister.instance._data != null)
		{
			metaData.Add("game", "hw");
			tags.Add("hw");
			metaData.Add("level", DataPersister.instance._data.xpLevel.ToString("N0"));
			metaData.Add("is-payer", Brain.instance.IsPayer() ? "yes" : "no");
			metaData.Add("usd-spend", DataPersister.instance._data.lifetimeUsdSpendVerified.ToString("N2"));
			metaData.Add("keys", Brain.instance._keyManager._keys.ToString("N0"));
			metaData.Add("bank-balance", DataPersister.instance._data.numCoins.ToString("N0"));
			if(Brain.instance.IsPayer())
				tags.Add("payer");
			if(Brain.instance._vipManagerModel.GetCurrentVipService())
				tags.Add("vip");
		}
		metaData.Add("game-running-minutes", (Time.realtimeSinceStartup / 60f).ToString("N0"));
		metaData.Add("device-id", HelperMethods.DeviceId);
		// The tag list goes inside the metadata under "hs-tags".
		metaData.Add("hs-tags", tags.ToArray());
		_support.showConversation(new Dictionary<string, object>() {{"hs-custom-metadata", metaData}});
    }

	/// <summary>
	/// Method to call FAQ section View when ok button is clicked
	/// </summary>
	public void onShowFAQSectionClick ()
	{
		//Pass the FAQ section id from the field in UI
		GameObject tempGo = GameObject.FindGameObjectWithTag ("faq_section_id");
		UnityEngine.UI.InputField tempInputFld = tempGo.GetComponent < UnityEngine.UI.InputField > ();
		//Check if the input string has digits or not
		try {
			//If this is not a sequence of digits Format Exception will be thrown
			Convert.ToInt16 (tempInputFld.text);
			_support.showFAQSection (tempInputFld.text);
		} catch (FormatException e) {
			FC.Debug.Log ("Input string is not a sequence of digits : " + e);
		}
		
	}
	
	/// <summary>
	/// Method to call Single FAQ View when ok button is clicked
	/// </summary>
	public void onShowFAQClick ()
	{
		//Pass the question id from the field in UI
		GameObject tempGo = GameObject.FindGameObjectWithTag ("faq_id");
		UnityEngine.UI.InputField tempInputFld = tempGo.GetComponent < UnityEngine.UI.InputField > ();
		//Check if the input string has digits or not
		try {
			//If this is not a sequence of digits Format Exception will be thrown
			Convert.ToInt16 (tempInputFld.text);
			_support.showSingleFAQ (tempInputFld.text);
		} catch (FormatException e) {
			FC.Debug.Log ("Input string is not a sequence of digits : " + e);
		}
		
	}
	
	public void onShowReviewReminderClick ()
	{
         _support.showAlertToRateAppWithURL("market://details?id=com.example.slotsgame");
	}
}
