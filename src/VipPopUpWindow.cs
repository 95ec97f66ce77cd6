using UnityEngine;

/// <summary>
/// The VIP pop-ups: a new VIP level, points gained, points for connecting Facebook, and a warning
/// that points are about to decay. VipManagerView makes the window and then sets which one it is.
/// </summary>
public class VipPopUpWindow : FullScreenWindow
{
    public enum VipPopUpType
    {
        LEVEL_UP,
        GAIN_POINTS,
        FACEBOOK_CONNECT,
        DECAY_WARNING
    }

    public static VipPopUpWindow instance;

    public TextBoxProxy _title;
    public TextBoxProxy _body;

    public VipPopUpType _type;

    public override void Awake()
    {
        instance = this;
        base.Awake();
    }

    public override void Start()
    {
        base.Start();
        DoneLoading();
    }

    /// <summary>
    /// Sets the pop-up's kind; value is the levels gained or the points involved.
    /// </summary>
    public void SetVipPopUp(VipPopUpType type, int value)
    {
        _type = type;
        VipManagerModel model = Brain.instance._vipManagerModel;
        string title;
        string body;
        switch (type)
        {
            case VipPopUpType.LEVEL_UP:
                title = "VIP LEVEL UP!";
                body = string.Format("You are now {0}!", model.GetNameForVipLevel(model.GetCurrentLevel()));
                break;
            case VipPopUpType.GAIN_POINTS:
                title = "VIP POINTS!";
                body = string.Format("You earned {0:N0} VIP points!", value);
                break;
            case VipPopUpType.FACEBOOK_CONNECT:
                title = "CONNECT TO FACEBOOK";
                body = string.Format("Connect to Facebook to earn {0:N0} VIP points!", value);
                break;
            default:
                title = "VIP POINTS EXPIRING";
                body = "Play to keep your VIP points from decaying!";
                break;
        }
        if (_title != null)
            _title.text = title;
        if (_body != null)
            _body.text = body;
    }
}
