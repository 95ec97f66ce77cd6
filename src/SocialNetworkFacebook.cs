/*
 * Wraps the Facebook Unity SDK in a static facade covering initialization, login, profile and
 * permission fetches, app requests, batched friend invites and app-link handling. FacebookInit
 * leads to OnInit, which runs any queued login, activates the app, resumes an existing session
 * through OnLoginSuccess and requests the app link once. OnLoginSuccess starts GetMyInfo,
 * GetPermissions and GetAllRequests in parallel, and their callbacks fill shared static state
 * (_privs, _requests, user tracking data) and raise the update events. Invite batches share
 * _friendInvitesPending and _friendInviteIdx, which DoneWithFriendInvites resets. The orientation
 * helpers allow portrait temporarily and restore landscape, and most SDK callbacks call
 * SetPortraitDisabled for that reason.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Facebook.Unity;
using Hashtable = System.Collections.Hashtable;


public static class SocialNetworkFacebook
{
    public class SocialUserData
    {
        public int x;

    }
    /// <summary>
    /// Caps the recipients passed to one FB.AppRequest call. InviteFriendsInternal slices the
    /// pending list into chunks of this size, so 120 ids go out as 50, then 50, then 20.
    /// </summary>
    private const int MAX_FRIEND_INVITES_AT_ONCE = 50;

    /// <summary>
    /// Raised from OnLoginSuccess after the one-second throttle passes and before the profile,
    /// permission and request fetches start.
    /// </summary>
    public static event Action _onFbConnected;

    /// <summary>
    /// These arrays are what login asks for and what AreAllPermissionsGranted checks against. The
    /// string properties below join them with commas on every read.
    /// </summary>
    public static string[] PERMISSIONS_READ = new string[] { "public_profile", "email", "user_friends" };
    public static string[] PERMISSIONS_PUBLISH = new string[] { "publish_actions" };
    /// <summary>
    /// Joined into the "fields" parameter of the /me request in GetMyInfo. The nested
    /// "picture{url}" form returns the picture object that GetPictureURL unpacks.
    /// </summary>
    public static string[] USER_INFO_FIELDS = new string[]{"id", "age_range", "gender", "first_name", "locale", "picture{url}", "email"};
    public static string _permisionsRead { get { return string.Join(",", PERMISSIONS_READ); } }
    public static string _permisionsPublish { get { return string.Join(",", PERMISSIONS_PUBLISH); } }
    public static string _userInfoFields { get { return string.Join(",", USER_INFO_FIELDS); } }
    /// <summary>
    /// Both read the SDK state live on each access rather than caching it.
    /// </summary>
    public static bool _loggedIn { get { return FB.IsLoggedIn; } }
    public static bool _init { get { return FB.IsInitialized; } }

    /// <summary>
    /// Makes FB.GetAppLink run only on the first OnInit that finds the SDK initialized, even when
    /// FacebookInit is called again later.
    /// </summary>
    private static bool _setupDeepLink = false;
    
    /// <summary>
    /// FacebookLogin sets these only when it is passed non-null values, so handlers from an earlier
    /// call stay registered through later calls that pass no callbacks. _onConnected receives the
    /// first name from GetMyInfoCallback, and _onError receives failures from login, the profile
    /// fetch and the request dialog.
    /// </summary>
    private static Action<string> _onConnected = null;
    private static Action<string> _onError = null;
    /// <summary>
    /// Holds a Time.time value. OnLoginSuccess ignores any call before it and then sets it to now
    /// plus one second, so if OnInit and OnLoginDone both report success close together, the login
    /// flow runs once.
    /// </summary>
    public static float _nextLoginAllowed = 0f;
    /// <summary>
    /// Holds permission names filled in by GetPermissionsCallback and read by
    /// AreAllPermissionsGranted.
    /// </summary>
    public static HashSet<string> _privs = new HashSet<string>();
    /// <summary>
    /// Holds a login that was deferred because FacebookLogin ran before the SDK finished
    /// initializing. OnInit invokes it once and then clears it.
    /// </summary>
    private static Action _onInitCallback = null;

    /// <summary>
    /// _friends.Count is sent in the first friends tracking event, and OnGetAllRequestsCallback
    /// rebuilds _requests on each successful fetch.
    /// </summary>
    public static List<FacebookUser> _friends = new List<FacebookUser>();
    public static List<FacebookUser> _invitableFriends = new List<FacebookUser>();
    public static List<FacebookRequest> _requests = new List<FacebookRequest>();
    public static event Action _onFriendsListUpdated;
    public static event Action _onRequestsListUpdated;
    /// <summary>
    /// Ensures the friends-count tracking event in GetMyInfoCallback is sent only once per run.
    /// </summary>
    private static bool _isFirstUpdate = true;

    /// <summary>
    /// _orientation is the last landscape orientation saved by SetPortraitEnabled. _inPortraitMode
    /// tells SetPortraitDisabled whether it needs to force a rotation back.
    /// </summary>
    public static ScreenOrientation _orientation = ScreenOrientation.AutoRotation;
    public static bool _inPortraitMode = false;

    /// <summary>
    /// Serves as the FB.Init completion callback, and FacebookInit also calls it directly when the
    /// SDK is already initialized. A queued login runs before the session checks. The app link is
    /// requested after them, and only once per run.
    /// </summary>
    private static void OnInit()
    {
		ZENLANIX.Debug.Log(string.Format("Facebook OnInit: LoggedIn({0}) Init({1})", _loggedIn, _init));
        if (_init) 
		{
            if (_onInitCallback != null) {
                _onInitCallback();
                _onInitCallback = null;
            }
            ActivateApp();

            if ( _loggedIn ) {
                // If the SDK reports logged in but there is no current token, Disconnect clears
                // the stored id and postpones reconnecting, so the session is not resumed.
                if (AccessToken == null)
                {
                    Disconnect();
                }
                else
                {
                    OnLoginSuccess();
                }
            }


			if (!_setupDeepLink)
			{
				_setupDeepLink = true;
                ZENLANIX.Debug.Log("SocialNetworkFacebook.OnInit: _setupDeepLink = " + _setupDeepLink);
				FB.GetAppLink(GotDeepLink);
			}
		}
    }

    /// <summary>
    /// Drops empty results and the literal placeholder strings the SDK returns when no link is
    /// present. The parsing coroutine runs on GameLoadingManager because a static class cannot
    /// start coroutines itself.
    /// </summary>
    private static void GotDeepLink(string text)
    {
        if (!string.IsNullOrEmpty(text) && text != "null" && text != "<platform dependent>")
        {
            GameLoadingManager.instance.StartCoroutine(GotDeepLinkCor(text));
        }
    }

    static IEnumerator GotDeepLinkCor(string text)
    {
        // wait some frames
        yield return 0;
        yield return 0;
        yield return 0;
        yield return 0;
        yield return 0;

        // wait till stuff is loaded
        while (!Brain.FullyLoaded)
        {
            yield return 0;
        }
        while (!TuningDataManager.instance._tuningDataDownloaded)
        {
            yield return 0;
        }

        // The forced fetch bypasses the ten-minute throttle, so any request carried by the link is
        // loaded right away.
        GetAllRequests(true);

        string decodedUrl = null;

        ZENLANIX.Debug.Log("Facebook.GotDeepLink: " + text);
        decodedUrl = text;

        // Only the text between the first and second '?' is used as the query string. A link with
        // no '?' is rejected.
        string[] firstSplit = decodedUrl.Split('?');
        if (firstSplit == null || firstSplit.Length < 2)
        {
            ZENLANIX.Debug.LogWarning("Facebook.GotDeepLink: failed, couldnt split url");
            yield break;
        }

        string queryString = firstSplit[1];
        string[] queryParams = queryString.Split('&');
        if (queryParams == null || queryParams.Length <= 0)
        {
            ZENLANIX.Debug.LogWarning("Facebook.GotDeepLink: failed, couldnt split queryString");
            yield break;
        }

        Dictionary<string, string> queryDict = new Dictionary<string, string>(queryParams.Length);
        for (int i = 0, n = queryParams.Length; i < n; i++)
        {
            // A parameter without '=' aborts the whole link. Only the text between the first and
            // second '=' is kept as the value.
            string[] param = queryParams[i].Split('=');
            if (param == null || param.Length < 2)
            {
                ZENLANIX.Debug.LogWarning("Facebook.GotDeepLink: failed, couldnt split param: " + queryParams[i]);
                yield break;
            }
            // Keys are compared after decoding, and a repeated key makes Add throw, which ends the
            // coroutine.
            queryDict.Add(HelperMethods.UrlDecode(param[0]), HelperMethods.UrlDecode(param[1]));
        }

        // A feed link comes in two forms. "postGuid" holds a base64 id that is sent to the server
        // with the current access token, and the server's reply goes to FacebookClickFeedResponse.
        // "postData" holds a base64 JSON post that is decoded and checked locally.
        if (queryDict.ContainsKey("action"))
        {
            string action = queryDict["action"];
            if (action == "feed")
            {
                if (queryDict.ContainsKey("postGuid"))
                {
                    string postGuidB64 = queryDict["postGuid"];
                    if (string.IsNullOrEmpty(postGuidB64))
                    {
                        ZENLANIX.Debug.LogWarning("Facebook.GotDeepLink: failed, postGuid is null or empty");
                        yield break;
                    }

                    string postGuid = HelperMethods.Base64Decode(postGuidB64);
                    if (string.IsNullOrEmpty(postGuid))
                    {
                        ZENLANIX.Debug.LogWarning("Facebook.GotDeepLink: failed, couldnt b64 decode postGuid: " + postGuidB64);
                        yield break;
                    }
                    else
                    {
                        RemoteSaves.instance.FacebookClickFeed(postGuid, false, AccessToken, FacebookClickFeedResponse);
                    }
                }
                else if (queryDict.ContainsKey("postData"))
                {
                    string postGuidB64 = queryDict["postData"];
                    if (string.IsNullOrEmpty(postGuidB64))
                    {
                        ZENLANIX.Debug.LogWarning("Facebook.GotDeepLink: failed, postData is null or empty");
                        yield break;
                    }
                    // The UTF-8 decoder is tried first, and HelperMethods.Base64Decode is tried
                    // only if decoding or JSON parsing gives nothing. If both fail, the link is
                    // silently ignored.
                    FacebookPost post = DecodeAndParseFacebookPost(postGuidB64, HelperMethods.Base64DecodeUtf8);
                    if (post == null)
                    {
                        post = DecodeAndParseFacebookPost(postGuidB64, HelperMethods.Base64Decode);
                    }
                    if (post != null)
                    {
                        HandleFacebookFeedPostClick(post);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Returns null when the decoder yields an empty string or the JSON does not parse, and logs
    /// which step failed. The decoder is a parameter so the caller can retry the same input with
    /// another one.
    /// </summary>
    private static FacebookPost DecodeAndParseFacebookPost(string encodedPostData, Func<string, string> decoder) {
        string decodedPostStr = decoder(encodedPostData);
        FacebookPost post = null;
        if (string.IsNullOrEmpty(decodedPostStr)) {
            ZENLANIX.Debug.LogWarning("SocialNetworkFacebook.DecodeAndParseFacebookPost: could not decode base64 string from " + encodedPostData);
        } else {
            post = HelperMethods.ParseJson<FacebookPost>(decodedPostStr);
            if (post == null) {
                ZENLANIX.Debug.LogWarning("SocialNetworkFacebook.DecodeAndParseFacebookPost: couldn't parse json from " + decodedPostStr);
            }
        }
        return post;
    }

    /// <summary>
    /// This overload is the one FB.GetAppLink binds to. An SDK error stops processing; otherwise
    /// the raw result text goes through the string overload's filtering.
    /// </summary>
    private static void GotDeepLink(Facebook.Unity.IResult result)
    {
        ZENLANIX.Debug.Log("SocialNetworkFacebook.GotDeepLink: result.Text = " + (result.RawResult ?? "null") + " and result.Error = " + (result.Error ?? "null"));
        if (!string.IsNullOrEmpty(result.Error))
        {
            ZENLANIX.Debug.LogWarning("Facebook.GotDeepLink: error: " + result.Error);
            return;
        }
        GotDeepLink(result.RawResult);
    }

    /// <summary>
    /// Rejects a post that fails ValidateMessage(0) or whose playerFbId equals the player's own
    /// stored Facebook id, and shows a message explaining the rejection.
    /// </summary>
    private static void HandleFacebookFeedPostClick(FacebookPost post)
    {
        if (!post.ValidateMessage(0))
        {
            ZENLANIX.Debug.Log("HandleFacebookFeedPostClick: failed validation");
            Brain.instance.ShowGenericInfoMessage("Sorry, but this gift is not valid!", null, "OK", "Hollywood Casino", false);
            return;
        }
        if (post.playerFbId == DataPersister.instance._FacebookUserId)
        {
            ZENLANIX.Debug.Log("HandleFacebookFeedPostClick: invalid post, it belongs to you");
            Brain.instance.ShowGenericInfoMessage("Sorry, but you can't claim your own gifts!", null, "OK", "Hollywood Casino", false);
            return;
        }
    }

    /// <summary>
    /// Forces a gift check so a gift granted by the server shows up at once, then displays the
    /// server's reply text unchanged.
    /// </summary>
    public static void FacebookClickFeedResponse(string result)
    {
        FreeGiftManager.instance.CheckForGifts(true);
        Brain.instance.ShowGenericInfoMessage(result, null, "OK", "Hollywood Casino", false);
    }

    /// <summary>
    /// Passed to FB.Init as the hide-Unity callback and only logs the visibility flag.
    /// </summary>
    private static void OnHideUnity( bool isGameShown )
    {
        ZENLANIX.Debug.Log("Facebook: Is game showing? " + isGameShown);
    }

    /// <summary>
    /// Restores landscape and shows the friend-invited window unless the mail was feedback. It then
    /// clears the feedback flag so the next mail is treated as an invite.
    /// </summary>
    private static void HandleEtceteraManagerMailComposerFinishedEvent( string msg )
    {
        SetPortraitDisabled();
        if( !OptionsScreen._sendingFeedback ) {
            UiManager.instance.ShowFriendInvitedWindow();
        }
        OptionsScreen._sendingFeedback = false;
    }

    /// <summary>
    /// Marks the cloud-sync state as REQUEST, which OnLoginSuccess later moves to DONE. Before
    /// initialization the login is queued as the parameterless overload, so a deferred login always
    /// asks for read permissions, and the tracking event is only sent on the immediate path.
    /// </summary>
    public static void FacebookLogin(Action<string> onConnected = null, Action<string> onError = null, bool requirePublish = false)
    {
        UiManager._facebookConnectedCloudSync = (int)Enums.FACEBOOK_CONNECT.REQUEST;

        if (onConnected != null)
        {
            _onConnected = onConnected;
        }
        if (onError != null)
        {
            _onError = onError;
        }

        if (!_init) 
		{
			ZENLANIX.Debug.Log("Facebook: tried to login but we're not init'd yet.");
            _onInitCallback = FacebookLoginInternal;
        }
        else {
            TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug) { sub1 = TrackingEventSub1.fb_connect, sub2 = TrackingEventSub2.login, cnt = 1 }, true);
            FacebookLoginInternal(requirePublish);
        }
    }

    /// <summary>
    /// Parameterless so it fits the Action type of _onInitCallback.
    /// </summary>
    private static void FacebookLoginInternal()
    {
        FacebookLoginInternal(false);
    }

    /// <summary>
    /// Uses publish permissions when requirePublish is set and read permissions otherwise. Both
    /// paths end in OnLoginDone.
    /// </summary>
    private static void FacebookLoginInternal(bool requirePublish)
    {
		ZENLANIX.Debug.Log("Facebook: logging in");
        if (requirePublish) {
            FB.LogInWithPublishPermissions(PERMISSIONS_PUBLISH, OnLoginDone);
            return;
        }
        FB.LogInWithReadPermissions(
			PERMISSIONS_READ, 
			OnLoginDone
		);
    }

    /// <summary>
    /// Restores landscape, then does nothing outside play mode. If the SDK is already initialized
    /// it replays OnInit, so session resume and app-link setup still happen. An exception from
    /// FB.Init is logged and not rethrown.
    /// </summary>
    public static void FacebookInit()
    {
		ZENLANIX.Debug.Log("FacebookInit: called init!");
        SetPortraitDisabled();

        if( HelperMethods.IsApplicationPlaying() ) {
            if (_init) {
                ZENLANIX.Debug.Log("FacebookInit: already init"); 
                OnInit();
            } else {
                ZENLANIX.Debug.Log("FacebookInit: starting init"); 
                try {
                    FB.Init(OnInit, OnHideUnity);
                }
                catch(Exception ex) {
                    ZENLANIX.Debug.LogException(ex);
                }
            }
        }
    }

    /// <summary>
    /// Does nothing when logged out, and cb is not invoked in that case.
    /// </summary>
    private static void GetPermissions(Action cb = null)
    {
        ZENLANIX.Debug.Log("Facebook: GetPermissions");
		if (!_loggedIn) {
            return;
        }
        FB.API("/me/permissions", HttpMethod.GET, (response) => {
            GetPermissionsCallback(response, cb);
        });
    }
        
	/// <summary>
	/// Parses {"data":[{"permission":...,"status":...}]} into _privs. On an SDK error it returns
	/// without calling cb. If parsing throws, the fallback searches the raw text for a quoted
	/// "publish_actions" and, if found, reduces _privs to that single name.
	/// </summary>
	private static void GetPermissionsCallback(IGraphResult response, Action cb)
    {
        ZENLANIX.Debug.Log("Facebook: GetPermissions: " + response.RawResult);
		if (!string.IsNullOrEmpty(response.Error)) 
		{
			ZENLANIX.Debug.LogError("Facebook: GetPermissions. Error: " + response.Error);
            return;
        }
        try {
            Dictionary<string, object> json = Facebook.MiniJSON.Json.Deserialize(response.RawResult) as Dictionary<string, object>;

            if ( json.ContainsKey("data") ) {
                List<object> data = json["data"] as List<object>;
                // _privs is replaced only when the response has a "data" key, so a response
                // without it keeps the previous set.
                _privs.Clear();
                data.Map(item => {
                    Dictionary<string, object> pr = item as Dictionary<string, object>;
                    if (pr.ContainsKey("status") && pr.ContainsKey("permission") && pr["status"].ToString().Equals("granted")) {
                        _privs.Add(pr["permission"].ToString());
                    } else {
                        foreach (KeyValuePair<string, object> pair in pr) {
                            _privs.Add(pair.Key);
                        }
                    }
                });

                ZENLANIX.Debug.Log("Facebook: GetPermissions: got all privs success! count=" + _privs.Count);
            }
        } catch(Exception ex) {
            ZENLANIX.Debug.LogWarning("Facebook: GetPermissions: failed parsing. falling back to naive mode");
            ZENLANIX.Debug.LogWarning(ex.ToString());
            if (response.RawResult.Contains("\"publish_actions\"")) {
                ZENLANIX.Debug.Log("Facebook: GetPermissions: got priv!");
                _privs.Clear();
                _privs.Add("publish_actions");
            }
        }

        if (cb != null) {
            cb();
        }
    }

    /// <summary>
    /// Checks that every name in the chosen array is present. Example: with _privs {public_profile,
    /// email}, the read check returns false because user_friends is missing. Before
    /// GetPermissionsCallback has filled _privs, both checks are false.
    /// </summary>
    public static bool AreAllPermissionsGranted(bool publishPermissions = false) {
        List<string> privs = new List<string>(_privs);
        if (publishPermissions) {
            return privs.ContainsAll(new List<string>(PERMISSIONS_PUBLISH));
        } else {
            return privs.ContainsAll(new List<string>(PERMISSIONS_READ));
        }
    }

	/// <summary>
	/// An empty token is treated as a broken session and triggers Disconnect. Otherwise it requests
	/// the profile with the USER_INFO_FIELDS list and activates the app again.
	/// </summary>
	private static void GetMyInfo()
    {
        if (string.IsNullOrEmpty(AccessToken)) {
            ZENLANIX.Debug.LogError("Facebook: GetMyInfo: disconnecting because access token is null");
            Disconnect();
        } else {
            ZENLANIX.Debug.Log("Facebook: GetMyInfo: start");
            FB.API("/me", HttpMethod.GET, GetMyInfoCallback, new Dictionary<string, string>{{"fields", _userInfoFields}});
			ActivateApp();
		}
    }

    public static void ActivateApp()
    {
        if (_init) {
            FB.ActivateApp();
        }
    }

    /// <summary>
    /// Gives up quietly on a null response, empty text or non-dictionary JSON. Only an SDK error
    /// reaches _onError. Each present field is copied into the tracking data, which is then
    /// uploaded. After that, _onConnected is called only if first_name exists, and the
    /// friends-updated event is raised.
    /// </summary>
    private static void GetMyInfoCallback(IResult response)
    {
        if (response == null) {
            ZENLANIX.Debug.LogWarning("Facebook get info failed. response is null.");
            return;
        }

		if (!string.IsNullOrEmpty(response.Error)) 
        {
			ZENLANIX.Debug.LogErrorFormat("Facebook get info failed with error: {0}\nRawResult: {1}", response.Error, response.RawResult);

			if (_onError != null) {
				_onError(response.Error);
			}
            return;
        }

        if (string.IsNullOrEmpty(response.RawResult)) {
            ZENLANIX.Debug.LogWarning("Facebook get info failed. response.text is empty.");
            return;
        }

        ZENLANIX.Debug.Log("Facebook: api response: " + HelperMethods.MaxLength(response.RawResult, 200));

        Dictionary<string, object> details = Facebook.MiniJSON.Json.Deserialize(response.RawResult) as Dictionary<string, object>;

        if (details == null) {
            return;
        }

        //save id
        if (details.ContainsKey("id")) {
            DataPersister.instance._FacebookUserId = details["id"].ToString();
            ZENLANIX.Debug.Log("Facebook: got Facebook user id: " + DataPersister.instance._FacebookUserId);
        }
        UserTrackingData userData = UserTrackingData._instance;

        if(details.ContainsKey("email")){
            userData.email = (string)details["email"];
        }
      

		// Expects month/day/year. Example: "07/04/1990" splits into ["07","04","1990"] and becomes
		// DateTime(1990, 7, 4). Any count other than three parts leaves the birthday unset.
		if ( details.ContainsKey("birthday")) 
        {
            string[] b = ((string)details["birthday"]).Split(new char[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (b.Length == 3) {
                userData.birthday = new System.DateTime(int.Parse(b[2]), int.Parse(b[0]), int.Parse(b[1]));
            }
        }

        if (details.ContainsKey("gender"))
        {
            string tempGender = details["gender"] as string;
            userData.gender = tempGender;
        }

        if (details.ContainsKey("picture"))
        {
            Dictionary<string, object> pct = details["picture"] as Dictionary<string, object>;
			userData.avatarUrl = GetPictureURL(pct);
        }
			
		if ( details.ContainsKey("first_name"))
        {
			userData.first_name = (string)details["first_name"];
            DataPersister.instance._log.firstName = userData.first_name;
        }

        if (details.ContainsKey("locale")) {
            userData.locale = (string)details["locale"];
        }

        if (details.ContainsKey("location")) {
            Dictionary<string, object> location = (Dictionary<string, object>)details["location"];
            if (location.ContainsKey("name")) {
                userData.location = (string)location["name"];
            }
        }
        RemoteSaves.instance.UploadUserTrackingData();

        if (_onConnected != null) {
            if( details.ContainsKey("first_name") ) {
                string fName = details["first_name"].ToString();
                _onConnected(fName);
            }
        }
        
        // The friends tracking event is sent only when a listener is subscribed, and only the
        // first time.
        if( _onFriendsListUpdated != null ) {
            _onFriendsListUpdated();
            if( _isFirstUpdate ) {
                _isFirstUpdate = false;
                TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.channel) { sub2 = TrackingEventSub2.friends, val = _friends.Count, cnt = 1 }, true);
            }
        }
    }

	/// <summary>
	/// Expects the Graph shape {"data":{"url":...}} and returns null when the dictionary, "data" or
	/// "url" is missing.
	/// </summary>
	private static string GetPictureURL(Dictionary<string, object> dic)
	{
		if (dic != null) {
			Dictionary<string, object> data = dic.SafeGet<Dictionary<string, object>>("data");

			if (data != null) {
				return data.SafeGet<string>("url");			
			}
		}

		return null;
	}

    /// <summary>
    /// Success is decided by FB.IsLoggedIn, not by result.Error. When login failed without an SDK
    /// error, a fixed message is substituted so OnLoginFailed always receives text.
    /// </summary>
    private static void OnLoginDone(ILoginResult result)
    {
		ZENLANIX.Debug.Log(string.Format("Facebook: OnLoginDone. Text({0}) Error({1}) LoggedIn({2}) Init({3})", result.RawResult, result.Error, _loggedIn, _init));

        bool isSuccess = true;
        string error = null;

        if (!_loggedIn) {
            isSuccess = false;
            if (!string.IsNullOrEmpty(result.Error)) {
                error = result.Error;
            } else {
                error = "fb.loggedIn = false";
            }
        } else {
            isSuccess = true;
            error = result.Error;
        }

        if (isSuccess) {
            ZENLANIX.Debug.Log("----> SNFB: isLoggedIn = true");
            OnLoginSuccess();
        } else {
            OnLoginFailed(error);
        }
    }

    /// <summary>
    /// Example: a call at Time.time 10.2 after an earlier success at 9.8 (which set the limit to
    /// 10.8) returns immediately. The cloud-sync state moves to DONE only if FacebookLogin had set
    /// it to REQUEST, so a resumed session leaves it unchanged.
    /// </summary>
    private static void OnLoginSuccess()
    {
        ZENLANIX.Debug.Log("----> SNFB: Entering OnLoginSuccess method!");
        if (Time.time < _nextLoginAllowed) {
            ZENLANIX.Debug.Log("----> SNFB: OnLoginSuccess - bailing out because " + Time.time + " < " + _nextLoginAllowed);
            return;
        }
        _nextLoginAllowed = Time.time + 1;

        SetPortraitDisabled();
        if (UiManager._facebookConnectedCloudSync == (int)Enums.FACEBOOK_CONNECT.REQUEST) {
            UiManager._facebookConnectedCloudSync = (int)Enums.FACEBOOK_CONNECT.DONE;
        }

        if (_onFbConnected != null) {
            _onFbConnected();
        }

        GetMyInfo();
        GetPermissions();
        GetAllRequests();

        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug) { sub1 = TrackingEventSub1.fb_connect, sub2 = TrackingEventSub2.connected, cnt = 1 }, true);
    }

    /// <summary>
    /// Logs out to discard any partial session, records the error text in tracking, then calls
    /// _onError.
    /// </summary>
    private static void OnLoginFailed(string error)
	{
		SetPortraitDisabled();
		ZENLANIX.Debug.LogWarning ("Facebook: OnLoginFailed: " + error);

        // invalidate the access token, just to be safe
        FB.LogOut();

        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug) { sub1 = TrackingEventSub1.fb_connect, sub2 = TrackingEventSub2.error, cnt = 1, txt_val = error }, true);

        if (_onError != null) {
            _onError(error);
        }
	}

    /// <summary>
    /// Restores landscape and forwards the error to the same _onError handler that login uses.
    /// </summary>
    private static void OnReqDialogFailed(string error)
    {
        SetPortraitDisabled();
        ZENLANIX.Debug.LogWarning("Facebook: OnReqDialogFailed: " + error);

        if (_onError != null) {
            _onError(error);
        }
    }

    /// <summary>
    /// _friendInviteIdx is the next index into the pending list. _friendsInvited is a running count
    /// of unique recipients. _friendsInvitedHash deduplicates that count, and _inviteCallerName is
    /// attached to each invite tracking event.
    /// </summary>
    private static int _friendInviteIdx = 0;
    private static List<string> _friendInvitesPending;
    private static int _friendsInvited = 0;
    private static HashSet<string> _friendsInvitedHash = new HashSet<string>();
    private static string _inviteCallerName;

    /// <summary>
    /// Arranges for landscape to be restored when the current full-screen window closes. It saves
    /// the orientation only when it is a landscape one, so an earlier saved value survives a call
    /// made while already in portrait.
    /// </summary>
    public static void SetPortraitEnabled()
    {
        if( UiManager.instance != null && UiManager.instance._currentFullScreenWindow != null ) {
            UiManager.instance._currentFullScreenWindow.AddOnCloseCallback(SetPortraitDisabled);
        }
        if (Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeRight  || Screen.orientation == ScreenOrientation.Landscape)
        {
            _orientation = Screen.orientation;
            ZENLANIX.Debug.Log("SetPortraitEnabled: saving orientiation: " + _orientation.ToString());
        }
        
        Screen.autorotateToPortrait = true;
        Screen.autorotateToPortraitUpsideDown = true;
        _inPortraitMode = true;
    }
    
    /// <summary>
    /// Forces the saved landscape orientation, or LandscapeRight when the saved value is not left
    /// or right, then switches back to AutoRotation so the flags below limit rotation to landscape.
    /// The flags are reset even when portrait mode was not active.
    /// </summary>
    public static void SetPortraitDisabled()
    {
        if (_inPortraitMode) {
            _inPortraitMode = false;
            if (_orientation == ScreenOrientation.LandscapeLeft || _orientation == ScreenOrientation.LandscapeRight) {
                ZENLANIX.Debug.Log("SetPortraitDisabled: returning to previous orientiation: " + _orientation.ToString());
                
                Screen.orientation = _orientation;
            } else {
                ZENLANIX.Debug.Log("SetPortraitDisabled: returning to default orientiation: " + ScreenOrientation.LandscapeRight.ToString());

                Screen.orientation = ScreenOrientation.LandscapeRight;
            }

            Screen.orientation = ScreenOrientation.AutoRotation;
        }

        Screen.autorotateToPortrait = false;
        Screen.autorotateToPortraitUpsideDown = false;
        Screen.autorotateToLandscapeLeft   = true;
        Screen.autorotateToLandscapeRight  = true;
    }

    /// <summary>
    /// Clears the stored Facebook id, resets the try counter and pushes the next connect attempt 48
    /// hours out before logging out of the SDK.
    /// </summary>
    public static void Disconnect()
    {
        DataPersister.instance._FacebookUserId = null;
        DataPersister.instance._log.fbTries = 0;
        DataPersister.instance._log.fbConxNextTime = System.DateTime.UtcNow.AddHours(48);
        FB.LogOut();
    }

    public static void LogPurchase(TrackingEvent e)
    {
    }

    /// <summary>
    /// Wraps a single user in a list and reuses the batch path.
    /// </summary>
    public static void InviteFriend<T>(T user, string callerName, Action onSuccess = null, Action onFail = null) where T : FacebookUser {
        List<FacebookUser> friends = new List<FacebookUser>() { user };
        InviteFriends(friends, callerName, onSuccess, onFail);
    }

    /// <summary>
    /// Clears any previous batch first, so a new call abandons unfinished chunks. An empty list
    /// returns with the state cleared. Only each friend's _snId is kept.
    /// </summary>
    public static void InviteFriends<T>(List<T> friends, string callerName, Action onSuccess = null, Action onFail = null) where T : FacebookUser
    {
        _inviteCallerName = callerName;
        DoneWithFriendInvites();

        int c = friends.Count;
        if (c == 0) {
            return;
        }

        _friendInvitesPending = new List<string>();
        for (int i = 0; i < c; i++) {
            _friendInvitesPending.Add(friends[i]._snId);
        }

        InviteFriendsInternal(onSuccess, onFail);
    }
    
    /// <summary>
    /// Sends the chunk that starts at _friendInviteIdx and advances the index before the dialog
    /// opens. Example with 120 ids: chunks 0-50, 50-100 and 100-120, then a call with 0 left ends
    /// the batch. Later chunks are sent without the caller's callbacks, so those run only after the
    /// first chunk.
    /// </summary>
    private static void InviteFriendsInternal(Action onSuccess = null, Action onFail = null)
    {
        int friendCount = _friendInvitesPending.Count;
        if (friendCount == 0) {
            DoneWithFriendInvites();
            return;
        }

        int inviteCount = Math.Min(MAX_FRIEND_INVITES_AT_ONCE, friendCount - _friendInviteIdx);
        // invite a maximum amount of friends in each facebook request
        List<string> fbIds = _friendInvitesPending.GetRange(_friendInviteIdx, inviteCount);

        if (fbIds.Count > 0) {
            ZENLANIX.Debug.Log(string.Format("InviteFriends: inviting friends {0} to {1}. count({2} / {3})", _friendInviteIdx, _friendInviteIdx + inviteCount, fbIds.Count, _friendInvitesPending.Count));
            _friendInviteIdx = _friendInviteIdx + inviteCount;
            // Only the message, recipient ids, empty data, title and callback are set; filters,
            // exclusions and the recipient cap are left null.
            FB.AppRequest("Come play Hollywood Casino with me!", fbIds.ToArray(),
                          null/*filters*/,
                          null/*excludeIds*/,
                          null/*maxRecipients*/,
                          string.Empty/*data*/,
                          "Slots Vacation Invite"/*title*/,

                          (IAppRequestResult res) => { InviteFriendsCallback(res, onSuccess, onFail); }/*callback*/
                      );
        } else {
            ZENLANIX.Debug.Log("InviteFriends: no more friends to invite!");
            DoneWithFriendInvites();
        }
    }

    //FB OS: request dialog callback
    private static void InviteFriendsCallback(IResult response, Action onSuccess = null, Action onFail = null)
    {
		SetPortraitDisabled();

        // Success needs no SDK error and a response holding both "to" and "request" with at least
        // one recipient. Every recipient gets a tracking event tagged with the request id, but
        // only ids not yet in the hash raise the unique count.
        bool isSuccess = string.IsNullOrEmpty(response.Error);
        if (!isSuccess) {
            ZENLANIX.Debug.Log("InviteFriendsCallback: failed! " + response.Error);
        } else {
            isSuccess = false;
            ZENLANIX.Debug.Log("InviteFriendsCallback: success! " + response.RawResult);
            Dictionary<string, object> dict = Facebook.MiniJSON.Json.Deserialize(response.RawResult) as Dictionary<string, object>;
            object to, req;
            if (dict.TryGetValue("to", out to) && dict.TryGetValue("request", out req)) {
                List<object> recepients = to as List<object>;
                string fbRequestId = req as string;
                int nFriendsInvitedBefore = _friendsInvited;
                for (int i = 0, n = recepients.Count; i < n; i++) {
                    isSuccess = true;
                    string fbid = recepients[i] as string;                    
                    if (!_friendsInvitedHash.Contains(fbid)) {
                        _friendsInvited++;
                        _friendsInvitedHash.Add(fbid);
                    }

                    TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.channel) { sub2 = TrackingEventSub2.invite, sub4 = "client", sub5 = "facebook", sub6 = TrackingEventSub6.send.ToString(), txt_val = _inviteCallerName, val = 1, target_fbId = fbid, fb_req_id = fbRequestId, playerFbId = DataPersister.instance._FacebookUserId, cnt = 1 }, true);
                }
                
                // Bounds the deduplication set at 100 ids. Recipients after a clear are counted as
                // unique again.
                if (_friendsInvitedHash.Count >= 100) {
                    _friendsInvitedHash.Clear();
                }
                
                ZENLANIX.Debug.Log(string.Format("InviteFriendsCallback: invited {0} friends and {1} uniques.", recepients.Count, _friendsInvited - nFriendsInvitedBefore));

            } else {
                ZENLANIX.Debug.Log("InviteFriendsCallback: failed converting json object to list");
                isSuccess = false;
            }
        }

        // While the pending list still exists, the next chunk is sent. Any failure drops the
        // remaining chunks.
        if (isSuccess) {
            LobbyBottomBarUnified.instance.ShowNotification(LobbyBottomBarNotification.Type.InviteSent);
            if (_friendInvitesPending != null) {
                InviteFriendsInternal();
            } else {
                DoneWithFriendInvites();
            }
            if (onSuccess != null) {
                onSuccess();
            }
        } else {
            LobbyBottomBarUnified.instance.ShowNotification(LobbyBottomBarNotification.Type.InviteError);
            DoneWithFriendInvites();
            if (onFail != null) {
                onFail();
            }
        }
    }

    /// <summary>
    /// Resets the batch cursor and pending list. InviteFriends, failures and the empty-chunk path
    /// all call it.
    /// </summary>
    private static void DoneWithFriendInvites()
    {
        _friendInviteIdx = 0;
        _friendInvitesPending = null;
    }
	
    /// <summary>
    /// Throttles request fetches to one per ten minutes. An error pulls the next check to thirty
    /// seconds out.
    /// </summary>
    private static DateTime _nextAppRequestsCheck = DateTime.MinValue;
    /// <summary>
    /// Requires loaded saved data, downloaded tuning data and a login. The next-check time is set
    /// before the request, so calls made while it is in flight do not send another one, unless
    /// force is set.
    /// </summary>
    public static void GetAllRequests(bool force = false)
	{
        if (DataPersister.instance == null || DataPersister.instance._data == null || !TuningDataManager.instance._tuningDataDownloaded) {
            return;
        }
		if(_loggedIn)
		{
            if (force || (DateTime.UtcNow >= _nextAppRequestsCheck)) {
                _nextAppRequestsCheck = DateTime.UtcNow.AddMinutes(10);
                FB.API("/me/apprequests", HttpMethod.GET, OnGetAllRequestsCallback, new Dictionary<string, string>{ { "fields", "object,action_type,application,created_time,data,from,id,message,to"} });
            }
        }
    }
	
	/// <summary>
	/// On error it returns without raising _onRequestsListUpdated. On success _requests is rebuilt
	/// from scratch, and each invalid request is deleted from the server without a refetch.
	/// </summary>
	private static void OnGetAllRequestsCallback(IResult response)
    {
		if(!string.IsNullOrEmpty(response.Error))
		{
            ZENLANIX.Debug.LogWarning("Facebook.OnGetAllRequestsCallback: ERROR!!!! " + response.Error);
            _nextAppRequestsCheck = DateTime.UtcNow.AddMinutes(0.5);
            return;
		}
		else {
            ZENLANIX.Debug.Log("Facebook.OnGetAllRequestsCallback: GOOD!!!! " + response.RawResult);
            if (_requests == null) {
                _requests = new List<FacebookRequest>();
            } else {
                _requests.Clear();
            }

            Dictionary<string, object> reqs = Facebook.MiniJSON.Json.Deserialize(response.RawResult) as Dictionary<string, object>;
            List<object> data = reqs["data"] as List<object>;
			for(int i = 0, n = data.Count; i < n; i++)
            {
                Dictionary<string, object> result_r = data[i] as Dictionary<string, object>;
                FacebookRequest facebookRequest = new FacebookRequest(result_r);
                
                if (facebookRequest.isValid)
                {
                    _requests.Add(facebookRequest);
                }
				else
				{
                    ZENLANIX.Debug.LogWarning("Facebook.OnGetAllRequestsCallback: deleting this request because its not valid: " + facebookRequest.requestId);
                    DeleteRequest(facebookRequest.requestId);
				}
			}
        }
        if (_onRequestsListUpdated != null) {
            _onRequestsListUpdated();
        }
	}

	/// <summary>
	/// The deletion result is only logged. When doFetch is set, a forced refetch follows whether or
	/// not the delete succeeded.
	/// </summary>
	public static void DeleteRequest(string requestId, bool doFetch = false)
	{
		if (_loggedIn) 
		{
			FB.API (string.Format ("/{0}", requestId), HttpMethod.DELETE, (IGraphResult response) => {
				if (!string.IsNullOrEmpty (response.Error)) {
					ZENLANIX.Debug.LogWarning ("Facebook.OnRequestDeleteCallback: Couldn't remove request(" + requestId + ") with error: " + response.Error);
				} else {
					ZENLANIX.Debug.Log ("Facebook.OnRequestDeleteCallback: Successfully removed request(" + requestId + ") with response: " + response.RawResult);
				}
				if (doFetch) {
					GetAllRequests (true);
				}
			});
		}
	}

    /// <summary>
    /// Does nothing when logged out. onSuccess can receive null if the picture object has no url. A
    /// response without "picture" logs an error and calls neither callback.
    /// </summary>
    public static void GetAvatarURL(string fbid, Action<string> onSuccess, Action onFail = null)
    {
        if (_loggedIn) {
            FB.API(string.Format("/{0}?fields=picture", fbid), HttpMethod.GET, (IGraphResult response) => {
                if (string.IsNullOrEmpty(response.Error)) {
                    Dictionary<string, object> dics = Facebook.MiniJSON.Json.Deserialize(response.RawResult) as Dictionary<string, object>;
                    if (dics.ContainsKey("picture")) {
                        Dictionary<string, object> pct = dics["picture"] as Dictionary<string, object>;
                        
                        string pictRul = GetPictureURL(pct);
                        
                        if (onSuccess != null) {
                            onSuccess(pictRul);
                        }
                    } else {
                        ZENLANIX.Debug.LogError("Facebook.GetAvatarURL: response.text doesn't contain picture key");
                    }
                } else {
                    if (onFail != null) {
                        onFail();
                    }
                }
            });
        }
    }

    /// <summary>
    /// Both return null when the SDK has no current access token.
    /// </summary>
    public static string UserId
    {
        get {
            return Facebook.Unity.AccessToken.CurrentAccessToken == null ? null : Facebook.Unity.AccessToken.CurrentAccessToken.UserId;
        }
    }

    public static string AccessToken
    {
        get {
            return Facebook.Unity.AccessToken.CurrentAccessToken == null ? null : Facebook.Unity.AccessToken.CurrentAccessToken.TokenString;
        }
    }
}
