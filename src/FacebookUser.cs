/*
 * Friend entry shown in scrollable lists, built from a Facebook id, names and avatar URL, with
 * value equality over those fields and the friend type.
 */
using UnityEngine;
using System;
using JsonFx.Json;

public class FacebookUser : ScrollableAreaItem
{
    public enum FriendType
    {
        InvitableFriend,
        GameFriend,
        Self
    }

    public static string FACEBOOK_URL = "http://graph.facebook.com/{0}/picture?type=square";

    public string _firstName;
    public string _lastName;
    public FriendType _type;

    public FacebookUser()
    {
    }

    public FacebookUser(string id, string firstName, string lastName, string avatarUrl)
    {
        _snId = id;
        _firstName = firstName;
        _lastName = lastName;
        _avatarUrl = avatarUrl;
    }

    protected override string GetName()
    {
        // Non-ASCII characters are stripped and the result is trimmed; with both names empty, " "
        // trims to "" and "?" is returned.
        string name = StringExtensions.CleanFromNonAscii(string.Format("{0} {1}", _firstName, _lastName)).Trim();
        return string.IsNullOrEmpty(name) ? "?" : name;
    }

    /// <summary>
    /// Builds a base FacebookUser copy of the shared fields, so extra data on a derived T, such as
    /// a checked flag, is not carried over.
    /// </summary>
    public static FacebookUser FromT<T>(T user) where T : FacebookUser
    {
        return new FacebookUser
        {
            _avatarUrl = user._avatarUrl,
            _firstName = user._firstName,
            _lastName  = user._lastName,
            _snId      = user._snId,
            _type      = user._type
        };
    }

    public static string GetFacebookPicFilename(string facebookId)
    {
        return string.Format(FACEBOOK_URL, facebookId);
    }

    public override string ToString()
    {
        return string.Format("<{0}> :: {1}", _snId, _name);
    }

    public override bool Equals(object obj)
    {
        if (obj == null) return false;
        FacebookUser f = obj as FacebookUser;

        // The object cast makes this a plain reference null check, whatever == overloads apply to
        // these types.
        if ((System.Object)f != null)
        {
            return f._snId == _snId &&
                f._firstName == _firstName &&
                f._lastName  == _lastName &&
                f._avatarUrl == _avatarUrl &&
                f._type      == _type;
        }

        return false;
    }

    public override int GetHashCode()
    {
        // XORs the same fields Equals compares, so equal users hash alike; the three strings must
        // be non-null.
        return _avatarUrl.GetHashCode() ^ _firstName.GetHashCode() ^ _lastName.GetHashCode()  ^
            _snId.GetHashCode()        ^ _type.GetHashCode();
    }
}
