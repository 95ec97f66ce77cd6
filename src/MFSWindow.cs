using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The multi-friend selector: lists the player's invitable friends or game friends (_friendsType)
/// with a check box each, the given _firstUsers on top, and sends the checked ones an invite.
/// The opener sets the statics right after UiManager.ShowMFSWindow makes the window, so the list
/// is filled on Start.
/// </summary>
public class MFSWindow : FullScreenWindow
{
    public enum FriendsType
    {
        InvitableFriends,
        GameFriends
    }

    public static MFSWindow instance;
    public static FriendsType _friendsType = FriendsType.InvitableFriends;
    public static List<FacebookUser> _firstUsers;
    public static string _callerName = string.Empty;

    public MFSList _list;
    public TextBoxProxy _title;

    public override void Awake()
    {
        instance = this;
        base.Awake();
    }

    public override void Start()
    {
        base.Start();
        FillList();
        DoneLoading();
    }

    void FillList()
    {
        if (_title != null)
            _title.text = _friendsType == FriendsType.InvitableFriends ? "Invite Friends" : "Send Gifts";
        if (_list == null)
            return;

        _list.Clear();
        HashSet<string> added = new HashSet<string>();
        if (_firstUsers != null)
        {
            foreach (FacebookUser user in _firstUsers)
            {
                if (added.Add(user._snId ?? string.Empty))
                    _list.AddItem(new MFSListUser(user));
            }
        }

        List<FacebookUser> friends = _friendsType == FriendsType.InvitableFriends
            ? SocialNetworkFacebook._invitableFriends : SocialNetworkFacebook._friends;
        if (friends != null)
        {
            foreach (FacebookUser user in friends)
            {
                if (added.Add(user._snId ?? string.Empty))
                    _list.AddItem(new MFSListUser(user));
            }
        }
    }

    /// <summary>The send button: invites the checked friends and closes.</summary>
    public void SendClicked()
    {
        List<MFSListUser> chosen = new List<MFSListUser>();
        if (_list != null)
        {
            foreach (MFSListUser user in _list.GetCurrentItems())
            {
                if (user._isChecked)
                    chosen.Add(user);
            }
        }
        SocialNetworkFacebook.InviteFriends(chosen, _callerName);
        Hide(true);
    }

    /// <summary>The select-all box: checks or clears every friend.</summary>
    public void SelectAllClicked()
    {
        if (_list != null)
            _list.SetChecked(!_list.AreAllChecked());
    }

    protected override void BeforeClose()
    {
        base.BeforeClose();
        _firstUsers = null;
        _callerName = string.Empty;
    }
}
