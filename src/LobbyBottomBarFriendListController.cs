/*
 * Sizes and lays out a bottom-bar friend strip that has a Facebook-connect view and a connected
 * friend-list view, switching to the connected view once a login is known. While shown, it
 * rebuilds the friend list from the social-network lists in this order: a custom item, the local
 * player, up to _countOfInvitableFriends invitable friends, then every game friend. It then
 * requests level data for the list. Avatar-cache usage events from other users reset or refresh
 * the avatars and track ownership. Expand and collapse tween size, position and anchors.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Holoville.HOTween;
using Holoville.HOTween.Core;

[ExecuteInEditMode]
public class LobbyBottomBarFriendListController : LobbyBottomBarComponent {

	public int _countOfInvitableFriends = 10;

	public GameObject _unconnected;
	public GameObject _connected;
	public bool _shouldBeShown = false;

	public LBBFriendList _friendList;

	const float deltaX0 = 40.0f;
	const float unconnectedWidth = 692;
	const float unconnectedHeight = 182;

	[SerializeField]
	private SizedObject _uncBG;
	[SerializeField]
	private SizedObject _cBG;
	
	[SerializeField]
	private RelativePosition _contentRP;
	
	[SerializeField]
	private RelativePosition _leftRectangleRP;
	[SerializeField]
	private SizedObject _leftRectangleSO;
	
	[SerializeField]
	private RelativePosition _rightRectangle;
	[SerializeField]
	private SizedObject _rightRectangleSO;
	
	[SerializeField]
	private RelativePosition _unconnectedContentRP;

	[SerializeField]
	private RelativePosition _coins1;
	[SerializeField]
	private RelativePosition _coins2;

	[SerializeField]
	private SizedObject _unconnectedTitle;

	[SerializeField]
	private RelativePosition _facebookLogo;

	[HideInInspector]
	public bool _haveOwnershipOfAvatarCache = false;
	bool _loadedFriendBar = false;

	public event Action _onFBConnectPressed;

	protected bool _isExpanded = false;

	bool isConnected {
		get {

			return _connected.activeInHierarchy;
		}
	}

	protected override void Awake() {
		base.Awake();
		// Both views are switched on while their children are configured; the connected view is
		// hidden again at the end of Awake, so the bar starts unconnected.
		_connected.SetActive(true);
		_unconnected.SetActive(true);
		_so._size = new Vector2(unconnectedWidth, unconnectedHeight);
		_so._customModifiers = new Vector2(0.825f, 0f);
		_rp._anchor = new Vector2(-1, 0);
		_rp._position = new Vector3(deltaX0 - 24, 4, -10);
		_rp._respectContent = true;
		_rp._contentAnchor = new Vector2(0, 0);
		// The unconnected background is 30 wider than the bar: 692 + 30 = 722.
		_uncBG._size = _so._size + new Vector2(30, 0);
		_uncBG._customModifiers = new Vector2(0.825f, 0f);
		_cBG._size = _cBG._size.SetY(unconnectedHeight);
		_cBG._customModifiers = new Vector2(0.9f, 0f);

		_contentRP._position = _contentRP._position.SetY(18);

		//CONNECTED
		_leftRectangleRP._anchor = new Vector2(0, 0.5f);
		_leftRectangleRP._position = new Vector3(0, 0, -2);
		_leftRectangleRP._contentAnchor = new Vector2(0, 0.5f);
		_leftRectangleSO._customModifiers = new Vector2(0.17f, 0f);

		_rightRectangle._anchor = new Vector2(0, 0.5f);
		// Placed at the left rectangle's width as read during Awake, so the two rectangles sit
		// side by side.
		_rightRectangle._position = new Vector3(_leftRectangleSO._dimensions.x, 0, 0);
		_rightRectangle._contentAnchor = new Vector2(0, 0.5f);
		_rightRectangleSO._customModifiers = new Vector2(0.65f, 0f);

		//UNCONNECTED
		_unconnectedContentRP._position = Vector3.zero;
		_coins1._screenDeltaMultiplier = new Vector2(-0.13f, 0.0f);
		_coins2._screenDeltaMultiplier = new Vector2(0.15f, 0.0f);
		_facebookLogo._screenDeltaMultiplier = new Vector2(0.1f, 0.0f);
		_unconnectedTitle._customModifiers = new Vector2(0.08f, 0.08f);

		_friendList.GetComponent<SizedObject>()._customModifiers = new Vector2(0.9f, 0f);

		_connected.SetActive(false);
		_rp.UpdateValues();
	}

	void Start() {
		if (!HelperMethods.IsApplicationPlaying()) {
			return;
		}

		// Runs before subscribing, so an existing login switches to the connected view at once.
		if (SocialNetworkFacebook._loggedIn) {
			SocialNetworkFacebook__onFbConnected();
		}

		SocialNetworkFacebook._onFriendsListUpdated += SocialNetworkFacebook__onFriendsListUpdated;
		SocialNetworkFacebook._onFbConnected += SocialNetworkFacebook__onFbConnected;
		FCDownloadManagerSimple.instance._cache._usageEnded += _cache__usageEnded;
		FCDownloadManagerSimple.instance._cache._usageStarted += _cache__usageStarted;
	}

	void OnDestroy() {
		// Mirrors Start, which subscribes only in play mode.
		if (!HelperMethods.IsApplicationPlaying()) {
			return;
		}

		SocialNetworkFacebook._onFriendsListUpdated -= SocialNetworkFacebook__onFriendsListUpdated;
		SocialNetworkFacebook._onFbConnected -= SocialNetworkFacebook__onFbConnected;
		FCDownloadManagerSimple.instance._cache._usageEnded -= _cache__usageEnded;
		FCDownloadManagerSimple.instance._cache._usageStarted -= _cache__usageStarted;
	}

	void SocialNetworkFacebook__onFbConnected() {
		_unconnected.SetActive(false);
		_connected.SetActive(true);
		// In the connected view the bar is 682 wide instead of 692; collapse uses the same 682
		// (692 − 10).
		_so._size = new Vector2(682, unconnectedHeight);
		_rp.UpdateValues();
		_haveOwnershipOfAvatarCache = true;

		// The build returns early while the bar is hidden or inactive, so the flag stays false
		// until a build has actually run.
		if (!_loadedFriendBar) {
			// likely slept through _onFriendsListUpdated, show bar
			SocialNetworkFacebook__onFriendsListUpdated();
		}
	}

	void _cache__usageStarted(string obj) {
		if (!gameObject.activeInHierarchy || !_shouldBeShown) {
			return;
		}

		// Usage is tagged by type name; only usage by another user resets avatars and gives up
		// ownership, and only while this bar is shown.
		if (obj != GetType().Name) {
			if (isConnected) {
				_friendList.ResetAvatars();
			}
			_haveOwnershipOfAvatarCache = false;
		}
	}

	void _cache__usageEnded(string obj) {
		if (!gameObject.activeInHierarchy || !_shouldBeShown) {
			return;
		}

		if (obj != GetType().Name) {
			_haveOwnershipOfAvatarCache = true;
			_friendList.RefreshAvatars();
		}
	}

	void SocialNetworkFacebook__onFriendsListUpdated() {
		if (!gameObject.activeInHierarchy || !_shouldBeShown) {
			return;
		}
		
		_loadedFriendBar = true;

		// A null list counts as zero entries.
		int friendsCount = SocialNetworkFacebook._friends != null ? SocialNetworkFacebook._friends.Count : 0;
		int invitableFrindsCount = SocialNetworkFacebook._invitableFriends != null ? SocialNetworkFacebook._invitableFriends.Count : 0;

		List<LBBFriendListUser> users = new List<LBBFriendListUser>();
		// Example: with a limit of 10, 25 invitable friends and 3 game friends, the list ends up
		// with 1 custom + 1 self + 10 + 3 = 15 items.
		_friendList.Clear();

		for (int i = 0, n = _countOfInvitableFriends; i < n && i < invitableFrindsCount; i++) {
			LBBFriendListUser user = new LBBFriendListUser(SocialNetworkFacebook._invitableFriends[i]);
			user._newUser = true;
			users.Add(user);
		}

		for (int i = 0; i < friendsCount; i++) {
			LBBFriendListUser user = new LBBFriendListUser(SocialNetworkFacebook._friends[i]);
			user._newUser = false;
			users.Add(user);
		}

		_friendList.AddItem(new LBBFriendListUser(true));
		UserTrackingData ud = UserTrackingData._instance;

		FacebookUser imSelfUser = new FacebookUser();
		imSelfUser._firstName = ud.first_name;
		imSelfUser._avatarUrl = ud.avatarUrl;
		imSelfUser._snId = ud.snid;
		imSelfUser._type = FacebookUser.FriendType.Self;


		LBBFriendListUser user2 = new LBBFriendListUser(imSelfUser);
		_friendList.AddItem(user2);
		// Map is used only to add each user to the list, after the custom item and the local
		// player.
		users.Map(f => {
			return _friendList.AddItem(f);
		});
		// Passes true only on the first build.
		_friendList.FetchLevelData(_isFirstUpdate);
		_isFirstUpdate = false;
	}

	bool _isFirstUpdate = true;

	public void OnToggle(bool _isOpen) {
		_shouldBeShown = _isOpen;
		_haveOwnershipOfAvatarCache = _isOpen;
		// _shouldBeShown is set first, so the build triggered here is not skipped by its own shown
		// check.
		if (!_loadedFriendBar && SocialNetworkFacebook._loggedIn) {
            SocialNetworkFacebook__onFriendsListUpdated();
		}
	}

	public void ConnectButtonOnPress() {
		if (_onFBConnectPressed != null) {
			_onFBConnectPressed();
		}
	}

	public bool _IsExpanded {
		get { return _isExpanded; }
	}

	public void RunExpandAnimation(float duration) {
		_isExpanded = true;
		// Expand sets width 944 and moves the bar to position (0,-8), anchored at the bottom
		// centre.
		float width = 944;
		Vector2 v2Expand = _so._size.SetX(width);
		TweenSizeTo(_so, v2Expand, duration);
		TweenPositionTo(_rp, (Vector2)(new Vector2(0, -8)), duration);
		HOTween.To(_rp, duration, new TweenParms().Prop(
			"_anchor", new Vector2(0.5f, 0f)).Ease(EaseType.EaseInQuad)
		);
		HOTween.To(_rp, duration, new TweenParms().Prop(
			"_contentAnchor", new Vector2(0.5f, 0f)).Ease(EaseType.EaseInQuad)
		);
		if (isConnected) {
			// (2,0)*6 is (12,0), so the connected background becomes 944 − 12 = 932 wide.
			TweenConnectedBGTo(v2Expand - new Vector2(2, 0) * 6.0f, duration);
		} else {
			TweenSizeTo(_uncBG, v2Expand, duration);
		}
	}

	public void RunCollapseAnimation(float duration) {
		_isExpanded = false;
		float width = unconnectedWidth;
		// Despite the name, this is the collapsed size: width 692 with the current height.
		Vector2 v2Expand = _so._size.SetX(width);
		TweenPositionTo(_rp, (Vector2)(new Vector2(-deltaX0, 10)), duration);
		HOTween.To(_rp, duration, new TweenParms().Prop(
			"_anchor", new Vector2(1, 0)).Ease(EaseType.EaseInQuad)
		);
		HOTween.To(_rp, duration, new TweenParms().Prop(
			"_contentAnchor", new Vector2(1, 0)).Ease(EaseType.EaseInQuad)
		);
		if (isConnected) {
			TweenSizeTo(_so, v2Expand - new Vector2(2, 0) * 5.0f, duration);
			TweenConnectedBGTo(v2Expand - new Vector2(2, 0) * 6.0f, duration);
		} else {
			TweenSizeTo(_so, v2Expand, duration);
			TweenSizeTo(_uncBG, v2Expand, duration);
		}
	}

	void TweenConnectedBGTo(Vector2 size, float duration) {
		// Zero duration applies the size at once instead of tweening. The list width follows the
		// background minus 20, e.g. 932 → 912.
		if (duration == 0) {
			_cBG._size = size;
			_rp.UpdateValues();
			_friendList._width = _cBG._size.x - 20;
			return;
		}
		HOTween.To(_cBG, duration, new TweenParms().Prop("_size", size)
			.Ease(EaseType.EaseInQuad)
			.OnUpdate(delegate () {
				_rp.UpdateValues();
				_friendList._width = _cBG._size.x - 20;
			})
		);
	}

	void TweenSizeTo(SizedObject so, Vector2 size, float duration) {
		// The object's own RelativePosition is refreshed after each size change so the layout
		// follows the new size.
		RelativePosition rp = so.gameObject.GetComponent<RelativePosition>();
		if (duration == 0) {
			so._size = size;
			rp.UpdateValues();
			return;
		}
		HOTween.To(so, duration, new TweenParms().Prop("_size", size)
			.Ease(EaseType.EaseInQuad)
			.OnUpdate(delegate () {
				if (rp != null) {
					rp.UpdateValues();
				}
			})
		);
	}

	void TweenPositionTo(RelativePosition rp, Vector3 pos, float duration) {
		if (duration == 0) {
			// Zero duration sets the position directly, without calling UpdateValues.
			rp._position = pos;
			return;
		}
		HOTween.To(rp, duration, new TweenParms().Prop(
			"_position", pos).Ease(EaseType.EaseInQuad)
		);
	}
}
