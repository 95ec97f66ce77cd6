/*
 * Change record for a clawed-back gift, with a tournament flag and USD price.
 */
using JsonFx.Json;

public class PersistedDataChangeInfoClawback : PersistedDataChangeInfoBase
{
	public FreeGifts _gift;
	public bool _isTournament;
	public float _usdPrice;

	public PersistedDataChangeInfoClawback()
	{
		_isAsync = false;
	}
}
