// The Facebook connection step that SocialNetworkFacebook sets and UiManager._facebookConnectedCloudSync
// holds: 1 = login requested, 2 = load the save.
public static class Enums
{
	public enum FACEBOOK_CONNECT { REQUEST = 1, DONE = 2 }
}
