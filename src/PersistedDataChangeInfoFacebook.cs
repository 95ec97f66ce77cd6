/*
 * Change record for a Facebook connection or info update; it is marked not async.
 * GiftForConnection builds a client-only gift that bypasses gift limits. It takes its guid and
 * coin quantity from the Brain's game constants and stamps the given creation time.
 */
using Com.JalteRio.DataPersistence;
using JsonFx.Json;

public class PersistedDataChangeInfoFacebook : PersistedDataChangeInfoBase
{
	public enum Action
	{
		ConnectToFacebook,
		InfoUpdate
	}

	public Action _action;
	public System.DateTime _actionTime;

	// For the 'InfoUpdate' action
	public string _fbId;
	public int _numFriends;

	public PersistedDataChangeInfoFacebook()
	{
		_isAsync = false;
	}

	public static FreeGifts GiftForConnection(Brain brain, System.DateTime creationTime)
	{
		FreeGifts gift = new FreeGifts();
		gift.giftDescription = "Thanks for connecting to Facebook!";
		gift.giftGuid = brain._gameConsts.ON_CONNECTED_GIFT_GUID;
		gift.giftSource = TrackingEventSub1.fb_connect.ToString();
		gift.isClientOnly = true;
		gift.bypassGiftLimits = true;
		gift.prizeId = 1001;
		gift.quantity = brain._gameConsts.ON_CONNECTED_COIN_BONUS;
		gift.createdDate = creationTime;
		return gift;
	}
}
