/*
 * Holds the properties describing one analytics event; callers fill it through object initializers
 * and pass it to TrackingEngine.UploadEvent. Every constructor chains to the parameterless one, so
 * gameId and the current machine name are always set. The category and type overloads only add
 * those two fields.
 */
using UnityEngine;

using JsonFx.Json;

using Debug = ZENLANIX.Debug;



public class TrackingEvent
{
  public TrackingEvent()
  {
    gameId = "hw";
    machine = HelperMethods.CurrentSlotMachineName;
  }

  public TrackingEvent(TrackingEventCategory cat) : this()
  {
    this.cat = cat;
  }

  public TrackingEvent(TrackingEventCategory cat, TrackingEventType evt) : this()
  {
    this.cat = cat;
    this.evt = evt;
  }




  /// <summary>
  /// Properties left unset keep their type's default, such as null strings and zero counts.
  /// </summary>
  public string gameId { get; set; }
  public TrackingEventCategory cat { get; set; }
  public TrackingEventType evt { get; set; }
  public TrackingEventSub1 sub1 { get; set; }
  public TrackingEventSub2 sub2 { get; set; }
  public string sub3 { get; set; }
  public string sub4 { get; set; }
  public string sub5 { get; set; }
  public string sub6 { get; set; }
  public double val { get; set; }
  public double val2 { get; set; }
  public string txt_val { get; set; }
  /// <summary>
  /// cnt is a double; the objective and first-time events in Tracking set it to 1.
  /// </summary>
  public double cnt { get; set; }
  public string playerGuid { get; set; }
  public string deviceId { get; set; }
  public string playerFbId { get; set; }
  public string target_playerGuid { get; set; }
  public string target_fbId { get; set; }
  public string fb_req_id { get; set; }
  public int version_number { get; set; }
  public string platform { get; set; }
  public bool is_payer { get; set; }
  public double bank_balance { get; set; }
  public double experience { get; set; }
  public int level { get; set; }
  public int themesUnlocked { get; set; }

  /// <summary>
  /// dev and mmpName carry JsonIgnore, so JsonFx leaves them out when the event is serialized.
  /// Inside UploadEvent, an mmpName of IAP triggers the verified purchase record and the Adjust and
  /// Facebook revenue calls.
  /// </summary>
  [JsonIgnore]
  public bool dev { get; set; }
  [JsonIgnore]
  public string mmpName { get; set; }





  public bool success { get; set; }
  public float secs { get; set; }
  /// <summary>
  /// For IAP events, usd is the amount UploadEvent reports to Adjust as USD revenue.
  /// </summary>
  public double usd { get; set; }
  public double discount { get; set; }
  public ulong bet { get; set; }
  public ulong spins { get; set; }
  public ulong wins { get; set; }
  public ulong coin_source { get; set; }
  public ulong coin_sink { get; set; }
  public ulong exp_source { get; set; }
  public ulong win_multiple { get; set; }
  public ulong win { get; set; }
  public ulong value_add { get; set; }
  public ulong vip_exp_source { get; set; }
  public ulong vip_exp_sink { get; set; }
  public ulong key_source { get; set; }
  public ulong keys { get; set; }
  public ulong vip_bonus { get; set; }
  public ulong vip_exp { get; set; }
  public ulong vip_lvl { get; set; }
  public string tournament { get; set; }
  public string machine { get; set; }
  public string previous_machine { get; set; }
  public TrackingEventType feature { get; set; }
  public string reward_1 { get; set; }
  public string reward_2 { get; set; }
  public string store { get; set; }
  /// <summary>
  /// For IAP events, sku, usd and txt_val are passed to IAPManager.AddPurchasedSkuVerified.
  /// </summary>
  public string sku { get; set; }
  public string refer { get; set; }
  public string promo { get; set; }
  public string option { get; set; }
  public string page { get; set; }
  public string dialog { get; set; }
  public string action { get; set; }


  public string TrackerToken { get; set; }
  public string TrackerName { get; set; }
  public string Network { get; set; }
  public string Campaign { get; set; }
  public string AdGroup { get; set; }
  public string Creative { get; set; }
  public string ClickLabel { get; set; }

  public string AdjustDeviceId { get; set; }

  public string AndroidId { get; set; }
}
