// Stand-in for Prime31's Etcetera plug-in for Android (EtceteraAndroid, EtceteraAndroidManager),
// headless: there is no device UI, so alerts answer as cancelled, the review prompt is declined,
// there is no SMS composer, and the mail composer and web view only log.
using System;
using UnityEngine;

public static class EtceteraAndroidManager
{
	public static Action askForReviewWillOpenMarketEvent;
	public static Action<string> alertButtonClickedEvent;
	public static Action alertCancelledEvent;
}

public static class EtceteraAndroid
{
	public static void showAlert(string title, string message, string positiveButton)
	{
		Debug.Log("EtceteraAndroid.showAlert (answered as cancelled): " + title + ": " + message);
		if (EtceteraAndroidManager.alertCancelledEvent != null)
			EtceteraAndroidManager.alertCancelledEvent();
	}

	/// <summary>The player declines: the market is not opened.</summary>
	public static void askForReviewNow(string title, string message, bool showThankYouIfGreaterThanThreeStars)
	{
		Debug.Log("EtceteraAndroid.askForReviewNow (declined): " + title);
	}

	public static bool isSMSComposerAvailable()
	{
		return false;
	}

	public static void showSMSComposer(string body)
	{
		Debug.Log("EtceteraAndroid.showSMSComposer (no composer): " + body);
	}

	public static void showEmailComposer(string toAddress, string subject, string text, bool isHTML)
	{
		Debug.Log("EtceteraAndroid.showEmailComposer (no composer): to(" + toAddress + ") subject(" + subject + ")");
	}

	public static void showWebView(string url)
	{
		Debug.Log("EtceteraAndroid.showWebView (no web view): " + url);
	}
}
