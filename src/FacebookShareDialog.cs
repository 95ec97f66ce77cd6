/*
 * Presents a Facebook share prompt, as a modal panel or as a banner that any tap dismisses, and
 * shares a link whose query carries an encoded reward post. ShowDialog instantiates a prefab
 * loaded from Resources and copies its settings onto the instance before Start enables the
 * matching container. ShareClicked ensures login and permissions, re-entering itself from the
 * login callback. Share then builds the post and calls FB.ShareLink, and FeedCallback closes the
 * dialog and tracks success when no error comes back.
 */
using UnityEngine;
using System;
using JsonFx.Json;
using Facebook.Unity;

public class FacebookShareDialog : MonoBehaviour
{
    public enum e_FacebookShareDialogType
    {
        BANNER = 0,
        MODAL
    }

    public GameObject modalDialogContainer;
    public GameObject bannerDialogContainer;

    protected static readonly string _dialogPrefabPath = "LoadableAssets/FacebookShareDialog";
    /// <summary>
    /// Shared by all dialogs: when true, Start hides both containers and begins sharing
    /// immediately, and Update skips banner dismissal.
    /// </summary>
    public static bool _automaticSharing = false;

    protected static GameObject          _dialogPrefab;
    /// <summary>
    /// Latest dialog created by ShowDialog; each call replaces it, and CloseDialog acts only on
    /// this one.
    /// </summary>
    protected static FacebookShareDialog _facebookShareDialogClone;

    /// <summary>
    /// Must be assigned before Start, which reads it once to choose the visible container.
    /// </summary>
    protected e_FacebookShareDialogType _dialogType;
    protected FacebookPost              _fbPost;
    protected string                    _defaultMessage = string.Empty;

    protected DateTime          _startDate;
    protected TrackingEvent     _onShareClicked;
    protected TrackingEvent     _onShareStart;
    protected TrackingEvent     _onShareSuccess;
    protected TreasurePrizeType _prizeType;
    
    protected string _feedLinkCaption;
    protected string _feedLinkDescription;
    protected string _feedPicture;

    public static void ShowDialog(e_FacebookShareDialogType dialogType, RectTransform parentSizeRect, DateTime startDate,
                                  TrackingEvent onShareClicked, TrackingEvent onShareStart, TrackingEvent onShareSuccess,
                                  TreasurePrizeType prizeType, string feedLinkCaption, string feedLinkDescription, string feedPicture,
                                  string defaultMessage = "")
    {
        // Retried on each call until it succeeds, so a missing prefab logs an error every time.
        if (_dialogPrefab == null)
        {
            _dialogPrefab = Resources.Load(_dialogPrefabPath) as GameObject;
        }

        if (_dialogPrefab != null)
        {
            GameObject cashoutGameObject = Instantiate(_dialogPrefab) as GameObject;

            RectTransform cashoutRectTransform = cashoutGameObject.GetComponent<RectTransform>();
            if (cashoutRectTransform != null && parentSizeRect != null)
            {
                // worldPositionStays is false so the dialog keeps its prefab layout relative to
                // the parent rect.
                cashoutRectTransform.SetParent(parentSizeRect, false);
            }

            // Assigning right after Instantiate is early enough, since Unity calls Start later,
            // before the object's first Update.
            _facebookShareDialogClone = cashoutGameObject.GetComponent<FacebookShareDialog>();
            if (_facebookShareDialogClone != null)
            {
                _facebookShareDialogClone._dialogType       = dialogType;
                _facebookShareDialogClone._startDate        = startDate;
                _facebookShareDialogClone._onShareClicked   = onShareClicked;
                _facebookShareDialogClone._onShareStart     = onShareStart;
                _facebookShareDialogClone._onShareSuccess   = onShareSuccess;
                _facebookShareDialogClone._prizeType        = prizeType;
                _facebookShareDialogClone._feedLinkCaption  = feedLinkCaption;
                _facebookShareDialogClone._feedLinkDescription = feedLinkDescription;
                _facebookShareDialogClone._feedPicture      = feedPicture;
                _facebookShareDialogClone._defaultMessage   = defaultMessage;
            }
        }
        else
        {
            Debug.LogError("FacebookShareDialog.ShowDialog: Failed to load FacebookShareDialog prefab from resources");
        }
    }

    /// <summary>
    /// Configures a dialog instance that was created elsewhere with the same settings as
    /// ShowDialog, but does not parent it or record it for CloseDialog.
    /// </summary>
    public void Init(e_FacebookShareDialogType dialogType, DateTime startDate, TrackingEvent onShareClicked, TrackingEvent onShareStart,
                     TrackingEvent onShareSuccess, TreasurePrizeType prizeType, string feedLinkCaption,
                     string feedLinkDescription, string feedPicture, string defaultMessage = "")
    {
        _dialogType      = dialogType;
        _startDate       = startDate;
        _onShareClicked  = onShareClicked;
        _onShareStart    = onShareStart;
        _onShareSuccess  = onShareSuccess;
        _prizeType       = prizeType;
        _feedLinkCaption = feedLinkCaption;
        _feedLinkDescription= feedLinkDescription;
        _feedPicture     = feedPicture;
        _defaultMessage  = defaultMessage;
    }

	// Use this for initialization
    protected void Start()
    {
        if (_automaticSharing)
        {
            if (modalDialogContainer != null)
                modalDialogContainer.SetActive(false);

            if (bannerDialogContainer != null)
                bannerDialogContainer.SetActive(false);

            ShareClicked();
        }

        switch (_dialogType)
        {
            case e_FacebookShareDialogType.MODAL:
                if (modalDialogContainer != null)
                    modalDialogContainer.SetActive(true);

                if (bannerDialogContainer != null)
                    bannerDialogContainer.SetActive(false);
                break;

            case e_FacebookShareDialogType.BANNER:
                if (modalDialogContainer != null)
                    modalDialogContainer.SetActive(false);

                if (bannerDialogContainer != null)
                    bannerDialogContainer.SetActive(true);
                break;
        }
    }

    // Update is called once per frame
    protected void Update()
    {
        if (_automaticSharing)
        {
            return;
        }

        // Only the banner closes on input: any touch or left mouse press anywhere destroys it,
        // while the modal waits for an explicit close.
        switch (_dialogType)
        {
            case e_FacebookShareDialogType.BANNER:
                if (Input.touchCount > 0 || Input.GetMouseButtonDown(0))
                {
                    ClickCloseDialog();
                }
                break;
            default:
                break;
        }
    }

    public static void CloseDialog()
    {
        // Unity's overloaded null check treats a destroyed dialog as null, so repeated calls do
        // nothing.
        if (_facebookShareDialogClone != null)
        {
            _facebookShareDialogClone.ClickCloseDialog();
        }
    }

    public void ClickCloseDialog()
    {
        GameObject.Destroy(gameObject);
    }

    public void ShareClicked()
    {
        // Login is asynchronous, so each failing branch starts a login whose callback re-enters
        // this method and runs both checks again. The click event is uploaded only when not logged
        // in.
        if (!SocialNetworkFacebook._loggedIn)
        {
            Debug.Log("FacebookShareDialog.ShareClicked: not logged in!");

            TrackingEngine.UploadEvent(_onShareClicked, true);

            // not logged in
            SocialNetworkFacebook.FacebookLogin(str =>
            {
                ShareClicked();
            }, null, true);
        }
        else if (!SocialNetworkFacebook.AreAllPermissionsGranted(true))
        {
            // no permissions
            SocialNetworkFacebook.FacebookLogin(str =>
            {
                ShareClicked();
            }, null, true);
        }
        else
        {
            Share();
        }
    }

    public void Share()
    {
        // _onShareStart must be non-null, since its sub2 value is sent in the post.
        _fbPost = new FacebookPost(_prizeType, 1, _onShareStart.sub2.ToString(), _startDate);
        _fbPost.SetHash();

        // The JSON is Base64-encoded and then escaped, because Base64 output may contain '+', '/'
        // and '=' which are not safe as a raw query value.
        string postJson = JsonFx.Json.JsonWriter.Serialize(_fbPost);
        if (!String.IsNullOrEmpty(postJson))
        {
            postJson = HelperMethods.Base64Encode(postJson);
            Debug.Log("FacebookShareDialog: " + postJson);
        }
        else
        {
            Debug.LogError("FacebookShareDialog: trying to share reward but something failed with creating or serializing the post: " + _fbPost);
            return;
        }

        string linkUrl = string.Format("http://apps.facebook.com/slotsvacation-melronor/?action=feed&postData={0}", Uri.EscapeDataString(postJson));
        Uri link = new Uri(linkUrl);
        // _feedPicture must be an absolute URI string; the Uri constructor throws on null or
        // relative input.
        Uri picture = new Uri(_feedPicture);
        FB.ShareLink(link, _feedLinkCaption, _feedLinkDescription, picture, FeedCallback);

        // The start event is uploaded as soon as the share is requested, before FeedCallback
        // reports the outcome.
        TrackingEngine.UploadEvent(_onShareStart, true);
    }

    protected void FeedCallback(IShareResult result)
    {
        // Runs first for every result, including errors; on an error the dialog stays open and no
        // success is tracked.
        SocialNetworkFacebook.SetPortraitDisabled(); //force landscape

        Debug.Log(string.Format("Facebook: feed callback! error({0}) text({1})", result.Error, result.RawResult));

        if (String.IsNullOrEmpty(result.Error))
        {
            ClickCloseDialog();
            // This still runs after ClickCloseDialog because Unity defers the destroy to the end
            // of the frame.
            FeedCallbackTrack();
        }
    }

    protected void FeedCallbackTrack()
    {
        TrackingEngine.UploadEvent(_onShareSuccess, true);
    }
}
