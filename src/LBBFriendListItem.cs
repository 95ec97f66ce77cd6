/*
 * Binds one LBBFriendListUser to a pooled scroll-list row, showing either a custom invite row or a
 * regular friend row with name, level and an invite or send button. Pressing a row opens the
 * window shown by UiManager.ShowMFSWindow, preset to invitable or game friends with this row's
 * user listed first. OnDown stores the row position so that a release after a large move counts as
 * a scroll, not a tap.
 */
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable


public class LBBFriendListItem : ScrollableAreaPoolItem<LBBFriendListUser> {
    public GameObject _buttonSend;
    public GameObject _buttonInvite;
    public GameObject _general;
    public GameObject _custom;
    public TMPro.TextMeshPro _name;
    public tk2dTextMesh _levelText;
    public bool _isAvatarLoadingAllowed = false;
    public tk2dButton _button;
    public RelativePosition _rp;
    Vector3 _pos;

    protected bool _isSelf {
        get { return _data._type == FacebookUser.FriendType.Self; }
    }

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so this is true for a new user other than the local
    /// player, and for every custom item.
    /// </summary>
    protected bool _isInviteButton {
        get {
            return (_data._newUser && !_isSelf || _data._customItem);
        }
    }

    /// <summary>
    /// The local player's row gets neither button, since both this and the invite check exclude
    /// self.
    /// </summary>
    protected bool _isSendButton {
        get {
            return !_data._newUser && !_isSelf;
        }
    }

    protected override void OnItemSet() {
        _rp._doUpdate = false;
        _custom.SetActive(_data._customItem);
        _general.SetActive(!_data._customItem);
        // Custom rows return before base.OnItemSet, so the base setup and the name and level text
        // are skipped for them.
        if (_data._customItem) {
            _buttonInvite.SetActive(true);
            _buttonSend.SetActive(false);
            _button.enabled = true;


            return;
        }
        base.OnItemSet();
        _name.text = _data._name;
        _buttonInvite.SetActive(_isInviteButton);
        _buttonSend.SetActive(_isSendButton);
        _button.enabled = !_isSelf;
        _levelText.text = _data._level.ToString();
    }

    public void InviteButtonOnPress() {
        List<FacebookUser> al = new List<FacebookUser>();
        al.Add(FacebookUser.FromT<LBBFriendListUser>(_data));
        UiManager.instance.ShowMFSWindow();
        // The friend type and first-user list are static fields on MFSWindow, set right after the
        // window is shown.
        MFSWindow._friendsType = MFSWindow.FriendsType.InvitableFriends;
        MFSWindow._firstUsers = al;
    }

    public void SendButtonOnPress() {
        List<FacebookUser> al = new List<FacebookUser>();
        al.Add(FacebookUser.FromT<LBBFriendListUser>(_data));
        UiManager.instance.ShowMFSWindow();
        MFSWindow._friendsType = MFSWindow.FriendsType.GameFriends;
        MFSWindow._firstUsers = al;
    }

    public override void LoadAvatar() {
        if (_isAvatarLoadingAllowed) {
            base.LoadAvatar();
        }
    }

    public void OnDown() {
        _pos = _t.position;
    }

    /// <summary>
    /// Compares squared distance, so the 1000 threshold is about 31.6 units of movement; a 40-unit
    /// drift gives 1600 and the press is ignored. Resetting _pos makes the next press compare from
    /// here.
    /// </summary>
    public void OnItemPressed() {
        float magnitude = Vector3.SqrMagnitude(_t.position - _pos);
        _pos = _t.position;
        if (magnitude > 1000.0f) {
            Debug.Log("LBBFriendListItem.OnItemPressed: magnitude is too big. Most probably user tries to scroll, so we will not fire on pressed event");
            return;
        }
        if (_isSendButton) {
            SendButtonOnPress();
            return;
        }
        if (_isInviteButton) {
            InviteButtonOnPress();
            return;
        }
    }
}
