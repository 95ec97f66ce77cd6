/// <summary>
/// Friend entry with a checked flag, copying a FacebookUser's id, names, avatar URL and type.
/// </summary>
public class MFSListUser : FacebookUser
{
    public bool _isChecked;

    public MFSListUser(FacebookUser user)
    {
        _snId       = user._snId;
        _firstName  = user._firstName;
        _lastName   = user._lastName;
        _avatarUrl  = user._avatarUrl;
        _type       = user._type;
    }

    public MFSListUser() { }
}
