using System.Collections.Generic;

/// <summary>
/// The player's result in one tournament, as the server sends it: final once the tournament has
/// ended, with its coin and experience prizes; gifts is the JSON of a FreeGiftResponse with the
/// prize gifts. giftList is filled on the client with the outstanding gifts of this tournament.
/// </summary>
public class TournamentUserScore
{
	public string key;
	public bool final;
	public double coinPrize;
	public double xpPrize;
	public string gifts;
	public List<FreeGifts> giftList;

	public FreeGiftResponse ParseGifts()
	{
		FreeGiftResponse response = HelperMethods.ParseJson<FreeGiftResponse>(gifts);
		if (response == null)
		{
			response = new FreeGiftResponse();
		}
		if (response.freeGifts == null)
		{
			response.freeGifts = new List<FreeGifts>();
		}
		return response;
	}

	public override string ToString()
	{
		return string.Format("key({0}) final({1}) coins({2}) xp({3}) gifts({4})", key, final, coinPrize, xpPrize, gifts);
	}
}
