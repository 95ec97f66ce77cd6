using UnityEngine;

/// <summary>
/// A signed form post to the promo server: the JSON payload, a number (PromoWindow sends the
/// device's UTC offset in hours) and the player's guid, with the hash of "guid,json,snType".
/// </summary>
public class PostData : ValidatingMessage
{
	public string guid;
	public string json;
	public int snType;

	public PostData()
	{
		if (DataPersister.instance != null && DataPersister.instance._data != null)
		{
			guid = DataPersister.instance._data.guid;
		}
	}

	public override string GetHashMessage()
	{
		return string.Format("{0},{1},{2}", guid, json, snType);
	}

	/// <summary>
	/// Form fields: guid, json, snType, rid, hash.
	/// </summary>
	public WWWForm HashMessageAndGetForm()
	{
		SetHash();
		var form = new WWWForm();
		form.AddField("guid", guid ?? string.Empty);
		form.AddField("json", json ?? string.Empty);
		form.AddField("snType", snType);
		form.AddField("rid", rid);
		form.AddField("hash", hash);
		return form;
	}
}
