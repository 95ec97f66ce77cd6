using System;
using UnityEngine;
using System.Linq;
using DG.Tweening;

public class LobbyBottomBar : MonoBehaviour
{
    public static LobbyBottomBar instance = null;
    
    #region Members

    protected bool              _isHidden;
    public bool                 IsHidden            { get { return _isHidden; } }

    public tk2dFcButtonWrapper[]   _buttons;

    /// <summary>
    /// Show and Hide do nothing until this is set, since the scaler may finish after other
    /// components call them.
    /// </summary>
    protected bool              _initialized        = false; // Cannot count on awake being called before other initial call from other components
    public bool                 IsInitialized       { get { return _initialized; } }
    
    protected RectTransform     _rect;

    protected uGUICanvasAutoScaler _scaler; // The adjuster used to adjust _rect on resolution change

    public Vector2              _hideOffset         = Vector2.zero;
    public float                _hideDuration       = 0.25f;

    protected Vector2           _initialPos         = Vector2.zero;

    // Events
    public event Action         _onShowComplete;
    public event Action         _onHideComplete;

    #endregion // Members

    #region MonoBehaviour

    private void Awake()
    {
        instance = this;

        _rect               = GetComponent<RectTransform>();
        _scaler             = GetComponent<uGUICanvasAutoScaler>();

        // Without a uGUICanvasAutoScaler the bar is never initialized, so Show and Hide stay
        // no-ops.
        if (null != _scaler)
        {
            // Initialize 
            if (_scaler.IsInitialized)
            {
                Initialize();
            }
            else
            {
                _scaler._onInitialized += Initialize;
            }
        }
    }

    #endregion // MonoBehaviour

    #region Public

    /// <summary>
    /// Called by the UI manager to show the bottom bar
    /// </summary>
    public void Show()
    {
        if (!IsInitialized)
        {
            return;
        }

        // _isHidden flips before the tween starts, so a second call during the slide is ignored
        // instead of restarting it.
        if (!IsHidden)
        {
            return;
        }

        _isHidden = false;

        _rect.DOLocalMove(_initialPos, _hideDuration, snapping: false).OnComplete(  // Pixel-perfect issues if using snapping
            delegate ()
            {
                if (null != _onShowComplete)
                {
                    _onShowComplete();
                }
            });
    }

    /// <summary>
    /// called by the UI manager to hide the bottom bar
    /// </summary>
    public void Hide()
    {
        if (!IsInitialized)
        {
            return;
        }

        if (IsHidden)
        {
            return;
        }

        _isHidden = true;

        _rect.DOLocalMove(_initialPos + _hideOffset, _hideDuration, snapping: false).OnComplete(
            delegate ()
            {
                if (null != _onHideComplete)
                {
                    _onHideComplete();
                }
            });
    }

    public void ConnectToFB(string descr)
    {
        SocialNetworkFacebook.FacebookLogin(OnFacebookConnected, OnFacebookConnected, false); // No need to abort, or no need to delay

        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.channel)
        {
            sub1 = TrackingEventSub1.fb_connect,
            sub2 = TrackingEventSub2.button,
            sub4 = descr,
            sub6 = "click",
            cnt = 1
        }, true);
    }

    public void OnFacebookConnected(string response)
    {
    }

    #endregion // Public

    #region Protected

    protected void Initialize()
    {
        // Uses the local position from after scaling, which Show and Hide tween the local position
        // toward, along with _initialPos + _hideOffset.
        _initialPos = new Vector2(_rect.localPosition.x, _rect.localPosition.y);
        _initialized = true;
        // Unsubscribes so a later re-initialization of the scaler does not recapture the position.
        _scaler._onInitialized -= Initialize;
    }
    #endregion // Protected
}
