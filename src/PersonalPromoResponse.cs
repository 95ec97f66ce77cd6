/*
 * Promo reply whose GetHashMessage joins id, URL, GUID and ShowTime into one comma-separated
 * string.
 */
using CalroNo;
using System.Text;

public class PersonalPromoResponse : EncryptedMessage
{
    public string id;
    public string GUID;
    public string URL;
    public long ShowTime;

    public string GetHashMessage(int clientGameVersion)
    {
        StringBuilder sb = new StringBuilder();
        // Each field is followed by a comma, e.g. a, u, g and 5 give a,u,g,5, with a trailing
        // comma.
        sb.Append(id);
        sb.Append(",");
        sb.Append(URL);
        sb.Append(",");
        sb.Append(GUID);
        sb.Append(",");
        sb.Append(ShowTime.ToString());
        sb.Append(",");
        return sb.ToString();
    }

}
