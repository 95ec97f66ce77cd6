/*
 * Shows a single slide-in text notice for the lobby bottom bar and then removes it. Either Show
 * overload produces a string, from the caller or from the Type lookup, and hands it to ShowNotif.
 * ShowNotif tweens the RelativePosition content anchor in, and its completion schedules Hide with
 * a three second delay. Awake publishes the component through the static instance.
 */
using UnityEngine;
using Holoville.HOTween;

public class LobbyBottomBarNotification : MonoBehaviour
{
    public enum Type
    {
        Custom,
        GiftSent,
        GiftError,
        GiftCancelled,
        GiftErrorAlreadySent,
        InviteSent,
        InviteError,
        InviteCancalled
    }

    public static LobbyBottomBarNotification instance;
    public RelativePosition _rp;
    public float _duration;
    public TMPro.TextMeshPro _notification;

    private bool _isShown;
    private Transform _t;

    /// <summary>
    /// Custom and any unlisted value fall to the default branch, which logs an error and returns
    /// the error text itself, so that text is what gets displayed.
    /// </summary>
    string TypeToString(Type t)
    {
        switch ( t ) {
        case Type.GiftSent: 
            return "Your gift has been\nsent successfully!";
        case Type.GiftErrorAlreadySent:
            return "You have already sent\nthat friend a gift today.";
        case Type.GiftError: 
            return "Sorry, we couldn't\nsend your gift!";
        case Type.GiftCancelled: 
            return "You cancelled sending gift!";
        case Type.InviteSent: 
            return "Your invite has been\nsent successfully!";
        case Type.InviteError: 
            return "Sorry, we couldn't\nsend your invite!";
        case Type.InviteCancalled: 
            return "You cancelled sending invite!";
        default:
            string error = "Error! Notification of type (" + t.ToString() + ") has no default message";
            Debug.LogError(error);
            return error;
        }
    }

    void Awake()
    {
        // Later code reaches the notice through this static, so it must be set before Show is
        // called on a freshly instantiated object.
        instance = this;
        _t = transform;
    }

    public void Show(string s)
    {
        Debug.Log(string.Format("LobbyBottomBar: ShowPopup: Custom({0}) alreadyShown({1})", s, _isShown));
        ShowNotif(s);
    }

    public void Show(Type type)
    {
        Debug.Log(string.Format("LobbyBottomBar: ShowPopup: type({0}) alreadyShown({1})", type, _isShown));
        ShowNotif(TypeToString(type));
    }

    void ShowNotif(string s)
    {
        // While a notice is on screen, later requests are dropped rather than queued. The flag is
        // cleared only when the hide tween completes.
        if(_isShown) return;
        _notification.text = s;
        _isShown = true;
        HOTween.To(_rp, _duration, new TweenParms()
            .Prop("_contentAnchor", new Vector2(1f, 0f))
            .OnComplete(()=>{
                // Shown notices dismiss themselves three seconds after the slide-in finishes.
                Hide(3f);
            }));
    }

    /// <summary>
    /// Slides back out to anchor x = -1 after the delay, then removes its GameObject, so the static
    /// instance must be rebuilt before the next notice.
    /// </summary>
    public void Hide(float delay = 0f)
    {
        HOTween.To(_rp, _duration, new TweenParms()
            .Prop("_contentAnchor", new Vector2(-1f, 0f))
            .Delay(delay)
            .OnComplete(()=>{
                _isShown = false;
                Destroy(gameObject);
            }));
    }

    void OnButtonClosePressed()
    {
        // Kills any tweens registered on this transform before starting an immediate hide.
        HOTween.Kill(_t);
        Hide();
    }
}
