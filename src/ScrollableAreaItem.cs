/// <summary>
/// The data of one entry of a scrollable list of people: social network id, avatar address and
/// the display name that GetName builds.
/// </summary>
public class ScrollableAreaItem
{
    public string _snId;
    public string _avatarUrl;

    public string _name
    {
        get { return GetName(); }
    }

    protected virtual string GetName()
    {
        return _snId;
    }
}
