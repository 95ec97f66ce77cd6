/*
 * Pooled, horizontally scrolling friend list. FetchLevelData collects the friends' network ids,
 * requests their data from RemoteSaves and copies the returned x value into each user's _level.
 * When anything changed, it re-sorts the items, rebinds the pooled views and either scrolls to the
 * Self entry or just reloads avatars. _isFetchingDone stays false from the request until that work
 * finishes, so overlapping fetches are refused. Avatar loading is switched on per pooled item by
 * RefreshAvatars, which also requires the bottom bar's friend controller to own the avatar cache,
 * and switched off by ResetAvatars.
 */
using System;
using System.Collections.Generic;

using UnityEngine;


public class LBBFriendList : ScrollableAreaWithPool<LBBFriendListItem, LBBFriendListUser> {
    public RelativePosition _content;
    public Transform _fakeContent;
    [SerializeField]
    private SizedObject _so;
    [SerializeField]
    private RelativePosition _rp;

    public bool _isFetchingDone = true;

    /// <summary>
    /// Setting the width resizes the sized object, sets the visible length 10 units smaller, reruns
    /// the scroll layout and updates the relative position; for example, 400 gives a visible length
    /// of 390.
    /// </summary>
    public float _width {
        get {
            return _so._size.x;
        }
        set {
            _so._size = _so._size.SetX(value);
            VisibleAreaLength = value - 10; // padding
            OnScrollMethod();
            _rp.UpdateValues();
        }
    }

    public void FetchLevelData(bool doScroll = true) {
        if (!_isInitialized ||
            !gameObject.activeInHierarchy ||
            !_isFetchingDone) {
            Debug.Log(string.Format("LBBFriendList.FetchLevelData: will not fetch because _isInitialized({0}) and go.activeInHierarchy({1}) and _isFetchingDone({2})", _isInitialized, gameObject.activeInHierarchy, _isFetchingDone));
            return;
        }
        List<string> idsList = new List<string>();
        for (int i = 0; i < _items.Count; i++)
        {
            LBBFriendListUser user = _items[i];
            if (user._snId.IsNotEmpty()) {
                idsList.Add(user._snId);
            }
        }
        // Marked busy before the empty check, which resets it, so the flag is restored on every
        // early exit.
        _isFetchingDone = false;

        if (idsList.Count == 0)
        {
            Debug.Log("LBBFriendList.FetchLevelData: not doing anything since we have no valid friends!");
            _isFetchingDone = true;
            return;
        }

        Debug.Log("LBBFriendList.FetchLevelData: starting to fetch level data for " + idsList.Count + " friends.");
        RemoteSaves.instance.GetDataForUsersSocialNetworkIds(idsList,
            (Dictionary<string, SocialNetworkFacebook.SocialUserData> dic) => {
                Debug.Log("LBBFriendList.FetchLevelData: got response");
                bool changed = false;
                for (int i = 0; i < _items.Count; i++)
                {
                    LBBFriendListUser user = _items[i];
                    // Users with a null id or missing from the response keep their old level.
                    if (user._snId != null && dic.ContainsKey(user._snId)) {
                        SocialNetworkFacebook.SocialUserData ud = dic[user._snId];
                        if (user._level != ud.x)
                        {
                            user._level = ud.x;
                            changed = true;
                        }
                    }
                }
                if (!changed) {
                    Debug.Log("LBBFriendList.FetchLevelData: data is not changed, so nothing to do");
                    _isFetchingDone = true;
                    return;
                }
                Debug.Log("LBBFriendList.FetchLevelData: data was changed, so starting to sort items");
                // Orders by descending _customItem, then ascending level, then type.
                _items.Sort((LBBFriendListUser u1, LBBFriendListUser u2) => {
                    int c = u2._customItem.CompareTo(u1._customItem);
                    if (c != 0) {
                        return c;
                    }
                    int ret = u1._level.CompareTo(u2._level);
                    if (ret == 0) {
                        return u1._type.CompareTo(u2._type);
                    } else {
                        return ret;
                    }
                });
                // Rebinds the first _poolSize views to the sorted data. idx ends at the last Self
                // entry, or 0 when there is none.
                int idx = 0;
                for (int i = 0, n = _items.Count; i < n; i++) {
                    if (i < _poolSize) {
                        _pool[i]._data = _items[i];
                    }
                    if (_items[i]._type == FacebookUser.FriendType.Self) {
                        idx = i;
                    }
                }
                if (doScroll) {
                    Debug.Log("LBBFriendList.FetchLevelData: doScroll is true, so starting scroll animation");
                    // The target centers the Self entry in the visible area. Duration is distance
                    // divided by 3000; for example, 1500 units takes 0.5s.
                    float destination = ValueAtIndex(idx) + VisibleAreaLength * 0.5f + _startingPosition.x;
                    float speed = 3000f;
                    float time = Mathf.Abs(Value * ContentLength - destination) / speed;
                    ScrollTo(destination, time, () => {
                        Debug.LogError("Done");
                        // The fetch counts as done only when the scroll finishes, which blocks new
                        // fetches during the animation.
                        _isFetchingDone = true;
                        RefreshAvatars();
                    });
                } else {
                    Debug.Log("LBBFriendList.FetchLevelData: doScroll is false, so just refreshing avatars");
                    RefreshAvatars();
                    _isFetchingDone = true;
                }
            }
        );
    }

    public void RefreshAvatars() {
        if (!(_isInitialized &&
            LobbyBottomBarUnified.instance._friendListController._haveOwnershipOfAvatarCache &&
            gameObject.activeInHierarchy)
            ) {
            return;
        }

        for (int i = 0; i < _poolSize; i++) {
            _pool[i]._isAvatarLoadingAllowed = true;
            _pool[i].LoadAvatar();
        }
    }
    /// <summary>
    /// Only blocks further avatar loading; avatars already loaded are left as they are.
    /// </summary>
    public void ResetAvatars() {
        for (int i = 0; i < _poolSize; i++) {
            _pool[i]._isAvatarLoadingAllowed = false;
        }
    }

    /// <summary>
    /// Copies the fake content's x into _content before the base scroll update; it skips this while
    /// _content has no transform.
    /// </summary>
    protected override void OnScrollMethod() {
        if (_content._t == null) {
            return;
        }
        _content._position = new Vector3(_fakeContent.localPosition.x, _content._position.y, _content._position.z);
        base.OnScrollMethod();
    }
}
