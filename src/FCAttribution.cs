/*
 * Forwards an Adjust attribution change to the tracking backend as an attribution event. It copies
 * the campaign fields and adds the advertising and Android IDs, either of which may be null when
 * the Java lookup fails.
 */
using FC;
using UnityEngine;
public class FCAttribution
{
	public static void AdjustAttributionCallback(com.adjust.sdk.AdjustAttribution attribute)
	{
        FC.Debug.Log("Uploading attribution with label " + attribute.clickLabel);
        TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.attribution)
        {
            sub1 = TrackingEventSub1.attributionchanged,
            TrackerName = attribute.trackerName,
            TrackerToken = attribute.trackerToken,
            Network = attribute.network,
            Campaign = attribute.campaign,
            AdGroup = attribute.adgroup,
            Creative = attribute.creative,
            AdjustDeviceId = AdjustExtension.AdvertisingId,
            AndroidId = AdjustExtension.AndroidId,
            ClickLabel = attribute.clickLabel
        }, true);
	}
}
