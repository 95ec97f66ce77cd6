/*
 * Data for one friend-list row: a FacebookUser copy plus new-user flag, level, points and a
 * custom-item marker.
 */
using UnityEngine;

public class LBBFriendListUser : FacebookUser {

	public bool _newUser = false;

	public int _level = 0;

	public int _points = 0;

	public bool _customItem;

	public LBBFriendListUser(bool isCustom=false) {
		_customItem = isCustom;
	}

	public LBBFriendListUser(FacebookUser user) {
		_avatarUrl = user._avatarUrl;
		_firstName = user._firstName;
		_lastName = user._lastName;
		_snId = user._snId;
		_type = user._type;
	}

}
