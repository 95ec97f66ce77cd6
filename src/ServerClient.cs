/*
 * Defines messages exchanged with the game server and Facebook, and the code that claims gifts
 * from them. Most types derive from ValidatingMessage and override GetHashMessage to join selected
 * fields into one delimited string for validation. Several classes keep one static StringBuilder
 * per class, cleared at the start of each GetHashMessage and shared by all instances of that
 * class. FreeGifts carries the claim path: marking a gift claimed, recording the change, telling
 * the server and sending an analytics event. FacebookRequest parses a request's JSON and accepts
 * it only after its embedded pipe-separated data verifies.
 */
using UnityEngine;
using System;
using com.MitaNex.LunaNova.Json;
using System.Text;
using System.Collections.Generic;
using System.Linq;

public class FacebookPost : ValidatingMessage
{
    public string postGuid { get; set; }
    public string playerGuid { get; set; }
    public string playerFbId { get; set; }
    public string playerFN { get; set; }
    public DateTime postDate { get; set; }
    public int prizeId { get; set; }
    public ulong prizeAmount { get; set; }
    public string postTrackingEvent { get; set; }

    public FacebookPost() {}

    public FacebookPost(TreasurePrizeType prize, ulong prizeAmount, string trackingEvent, DateTime postTime)
    {
        // Player guid plus post time in ticks, so guid "g1" at 12345 ticks gives "g1_12345" and
        // posts by one player differ by time.
        this.postGuid = DataPersister.instance._data.guid +  "_" + postTime.Ticks;
        this.postDate = postTime;
        this.prizeId = (int)prize;
        this.prizeAmount = prizeAmount;
        this.playerFbId = DataPersister.instance._FacebookUserId;
        this.playerGuid = DataPersister.instance._data.guid;
        this.playerFN = DataPersister.instance._FirstName;
        // Falls back to the Facebook id so the display name is not empty when an id exists.
        if (string.IsNullOrEmpty(this.playerFN)) this.playerFN = playerFbId;
        this.postTrackingEvent = trackingEvent;
    }

    public override string ToString()
    {
        return string.Format("postGuid({0}) fbName({1}) fbId({2}) prizeAmt({3:N0}) prizeId({4})", postGuid, playerFN, playerFbId, prizeAmount, prizeId);
    }

    /// <summary>
    /// Field order and the mixed separators (-, comma, |, .) define the hashed string; changing
    /// either changes every hash produced.
    /// </summary>
    public override string GetHashMessage()
    {
        var mStrBldr = new StringBuilder();
        mStrBldr.Append(playerGuid);
        mStrBldr.Append("-");
        mStrBldr.Append(playerFbId);
        mStrBldr.Append(",");
        mStrBldr.AppendSpecial(postDate);
        mStrBldr.Append("|");
        mStrBldr.Append(prizeId);
        mStrBldr.Append(",");
        mStrBldr.Append(prizeAmount);
        mStrBldr.Append(".");
        mStrBldr.Append(postTrackingEvent);
        return mStrBldr.ToString();
    }
}

public class ReceiptVerificationResponse : ValidatingMessage
{
    public string guid;
    public bool valid;
    public string deviceId;  
    public string receiptId;
    public bool sandbox;

    public ReceiptVerificationResponse () {}

    public static StringBuilder sb = new StringBuilder();
    public override string GetHashMessage()
    {
        sb.Length = 0;
        sb.Append(receiptId);
        sb.Append(",");
        sb.Append(valid);
        sb.Append(",");
        sb.Append(guid);
        sb.Append(",");
        sb.Append(deviceId);
        // Sandbox is appended with no separator and only when true: receiptId "r1", valid, guid
        // "g", device "d" gives "r1,True,g,dTrue" in sandbox and "r1,True,g,d" otherwise.
        if(sandbox)
        {
            sb.Append(sandbox);
        }
        return sb.ToString();
    }
}

public class FriendRequest : ValidatingMessage
{
    public string senderGuid { get; set; }
    public string receiverIpOrId { get; set; }
    public string userData { get; set; }
    public int friendRequestType { get; set; }
    public DateTime createdDate { get; set; }

    public FriendRequest () {}

    public static StringBuilder sb = new StringBuilder();
    public override string GetHashMessage()
    {
        sb.Length = 0;
        sb.Append(senderGuid);
        sb.Append(",");
        sb.Append(receiverIpOrId);
        sb.Append(",");
        sb.Append(userData);
        sb.Append(",");
        sb.Append(friendRequestType);
        sb.Append(",");
        sb.AppendSpecial(createdDate);
        return sb.ToString();
    }
}

public class FriendCount : ValidatingMessage
{
    public int cnt;
    public string deviceId;

    public FriendCount () {}
}

public class GuidResponse : ValidatingMessage
{
    public string guid;
    public bool hasData;
    public string deviceId;
    public DateTime date;

    public GuidResponse () {}

    public static StringBuilder sb = new StringBuilder();
    public override string GetHashMessage()
    {
        sb.Length = 0;
        sb.Append(guid);
        sb.Append(",");
        sb.Append(hasData);
        sb.Append(",");
        sb.Append(deviceId);
        sb.Append(",");
        sb.AppendSpecial(date);
        return sb.ToString();
    }
}

public class FreeGiftResponse : ValidatingMessage
{
    public List<FreeGifts> freeGifts;
    public string guid;
    public string deviceId;
    public string json;

    public FreeGiftResponse () {}

    public static StringBuilder sb = new StringBuilder();
    /// <summary>
    /// Null when json is empty; otherwise json is parsed as tournament scores keyed by string.
    /// </summary>
    public Dictionary<string, TournamentUserScore> ParseTournamentUserScore()
    {
        if (!string.IsNullOrEmpty(json))
        {
            return HelperMethods.ParseJson<Dictionary<string, TournamentUserScore>> (json);
        }
        return null;
    }
    /// <summary>
    /// Each gift adds its own hash string; FreeGifts declares its own static builder, so building a
    /// gift's string does not clear this one mid-build.
    /// </summary>
    public override string GetHashMessage()
    {
        sb.Length = 0;
        sb.Append(guid);
        sb.Append(",");
        sb.Append(deviceId);
        if(freeGifts != null)
        {
            for(int i = 0; i < freeGifts.Count; i++)
            {
                sb.Append(",");
                sb.Append(freeGifts[i].GetHashMessage());
            }
        }
        sb.Append(",");
        // The rid member is written with the "d" format, and json is appended last only when
        // present.
        sb.Append(rid.ToString("d"));
        if (!string.IsNullOrEmpty(json))
        {
            sb.Append (",");
            sb.Append(json);
        }

        return sb.ToString();
    }
}

public class FreeGifts
{
    public string guid { get; set; }
    public string giftGuid  { get; set; }
    public int? versionNumber  { get; set; }
    public DateTime createdDate { get; set; }
    public int prizeId { get; set; }
    public ulong quantity { get; set; }
    public string giftDescription { get; set; }
    public bool claimed { get; set; }
    public bool isAdmin { get; set; }
    public bool isTournament { get; set; }
    public bool isProgressive { get; set; }
    public string giftSource { get; set; }
    public string senderFirstName { get; set; }
    public string senderLastName { get; set; }
    public string senderSnId { get; set; }
    public string senderAvatarUrl { get; set; }
    public bool isClientOnly { get; set; }

    // allow for gifts that adhere to the max limits
    public bool bypassGiftLimits { get; set; }


    /// <summary>
    /// These three enter the hash only when sku is non-empty.
    /// </summary>
    public string sku;
    public int realPrizeId;
    public ulong realQuantity;
    public FreeGifts()
    {
        createdDate = DateTime.UtcNow;  // just for default initializer, server sets correct date
        claimed = false;
    }

    public static StringBuilder sb = new StringBuilder();
    public override string ToString()
    {
        // Argument order puts quantity in slot 2 and the prize type in slot 3, so output reads
        // like "prize(500 x <prize type name>)".
        return string.Format("playerGuid({0}) giftGuid({1}) prize({2} x {3}) admin({4}) tourney({5}) giftSource({6}) desc({7}) claimed({8}) progressive({9})", guid, giftGuid, quantity, (TreasurePrizeType)prizeId, isAdmin, isTournament, giftSource, giftDescription, claimed, isProgressive);
    }
    public string GetHashMessage()
    {
        sb.Length = 0;
        sb.Append(guid);
        sb.Append(",");
        sb.Append(giftGuid);
        sb.Append(",");
        sb.Append(versionNumber);
        sb.Append(",");
        sb.AppendSpecial(createdDate);
        sb.Append(",");
        sb.Append(prizeId);
        sb.Append(",");
        sb.Append(quantity);
        sb.Append(",");
        sb.Append(giftDescription);
        sb.Append(",");
        sb.Append(claimed);
        sb.Append(",");
        sb.Append(isAdmin);
        sb.Append(",");
        sb.Append(giftSource);
        // Optional tail fields appear only when set, so a non-progressive gift with no sku yields
        // a string ending at giftSource.
        if (isProgressive)
        {
            sb.Append (",");
            sb.Append(isProgressive);
        }
        if (StringExtensions.IsNotEmpty(sku))
        {
            sb.Append(",");
            sb.Append(sku);
            sb.Append(",");
            sb.Append(realPrizeId);
            sb.Append(",");
            sb.Append(realQuantity);
        }

        return sb.ToString();
    }

    /// <summary>
    /// Uses the shared FreeGiftManager and Brain instances; the overload below takes them as
    /// arguments.
    /// </summary>
    public void ClaimGiftComplete(bool claimSuccess)
    {
        FC.Debug.Log(string.Format("FreeGifts.ClaimGiftComplete: {0}", giftGuid));

        ClaimGiftComplete(claimSuccess, FreeGiftManager.instance, Brain.instance);
    }

    /// <summary>
    /// Marks the gift claimed and records the change whether or not the claim succeeded; only the
    /// analytics event depends on claimSuccess.
    /// </summary>
    public void ClaimGiftComplete(bool claimSuccess, FreeGiftManager freeGiftManager, Brain brain)
    {
        claimed = true;
        PersistedDataChangeManager.instance.AddChange(new PersistedDataChangeInfoGift { _action = isTournament ? PersistedDataChangeInfoGift.Action.ClaimTournamentGift : PersistedDataChangeInfoGift.Action.ClaimGiftBoxGift, _actionTime = DateTime.UtcNow, _gift = this });
        if (isTournament)
        {
            // Tournament gifts get this tournament claim in addition to the client-only or server
            // path below.
            freeGiftManager.ClaimTournamentGift(this);
        }
        // Client-only gifts only leave the pending list; server gifts are added to claimedGifts
        // and claimed on the server, passing quantity for progressive gifts and 0 otherwise.
        if (this.isClientOnly)
        {
            freeGiftManager.RemovePendingClientGift(this);
        }
        else
        {
            // make sure a gift with this GUID is not re-applied to this installation
            brain._pd.claimedGifts.Add(giftGuid);
            // complete this gift on the server
            freeGiftManager.ClaimFreeGiftOnServer(giftGuid, isProgressive ? quantity : 0);
        }
        //free gifts are tracked on the server
        //analytics for us
        if (claimSuccess)
        {
            // Admin takes precedence over tournament, which takes precedence over "facebook", and
            // progressive overrides all three.
            var mSub5 = isAdmin ? TrackingEventSub5.admin.ToString() : isTournament ? TrackingEventSub5.tournament.ToString() : "facebook";
            if (isProgressive)
            {
                mSub5 = TrackingEventSub5.progressive.ToString();
            }
            // Example: a progressive admin gift of 500 is sent with sub5 progressive, val 500 and
            // cnt 1.
            TrackingEngine.UploadEvent (new TrackingEvent(TrackingEventCategory.channel)
            {
                sub2 = TrackingEventSub2.gift,
                sub3 = ((TreasurePrizeType)prizeId).ToString (),
                sub5 = mSub5,
                sub4 = "client", 
                sub6 = TrackingEventSub6.claim.ToString (),
                val = quantity,
                txt_val = string.Format ("{0}, {1}", giftGuid, giftDescription),
                target_fbId = this.senderSnId,
                cnt = 1 }, true);
        }
    }
}


public class UserTrackingData
{
    /// <summary>
    /// Kept out of JSON output, so serializing tracking data leaves out the shared instance.
    /// </summary>
    [JsonFx.Json.JsonIgnore]
    public static UserTrackingData _instance = new UserTrackingData();

    public string gameId;
    public string snid;
    public string guid;
    public string gender;
    public string first_name;
    public string locale;
    public string location;
    public DateTime birthday;
    public string email;
    public string avatarUrl;
    public List<string> pushTokens { get; set; }
    public DateTime created;
    public string device;
    public string os; 
    public string osVersion;
    public string screenRes;

    public UserTrackingData () {}

    /// <summary>
    /// gameId is fixed to "hw"; pushTokens is replaced only when a push token exists and otherwise
    /// keeps its previous value. gender, locale, location, birthday, email and avatarUrl are not
    /// set here.
    /// </summary>
    public void UpdateData()
    {
        gameId = "hw";
        guid = DataPersister.instance._data.guid;
        snid = DataPersister.instance._FacebookUserId;

        first_name = DataPersister.instance._FirstName;
        device = SystemInfo.deviceModel;
        osVersion = SystemInfo.operatingSystem;
        os = HelperMethods.OperatingSystem;
        // For example 1920x1080.
        screenRes = string.Format("{0}x{1}",Screen.width, Screen.height);
        created = DataPersister.instance._data.createdDate;
        if (DeviceNotifs._pushToken.IsNotEmpty())
        {
            pushTokens = new List<string>() {DeviceNotifs._pushToken};
        }
    }
}

public class FacebookRequestData : ValidatingMessage
{
    public TreasurePrizeType _prizeType;
    public ulong _quantity;
    public string _senderFbId;

    public FacebookRequestData () {}

    public static StringBuilder sb = new StringBuilder();
    public override string ToString()
    {
        return string.Format("{0}-{1}", _prizeType, _senderFbId);
    }

    public override string GetHashMessage()
    {
        sb.Length = 0;
        // Prize type is written as its integer so CreateFromCsv can read it back with
        // int.TryParse.
        sb.Append((int)_prizeType);
        sb.Append("|");
        sb.Append(_quantity);
        sb.Append("|");
        sb.Append(_senderFbId);
        return sb.ToString();
    }

    // read 4 parts separated by a "|"
    public static FacebookRequestData CreateFromCsv(string csv)
    {
        // Fewer than four parts fails and parts beyond the fourth are ignored; the order is prize
        // type integer, quantity, sender id, hash.
        var n = csv.Split('|');
        if (n.Length < 4)
        {
            FC.Debug.LogError("FacebookRequestData.CreateFromCsv: error 1: " + csv);
            return null;
        }

        var req = new FacebookRequestData();

        var intVal = 0;
        // A non-integer prize type, or a quantity that is not an unsigned 64-bit number, logs and
        // returns null.
        if (int.TryParse(n[0], out intVal))
        {
            req._prizeType = (TreasurePrizeType)intVal;
        }
        else
        {
            FC.Debug.LogError("FacebookRequestData.CreateFromCsv: error 2: " + csv);
            return null;
        }
        if (!ulong.TryParse(n[1], out req._quantity))
        {
            FC.Debug.LogError("FacebookRequestData.CreateFromCsv: error 3: " + csv);
            return null;
        }
        req._senderFbId = n[2];
        // The hash is stored as sent; checking it is left to ValidateMessage, as FacebookRequest
        // does.
        req.hash = n[3];
        return req;
    }

    // write 4 parts separated by "|"
    public string HashAndSerializeToCsv()
    {
        // SetHash runs before hash is read, and the message part is GetHashMessage, so "3|100|abc"
        // plus the hash becomes "3|100|abc|<hash>", the four parts CreateFromCsv reads.
        SetHash();
        var outStr = string.Format("{0}|{1}", GetHashMessage(), hash);
        // Over 255 characters returns the literal "error" instead of data, so callers must check
        // for it.
        if (outStr.Length > 255)
        {
            FC.Debug.LogError("FacebookRequestData.HashAndSerializeToCsv: FB only supports 255 chars and we're " + outStr.Length + "! " + outStr);
            return "error";
        }
        return outStr;
    }
}

public class FacebookRequest
{
    public SocialNetworkActionType actionType;
    public TreasurePrizeType prizeType;
    public ulong quantity;
    public string fromUserName;
    public string fromUserId;
    public string requestId;
    public string objectId;
    public string message;
    public string data;
    public DateTime createdTime;
    public bool isValid;
    public bool dummyGift;

    public FacebookRequest() {}

    public FacebookRequest(Dictionary<string, object> json)
    {
        // Every early return leaves isValid false; it becomes true only when all data checks pass.
        isValid = false;
        requestId = json.SafeGet<string>("id");
        // Without an id nothing else is read, so every other field keeps its default.
        if (requestId == null)
        {
            FC.Debug.LogWarning("FacebookRequest: could not parse request id");
            isValid = false;
            return;// don't process any other requests types unless they contain a valid request id.
        }
        string actionTypeString = json.SafeGet<string>("action_type");
        if (actionTypeString != null)
        {
            // Capitalised first ("send" becomes "Send") and parsed by name; Enum.Parse throws on a
            // name with no matching member.
            actionType = (SocialNetworkActionType)System.Enum.Parse(typeof(SocialNetworkActionType), UppercaseFirstLetter(actionTypeString));
        }
        var fromData = json.SafeGet<Dictionary<string, object>>("from");
        if (fromData != null)
        {
            fromUserName = fromData["name"] as string;
            fromUserId = fromData["id"] as string;
        }
        message = json.SafeGet<string>("message");
        string createdTimeStr = json.SafeGet<string>("created_time");
        // A missing or unparsable created_time ends parsing before data is read, leaving prize and
        // quantity unset.
        if (!string.IsNullOrEmpty(createdTimeStr) && DateTime.TryParse(createdTimeStr, out createdTime))  //"2012-11-28T13:51:00+0000"
        {
            createdTime = createdTime.ToUniversalTime();
        }
        else
        {
            //Invalid created_time make this request invalid.
            isValid = false;
            FC.Debug.LogWarning("FacebookRequest: not a valid request because date is missing or invalid. " + requestId + ", " + createdTimeStr);
            return;
        }

        data = json.SafeGet<string>("data");
        if (data != null)
        {
            // Data must parse, pass ValidateMessage(0), and name the same sender as the "from"
            // block; without "from", fromUserId is null and the sender check fails.
            var receivedRequestData = FacebookRequestData.CreateFromCsv(data);
            if (receivedRequestData == null)
            {
                FC.Debug.LogWarning("FacebookRequest: not a valid request because data failed to parse. " + requestId + ", " + data);
            }
            else if (!receivedRequestData.ValidateMessage(0))
            {
                FC.Debug.LogWarning("FacebookRequest: not a valid request because data failed security check. " + requestId + ", " + data);
            }
            else if (receivedRequestData._senderFbId != fromUserId)
            {
                FC.Debug.LogWarning("FacebookRequest: not a valid request because request sender id's dont match. " + fromUserId + ", " + data);
            }
            else  //Valid Request
            {
                this.prizeType = receivedRequestData._prizeType;
                this.quantity = receivedRequestData._quantity;
                isValid = true;
            }
        }
        else
        {
            FC.Debug.LogWarning("FacebookRequest: not a valid request because data is missing. " + requestId);
        }
    }

    public string prizeName
    {
        get {
            // Variable coin gifts show their amount, so quantity 250 gives "gold x250"; other
            // types show the enum name.
            switch (this.prizeType) {
            case TreasurePrizeType.CoinVariableAmount:
                return string.Format("gold x{0}", this.quantity);
            default:
                return this.prizeType.ToString ();
            }          
        }
    }

    private string UppercaseFirstLetter(string str)
    {
        // Null or empty gives an empty string; "gift" gives "Gift".
        if (string.IsNullOrEmpty(str)) return string.Empty;
        return string.Format("{0}{1}", char.ToUpper(str[0]), str.Substring(1));
    }

    public override string ToString()
    {
        return string.Format("Request <{0}> of type {1} from {2} : {3} with data: {4}", requestId, actionType.ToString(), fromUserName, message, data);
    }

    /// <summary>
    /// Analytics only, sent on success; sub3 comes from the prizeId argument, not the parsed
    /// prizeType.
    /// </summary>
    public void ClaimGiftComplete(bool claimSuccess, TreasurePrizeType prizeId)
    {
        FC.Debug.Log(string.Format("FacebookRequest.ClaimGiftComplete: reqId({0}) success({1})", requestId, claimSuccess));

        //free gifts are tracked on the server
        //analytics for us
        if (claimSuccess)
        {
            TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.channel) { sub2 = TrackingEventSub2.gift, sub3 = prizeId.ToString(),
                sub5 = "facebook",sub4 = "client", sub6 = TrackingEventSub6.claim.ToString(), val = quantity, cnt = 1,
                txt_val = message, target_fbId = this.fromUserId, fb_req_id = this.requestId, playerFbId = DataPersister.instance._FacebookUserId }, true);
        }

    }

    internal void DeleteRequest(bool doFetch)
    {
        // Dummy gifts skip the Facebook delete call.
        if(!this.dummyGift)
        {
            SocialNetworkFacebook.DeleteRequest(this.requestId, doFetch);
        }
    }
}
