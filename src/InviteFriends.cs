/*
 * Sends a friend invite by email or text message once the player has a guid: it records a tracking
 * event, fetches an invite link for the channel, asks a URL-shortening service for a short form
 * and opens the device composer with the link filled in. A failed shortening falls back to the
 * full link, so the composer opens either way. Button handlers that find no guid yet start a
 * coroutine that waits for one and then calls the same handler again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public static class InviteFriends
{
	const string _emailSubject = "Try this fun slots game!";
	const string _emailText = "I just played Starlight Reels and it was fantastic.<br>\nGet it now, it's FREE!<br>\n<a href=\"%URL%\">Click here from your phone or tablet to download</a>";
	const string _smsText = "Check out this fun slots game! %URL%";

	public const string _facebookTitle = "Join me on a Starlight Reels!";
	public const string _facebookMessage = "Starlight Reels is a great new slots game I just found. Come play with me!";

    private const string BITLY_ACCESS_TOKEN = "YOUR_BITLY_ACCESS_TOKEN";
    private const string BITLY_SHORTEL_URL = "https://api-ssl.bitly.com/v3/shorten?access_token=" + BITLY_ACCESS_TOKEN + "&format=txt&longUrl=";

	public enum FriendRequestType
	{
		None,
		Facebook,
		Email,
		TextMessage
	}

	public static IEnumerator ShortenUrl(string url, Action<string> successCb, Action errorCb)
    {
        // The long URL is escaped for use as a query parameter, and the plain-text response is
        // trimmed before it is passed on; exactly one of the two callbacks runs.
        url = WWW.EscapeURL(url);
        WWW getUrl = new WWW(BITLY_SHORTEL_URL + url);
        yield return getUrl;
        if (getUrl.error != null)
        {
            FC.Debug.Log(url);
            FC.Debug.Log(getUrl.error);
            errorCb();
        }
        else
        {
            string downloadedUrl = getUrl.text.Trim();
            successCb(downloadedUrl);
        }
    }

    public static void EmailFriendButtonPressed()
	{
		// Returning early and re-entering through WaitForGuid means the tracking event is uploaded
		// only once the guid exists.
		if (string.IsNullOrEmpty(DataPersister.instance._data.guid))
		{
			Brain.instance.StartCoroutine(WaitForGuid(EmailFriendButtonPressed));
			return;
		}

		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.channel) 
			{ sub1 = TrackingEventSub1.email, 
			  sub2 = TrackingEventSub2.invite,
			  sub6 = TrackingEventSub6.send.ToString(),
			  cnt = 1,
			  mmpName = "invite_sent"
			}, true);

        string url = RemoteSaves.instance.GetFriendInviteUrl(2); // email


        Brain.instance.StartCoroutine(ShortenUrl(url, shortUrl =>
        {
            SendEmail(shortUrl);
        }, () =>
        {
            SendEmail(url);
        }));
    }

    public static void SendEmail(string url)
    {
        // Shows the invited window before opening the composer; the recipient field is left empty.
        SocialNetworkFacebook.SetPortraitEnabled();
        string formattedText = _emailText.Replace("%URL%", url);
        UiManager.instance.ShowFriendInvitedWindow();
        EtceteraAndroid.showEmailComposer(string.Empty, _emailSubject, formattedText, true);
    }

    public static void TextFriendButtonPressed()
	{
		if(string.IsNullOrEmpty(DataPersister.instance._data.guid))
		{
			Brain.instance.StartCoroutine(WaitForGuid(TextFriendButtonPressed));
			return;
		}

		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.channel) 
			{ sub1 = TrackingEventSub1.sms, 
			  sub2 = TrackingEventSub2.invite ,
			  sub6 = TrackingEventSub6.send.ToString(),
			  cnt = 1,
			  mmpName = "invite_sent"
			}, true);

        string url = RemoteSaves.instance.GetFriendInviteUrl(3); // sms

        Brain.instance.StartCoroutine(ShortenUrl(url, shortUrl =>
        {
            SendText(shortUrl);
        }, () =>
        {
            SendText(url);
        }));
    }

    private static void SendText(string url)
    {
        // Falls back to a dialog when the device has no SMS composer, in which case the invited
        // window is not shown.
        SocialNetworkFacebook.SetPortraitEnabled();
        string formattedText = _smsText.Replace("%URL%", url);
        if (EtceteraAndroid.isSMSComposerAvailable())
        {
            UiManager.instance.ShowFriendInvitedWindow();
            EtceteraAndroid.showSMSComposer(formattedText);
        }
        else
        {
            UiManager.instance.ShowGenericDialog("SMS not enabled", "SMS is not enabled on this device");
        }
    }

	private static IEnumerator WaitForGuid(Action cb)
	{
		// If the guid already exists the callback runs at once; otherwise a downloading dialog
		// covers the wait, which polls once per frame with no time limit, and is hidden before the
		// callback.
		if(string.IsNullOrEmpty(DataPersister.instance._data.guid))
		{
			Brain.instance.ShowDownloadingAndErrorDialog(DownloadingAndErrorDialog.DialogState.DownloadingTuningData, "inviting friends but no guid yet", null);
			while(string.IsNullOrEmpty(DataPersister.instance._data.guid))
			{
				yield return 1;
			}
			var dialogInst = DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.DownloadingTuningData);
			if(dialogInst != null)
			{
				dialogInst.HideImmediately();
			}
		}
		cb();
	}
}
