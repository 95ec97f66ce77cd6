/*
 * Assembles the lobby bottom bar from sub-panel prefabs and animates it open and closed.
 * InitComponents instantiates the gift box tab, friend list, friend bonus tab, bonus chest and
 * promo under an external parent and makes each relative to this object. ToggleLobby starts
 * parallel tweens on all of them, and _isTweening blocks re-entry until the gradient tween, which
 * spans the full _openingDuration, completes. Notices go through a lazily instantiated
 * LobbyBottomBarNotification. The static BackButtonPressed lets back input close the open bar.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
/// <summary>
/// Runs in edit mode as well, so Awake and InitComponents also execute in the editor. The null
/// checks there reuse existing sub-panels.
/// </summary>
[ExecuteInEditMode]
public class LobbyBottomBarUnified : LobbyBottomBarComponent
{
    public static LobbyBottomBarUnified instance;
    public GameObject _giftBoxTabPrefab;
    public GameObject _friendBonusTabPrefab;
    public GameObject _friendListPrefab;
    public GameObject _bonusChestPrefab;
    public GameObject _promoPrefab;

    [HideInInspector] public LobbyBottomBarGiftBoxTab _giftBoxTab;
    [HideInInspector] public LobbyBottomBarFriendBonusTab _friendBonusTab;
    [HideInInspector] public LobbyBottomBarFriendListController _friendListController;
    [HideInInspector] public LobbyBottomBarBonusPanel _bonusChest;
    [HideInInspector] public LobbyBottomBarPromo _promo;    
    public GameObject _giftBoxWindowPrefab;
    public GameObject _friendSelectWindowPrefab;
    public tk2dBaseSprite _gradient;
    private UIComponent m_mainScreenBottom;
    /// <summary>
    /// True from a Facebook login request until either callback arrives, and CloseLobby will not
    /// close while it is set.
    /// </summary>
    bool _waitingForFbLogin;

    public UIComponent _mainScreenBottom {
        get {
            // Looks up the UIComponent lazily and caches it after the first lookup.
            if (m_mainScreenBottom == null)
            {
                m_mainScreenBottom = GetComponent<UIComponent>();
            }
            return m_mainScreenBottom;
        }
    }

    #region notifications
    public GameObject _notificationPrefab;

    #endregion
    public BoxCollider _closeCollider;
    public float _openingDuration;
    public float _bgHeight1; // bg initial scale
    public float _bgHeight2; // bg final scale
    public float _bgFBH1; // friend bar bg initial scale
    public float _bgFBH2; // friend bar bg final scale
    public float _friendBarX1; // friend bar initial position
    public float _friendBarX2; // friend bar final position
    bool _isTweening;
    bool _isOpen;
    bool _isAlwaysOpen;
    Transform _externalParent;

    protected override void Awake()
    {
        instance = this;
        
        base.Awake();
        InitComponents();

        // The gradient starts transparent and hidden, and the close collider starts disabled,
        // matching the closed state that ToggleLobby flips from.
        _gradient.color = new Color(1f, 1f, 1f, 0f);
        _gradient.gameObject.SetActive(false);
        _closeCollider.enabled = false;
        _rp.UpdateValues();
    }

    public void Start()
    {
        _bonusChest._content.SetActive(false);
        _friendListController._go.SetActive(false);

        if(HelperMethods.IsApplicationPlaying())
        {
            // Gift checks run only in play mode, since this component also runs in the editor.
            FreeGiftManager.instance.CheckForGifts( true );
        }
    }

    void OnDestroy()
    {
        if(_externalParent != null)
        {
            // Destroy is not allowed outside play mode, so the editor path uses DestroyImmediate
            // to remove the external parent and the sub-panels under it.
            if(HelperMethods.IsApplicationPlaying()) Destroy(_externalParent.gameObject);
            else DestroyImmediate(_externalParent.gameObject);
        }
    }   

    public void ChestBoxInviteButtonPressed()
    {
        InviteFriendsButtonPressed("chest_box_invite_btn");
    }

    public void InviteFriendsButtonPressed(string calllerName)
    {
        if(SocialNetworkFacebook._loggedIn)
        {
            UiManager.instance.ShowMFSWindow();
            // The caller name is set after ShowMFSWindow is called.
            MFSWindow._callerName = calllerName;
        }
        else
        {             
            ConnectButtonOnPress();
        }
    }

    public void ConnectButtonOnPress()
    {        
        _waitingForFbLogin = true;
        // Success and failure both route to OnFacebookConnected, which only clears the waiting
        // flag.
        SocialNetworkFacebook.FacebookLogin(OnFacebookConnected, OnFacebookConnected, false);
    }

    public void OnFacebookConnected(string response)
    {
        _waitingForFbLogin = false;
    }

    public void OnPressFriendBonusTab()
    {
        ToggleLobby();
    }

    public static bool BackButtonPressed()
    {
        if(instance == null) return false;
        if(!instance._go.activeInHierarchy) return false;
        // Returns true only when it actually closed the bar, letting the caller treat the back
        // press as consumed. Mid-animation presses are not consumed.
        if(instance._isOpen && !instance._isTweening)
        {
            instance.CloseLobby();
            return true;
        }
        return false;
    }

    public void OnDataSave()
    {
        _friendListController._friendList.FetchLevelData(false);
    }

    #region Lobby Bottom Bar Notification

    public void ShowNotification(LobbyBottomBarNotification.Type type)
    {
        LBBNotificationInstance.Show(type);
    }

    public void ShowCustomNotification(string s)
    {
        LBBNotificationInstance.Show(s);
    }
    LobbyBottomBarNotification LBBNotificationInstance { get {
            if(LobbyBottomBarNotification.instance == null)
            {
                // Instantiating the prefab runs LobbyBottomBarNotification.Awake, which sets the
                // static instance that is then returned.
                GameObject go = (GameObject)Instantiate(_notificationPrefab);
            }
            return LobbyBottomBarNotification.instance;
        }}
    #endregion

    void CloseLobby()
    {
        if(_isAlwaysOpen) return;
        // Clears a close collider left enabled while the bar is shut.
        if(!_isOpen && _closeCollider.enabled)
        {
            _closeCollider.enabled = false;
        }

        if(_isOpen && !_waitingForFbLogin) ToggleLobby();
    }

    void ToggleLobby()
    {
        if(_isAlwaysOpen)
        {
            FC.Debug.Log("LobbyBottomBarUnified.ToggleLobby: someone called ToggleLobby, but it's always open!");
            return;
        }

        string debugString = string.Format( "LobbyBottomBarUnified.ToggleLobby: _isTweening({0})", _isTweening );
        FC.Debug.Log( debugString );
        // Re-entry is ignored until the gradient tween's completion clears this flag.
        if(_isTweening) return;
        _isTweening = true;
        _isOpen = !_isOpen;
        _closeCollider.enabled = _isOpen;
        if(!_isOpen)
        {
            _bonusChest.RestoreStars();
        }
        // Opening uses no delay. Closing delays the tab, promo, gift box and background by 0.3 of
        // the duration, so the chest and friend list, which run first, can leave before them.
        _friendBonusTab.Toggle(_isOpen, _openingDuration * 0.5f, _isOpen ? 0 : _openingDuration * 0.3f);
        HOTween.To(_friendBonusTab._rp, _openingDuration * 0.5f, new TweenParms().Prop("_position", Vector3.zero.SetY((_isOpen ? 1 : -1)*_bgHeight2), true).Delay( _isOpen ? 0 : _openingDuration * 0.3f).Ease(EaseType.EaseInOutQuad));
        // The promo moves relative to its position, down 400 on open and back up 400 on close.
        HOTween.To(_promo._promoRP, _openingDuration*0.5f, new TweenParms().Prop("_position", Vector3.zero.SetY( _isOpen ? -400f : 400f), true).Delay( _isOpen ? 0 : _openingDuration * 0.3f));
        // The gift box tab collapses to zero scale on open and returns to one on close. Its
        // relative position and text are refreshed every frame of the tween.
        HOTween.To(_giftBoxTab._t, _openingDuration * 0.4f, new TweenParms().Prop("localScale", _isOpen ? Vector3.zero : Vector3.one).Delay( _isOpen ? 0 : _openingDuration * 0.3f).Ease(EaseType.EaseInQuad).OnUpdate(()=>{
            _giftBoxTab._rp.UpdateValues();
            _giftBoxTab.UpdateTextComponents();
        }));
        HOTween.To(_so, _openingDuration*0.46f, new TweenParms().Prop("_size", _so._size.SetY( _isOpen ? _bgHeight2 : _bgHeight1)).Delay( _isOpen ? 0 : _openingDuration * 0.3f).Ease(EaseType.EaseInOutQuad));

        Vector3 offscreen = _bonusChest._rp._position.SetX(10);
        // Offscreen puts the chest's x at 10, and onscreen at -10 minus its width. With width 200
        // that is -210.
        Vector3 onscreen = _bonusChest._rp._position.SetX(-10 - _bonusChest._so._dimensions.x);

        // The chest is snapped to the start side before tweening, so the motion always starts from
        // a known point.
        _bonusChest._rp._position = _isOpen ? offscreen : onscreen;
        HOTween.To(_bonusChest._rp, _isOpen ? _openingDuration * 0.7f : _openingDuration * 0.5f, new TweenParms().Prop("_position", _isOpen ? onscreen : offscreen).Delay( _isOpen ? _openingDuration * 0.2f : 0).Ease(EaseType.EaseInOutQuad).OnStart(()=>{
            _bonusChest.OnStart(_isOpen);
        }).OnComplete(()=>{
            _bonusChest.OnEnd(_isOpen);
        }));


        Vector2 friendListAnchor = _friendListController._rp._anchor;
        Vector2 offscreenFriendListAnchor = friendListAnchor.SetX( _isOpen ? _friendBarX1 : _friendBarX2 );
        // The friend list anchor x swaps between _friendBarX1 and _friendBarX2, and it is snapped
        // to the start value before its tween.
        Vector2 onscreenFriendListAnchor = friendListAnchor.SetX( _isOpen ? _friendBarX2 : _friendBarX1 );

        _friendListController._rp._anchor = offscreenFriendListAnchor;
        HOTween.To(_friendListController._rp, _isOpen ? _openingDuration * 0.7f : _openingDuration * 0.5f, new TweenParms().Prop("_anchor", onscreenFriendListAnchor).Delay( _isOpen ? _openingDuration * 0.2f : 0).Ease(EaseType.EaseInOutQuad).OnStart(()=>{
            _friendListController.OnToggle(_isOpen);
            // On open, the list is activated as the tween starts so it is visible while moving. On
            // close, it is deactivated only when the move completes.
            if(_isOpen) _friendListController._go.SetActive(_isOpen);
        }).OnComplete(()=>{
            if(!_isOpen) _friendListController._go.SetActive(_isOpen);
        }));

        // The gradient fade has the longest timing, a full _openingDuration, against at most 0.9
        // of it for the others. So its completion marks the end of the toggle.
        HOTween.To(_gradient, _openingDuration, new TweenParms().Prop("color", new Color(1f, 1f, 1f, _isOpen ? 1f : 0f)).OnStart(()=>{
            if(_isOpen)
            {
                 _friendListController._go.SetActive(_isOpen);
                _gradient.gameObject.SetActive(_isOpen); 
            }
        }).OnComplete(()=>{
            _isTweening = false;
            if(!_isOpen)
            {
                _friendListController._go.SetActive(_isOpen);
                _gradient.gameObject.SetActive(_isOpen);
            }
        }));
    }

    public void HideLobby(float duration = 0.5f)
    {
        // Slides the whole bar to y -150 and keeps its current z. A duration of exactly 0 snaps
        // instead of tweening.
        Vector3 pos = new Vector2(0, -150f).ToVector3(_rp._position.z);
        if(duration == 0f)
        {
            _rp._position = pos;
        }
        else
        {
            HOTween.To(_rp, duration, new TweenParms().Prop("_position", pos).Ease(EaseType.EaseInCubic));
        }
    }

    public void ShowLobby(float duration = 0.5f)
    {
        Vector3 pos = new Vector2(0, 0).ToVector3(_rp._position.z);
        if(duration == 0f)
        {
            _rp._position = pos;
        }
        else
        {
            HOTween.To(_rp, duration, new TweenParms().Prop("_position", pos).Ease(EaseType.EaseInCubic));
        }
    }

    public void SetActive(bool isActive)
    {
        _go.SetActive(isActive);
        // Sub-panels are children of the external parent, not of this object, so both must be
        // toggled.
        _externalParent.gameObject.SetActive(isActive);
    }

    void InitComponents()
    {
        if(_externalParent == null)
        {
            // we need to disable gradient and lobby bar object when lobby bar closed
            // but we can't disable object by script of same gameobject
            // so we use external component
            // and we need to disable visibility of lobby bar renderer too
            // so we make lobby bar child of external component
            GameObject tempGO = new GameObject(name + " (temp object)");
            _externalParent = tempGO.GetComponent<Transform>();
        }
        if(_giftBoxTab == null)
        {
            _giftBoxTab = InstantiateComponent<LobbyBottomBarGiftBoxTab>(_giftBoxTabPrefab);
        }
        if(_friendListController == null)
        {
            _friendListController = InstantiateComponent<LobbyBottomBarFriendListController>(_friendListPrefab);
            _friendListController._onFBConnectPressed += ConnectButtonOnPress;
            _friendListController.enabled = true;
            
        }
        if(_friendBonusTab == null)
        {
            _friendBonusTab = InstantiateComponent<LobbyBottomBarFriendBonusTab>(_friendBonusTabPrefab);
            _friendBonusTab._onTabPressed += OnPressFriendBonusTab;
        }
        if(_bonusChest == null)
        {
            _bonusChest = InstantiateComponent<LobbyBottomBarBonusPanel>(_bonusChestPrefab);
            _bonusChest._onInviteButtonPress += ChestBoxInviteButtonPressed;
            // The chest shares the friend bonus tab's star arrays and timer, so the tab must be
            // created before this block runs.
            _bonusChest._leftStarBases = _friendBonusTab._starBases;
            _bonusChest._leftStars = _friendBonusTab._stars;
            _bonusChest._lbbTabTimer = _friendBonusTab._timer;
        }
        if(_promo == null)
        {
            _promo = InstantiateComponent<LobbyBottomBarPromo>(_promoPrefab);
            _promo._go.SetActive( false );
        }

        RelativePosition grp = _gradient.GetComponent<RelativePosition>();
        // Width is 1024, and the height starts at the closed value _bgHeight1 that ToggleLobby
        // tweens from.
        _so._size = new Vector2(1024, _bgHeight1);
        _so._customModifiers = new Vector2(1, 0);
        grp._position = grp._position.SetY(95f);
    }

    T InstantiateComponent<T>(GameObject prefab) where T : LobbyBottomBarComponent
    {
        if(prefab != null)
        {
            GameObject go = (GameObject)Instantiate(prefab);
            // Strips the leading "lobby bottom bar " from the prefab name, so the name must be at
            // least that long.
            go.name = prefab.name.Remove(0, ("lobby bottom bar ").Length);
            T component = go.GetComponent<T>();
            component._t.parent = _externalParent;
            component._rp._isRelative = true;
            component._rp._parentObject = _go;
            return component;
        }
        // A missing prefab yields null.
        return null;
    }
}
