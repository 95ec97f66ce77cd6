/*
 * Builds a tournament identity dialog. It first shows a guest avatar and name derived from the
 * persisted guid. It then lays the window out in one of two ways, depending on whether a Facebook
 * user id is already stored. With an id, the guest and login buttons give way to a continue
 * button, the stored first name is shown, and a child object with a download component is created.
 * Without one, the tracking label becomes guest and the time the dialog was shown is recorded.
 * Button handlers upload a click event and hide the window, and connecting also starts the
 * Facebook login with this class's callbacks.
 */
using UnityEngine;

public class TournamentFacebookIdentityScreen : FullScreenWindow
{
	public tk2dSprite 	_guestPicture;
	public tk2dTextMesh _guestName;
	public GameObject 	_playAsGuestButton;
	public GameObject 	_continueButton;
	
	public GameObject 	_facebookButton;
	public tk2dTextMesh _facebookName;
	
	public tk2dTextMesh _facebookTitle;
	public tk2dTextMesh _guestTitle;
	
	public tk2dSprite _facebookHolder;
	
	private FCQuadSpriteDownload _facebookIcon;
	
	public tk2dTextMesh	_normalTitle;
	public tk2dTextMesh	_alreadyConnectedTitle;
	
	/// <summary>
	/// Starts as facebook, and Start switches it to guest when no Facebook id is stored; the
	/// open/close tracking event reports it in sub4.
	/// </summary>
	TrackingEventSub5 	_sub5 = TrackingEventSub5.facebook;
	
	public override void Start()
	{
		_guestPicture.SetSprite(TournamentDataManagerModel.GetGuestPictureName(DataPersister.instance._data.guid));
		_guestName.text = TournamentDataManagerModel.GetGuestName(DataPersister.instance._data.guid);
		_guestName.Commit();
		
		// Hidden by default, so only the already-connected branch below turns the continue button
		// on.
		_continueButton.SetActive(false);
		if (!string.IsNullOrEmpty(DataPersister.instance._FacebookUserId))
		{
			_normalTitle.gameObject.SetActive(false);
			_alreadyConnectedTitle.gameObject.SetActive(true);
			
			_playAsGuestButton.SetActive(false);		
			_continueButton.SetActive(true);
			
			_facebookButton.SetActive(false);
			
			// Falls back to a fixed placeholder when no first name is stored, so the label is
			// never blank.
			_facebookName.text = string.IsNullOrEmpty(DataPersister.instance._FirstName) ? "Bob" : DataPersister.instance._FirstName;
			_facebookName.Commit();

			_facebookTitle.text = "YOUR PROFILE";
			_facebookTitle.Commit();
			
			_guestTitle.text = "NO LONGER USED";
			_guestTitle.Commit();

			// Parenting to this window means Unity destroys the download object together with the
			// window.
			GameObject iconObj = new GameObject("downloaded facebook icon");
			iconObj.transform.parent = this.transform;
			_facebookIcon = iconObj.AddComponent<FCQuadSpriteDownload>();
		}
		else
		{
			_sub5 = TrackingEventSub5.guest;
			// Recorded only in the not-connected layout, the case where the connect choice is
			// actually offered.
			TournamentDataManager.instance._lastTimeShownFacebookConnectDialog = System.DateTime.Now;
		}
		base.Start();
		DoneLoading();
	}
	
	protected override TrackingEvent GetWindowOpenCloseTrackingEvent()
	{
		return new TrackingEvent(TrackingEventCategory.tournament)
		{
			sub1 = TrackingEventSub1.dialog,
			sub2 = TrackingEventSub2.identity,
			sub4 = _sub5.ToString(),
			sub5 = this.gameObject.name,
			sub6 = TrackingEventSub6.view.ToString(),
			val = 1
		};
	}

	protected override bool Advance()
	{
		// While a transition is running, this returns true and takes no other action.
		if (_inStateTransition)
			return true;
		
		// The Facebook button is active only in the not-connected layout, so advancing there
		// counts as choosing guest; in the connected layout nothing happens.
		if (_facebookButton.activeInHierarchy)
		{
			PlayAsGuest();
			return false;
		}
		
		return false;
	}

	
	public void ConnectToFacebook()
	{
		// The login is only started here, and the window hides at once without waiting for either
		// callback.
		SocialNetworkFacebook.FacebookLogin(OnFbConnected, OnFbError, false);
		SendTracking(TrackingEventSub5.facebook);
		Hide(true);
	}
	public void PlayAsGuest()
	{
		SendTracking(TrackingEventSub5.guest);
		Hide(true);
	}
	
	private void SendTracking(TrackingEventSub5 sub5)
	{
		// The chosen option goes in sub5 here, while the open/close event puts it in sub4 and the
		// object name in sub5.
		TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.tournament)
		{
			sub1 = TrackingEventSub1.dialog,
			sub2 = TrackingEventSub2.identity,
			sub5 = sub5.ToString(),
			sub6 = TrackingEventSub6.click.ToString(),
			val = 1
		}, true);
	}
	
	public void OnFbConnected(string firstName)
	{
		
	}
	
	public void OnFbError(string error)
	{
		// Login failures are uploaded as user errors, tagged with this class name and the error
		// text.
		RemoteSaves.instance.UploadUserError("TournamentFacebookIdentityScreen", "OnFbError: "+error, false);
	}
}
