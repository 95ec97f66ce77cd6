/// <summary>
/// Action type of a social network request; the name is parsed from the request's "action_type"
/// with its first letter upper-cased.
/// </summary>
public enum SocialNetworkActionType
{
	None,
	Askfor
}
