/*
 * Runs a bonus-wheel prize popup. SetText fills the labels from a prize's data. ShareClicked makes
 * sure Facebook login and permissions are in place, then Share builds a post, serializes and
 * Base64-encodes it into a feed link, and passes it to FB.ShareLink. FeedCallback receives the
 * share result and records a tracking event only when no error came back. The _startDate captured
 * in Awake goes into every post Share builds.
 */
using UnityEngine;
using System;

using JsonFx.Json;

using FC.CompressAndEncode;
using Facebook.Unity;

public class BonusWheelPopupWindow : MonoBehaviour
{
	public tk2dTextMesh _redBoxText;
	public tk2dTextMesh _bodyTextLine1;
	public tk2dTextMesh _bodyTextLine2;
	public tk2dTextMesh _bodyTextLine3;
	public tk2dTextMesh _buttonText;
	public tk2dSprite _boostPrefab;
	public GameObject _goldIcon;
    public Transform _boostLocation;

	private FacebookPost _fbPost;
	private DateTime _startDate;
	
	public static BonusWheelPopupWindow instance = null;
	
	void Awake()
	{
		_startDate = DateTime.UtcNow;
	}	
	
	public void Error( string errorMessage )
	{
		FC.Debug.LogError(string.Format( "FB Login error: {0}", errorMessage ));
	}
	
	public void ShareClicked()
	{
		if (!SocialNetworkFacebook._loggedIn )
		{
			FC.Debug.Log("BonusWheelPopupWindow.ShareClicked: not logged in!");
			TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.channel)
			{
				sub1= TrackingEventSub1.fb_connect,
				sub2 = TrackingEventSub2.button,
				sub4 = "prize_wheel",
				sub6 = "click",	cnt =1
			}, true);
			// The login callback calls ShareClicked again, so the login and permission checks run
			// anew before Share is reached.
			SocialNetworkFacebook.FacebookLogin( (str) => { ShareClicked(); } );
		}
		else if(!SocialNetworkFacebook.AreAllPermissionsGranted())
		{
			SocialNetworkFacebook.FacebookLogin( (str) => { ShareClicked(); } );
		}
		else
		{
			Share();
		}
	
	}
	
	public void Share(string message = "")
	{
		// create post
		_fbPost = new FacebookPost( TreasurePrizeType.None, 1, TrackingEventSub2.prize_wheel.ToString(), _startDate );
		// SetHash is called before serialization so that whatever it sets on the post ends up in
		// the JSON.
		_fbPost.SetHash();
		
		// encode post
		string encodedPost = JsonWriter.Serialize(_fbPost);
		// A null or empty serialization stops the share here with an error log, so no link is
		// built and no send event is tracked.
		if (!string.IsNullOrEmpty(encodedPost))
		{
	        // Base64 of the UTF-8 JSON goes into the query string; the standard alphabet
	        // may include '+', '/' and '=', so it is escaped when the link is built.
	        encodedPost = HelperMethods.Base64EncodeUtf8(encodedPost);
			
			FC.Debug.Log("BonusWheel: " + encodedPost);
		}
		else
		{
			FC.Debug.LogError("BonusWheel: trying to share reward but something failed with creating or serializing the post: " + _fbPost.ToString());
			return;
		}

		string link = @"http://apps.facebook.com/sample-app/?action=feed&postData="
			+ Uri.EscapeDataString(encodedPost);

		string name = "Share the Loot!";
		string linkCaption = "Click this to get a coin gift!";
		string version = string.Format("{0}/images/facebook/feeds/FBfeed-coinGift.png",RemoteSaves.VERSION_HOST);
		Uri link_path = new Uri(link);
		Uri picture_path = new Uri(version);
		
		
		FB.ShareLink(link_path, name, linkCaption, picture_path, FeedCallback);
		// This send event is uploaded as soon as ShareLink is called, whatever the result; the
		// fb_feed event in FeedCallbackTrack covers only error-free results.
		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.channel)
		{
			sub1 = TrackingEventSub1.send, 
			sub2 = TrackingEventSub2.prize_wheel,
			cnt = 1,
			target_fbId = string.Empty
			
		}, true);
	}
	
	void FeedCallback(IResult result)
	{
		// Runs first, on both success and error results.
		SocialNetworkFacebook.SetPortraitDisabled();
		
		FC.Debug.Log( string.Format("Facebook: feed callback! error({0}) text({1})", result.Error, result.RawResult) );
		if(string.IsNullOrEmpty(result.Error))
		{
			FeedCallbackTrack();
		}
	}
	
	void FeedCallbackTrack()
	{
		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.channel)
		{
			sub1 = TrackingEventSub1.fb_feed, 
			sub2 = TrackingEventSub2.prize_wheel,
			sub5 = TreasurePrizeType.None.ToString(),
			sub6 = TrackingEventSub6.send.ToString(),
			val = 1, 
			cnt =1
		}, true);
	}
	
	public void SetText(BonusWheel3dModel.PrizeData data)
	{
		var prizeString = "COINS";
		
		var coinString = string.Format("{0}", data.value);
		// With a CoinVariableAmount prize of value 500 and a progression bonus of 3, coinString
		// becomes "1,500"; other prize types show the raw value without grouping.
		if(data.prizeType == TreasurePrizeType.CoinVariableAmount)
		{
			coinString = string.Format("{0:N0}", (data.value * Brain.instance._bonusModel.GetProgressionBonus()));
		}
		
		// coinString is already a string, so N0 changes nothing here; digit grouping comes only
		// from the variable-amount branch.
		_redBoxText.text = string.Format("YOU WON {0:N0} {1}", coinString, prizeString);
		_redBoxText.Commit();
		_redBoxText.Resize();
		
		_bodyTextLine3.text = string.Format("{0:N0} MORE {1}!", Brain.instance._bonusModel.GetFreeCoinFeedGiftBackAmount(),"COINS");
		_bodyTextLine3.Commit();
		
		_buttonText.text = string.Format("SHARE {0}", "COINS");
		_buttonText.Commit();
	}
	
}
