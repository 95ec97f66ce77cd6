using com.adjust.sdk;

using JsonFx.Json;

using Debug = ZENLANIX.Debug;


public static class TrackingEngine
{
  private static bool _initialized = false;
  /// <summary>
  /// Marks the engine initialized so this runs only once per session.
  /// </summary>
  private static void InitTokens()
  {

    _initialized = true;
  }


  public static bool isEnabled = true;
  public static bool isSandbox = true;
  /// <summary>
  /// The IAP block runs before the isEnabled check, so purchases are registered and sent to Adjust
  /// even while tracking is disabled.
  /// </summary>
  public static void UploadEvent(TrackingEvent e, bool sendToOurTrackingSystem = true)
  {
    // Special case if endpoint is IAP.
    if (e.mmpName == "IAP" && // endpoint
      DataPersister.instance != null && DataPersister.instance._data != null && 
      IAPManager.instance != null)
    {
      // Registers the sku as a verified one: previously from sku we 
      // didn't know (for sure) if it was a game IAP or a promo IAP (the 
      // difference is that coin IAP are counted once, but promo IAP 
      // can be bought infinite times).
      IAPManager.instance.AddPurchasedSkuVerified(e.sku, e.usd, e.txt_val);

      // Track IAP with Adjust.
      AdjustEvent adjustEvt = new AdjustEvent("ADJUST_IAP_EVENT_TOKEN");
      // Adjust receives the revenue as a USD value taken straight from e.usd.
      adjustEvt.setRevenue(e.usd, "USD");
      Adjust.trackEvent(adjustEvt);
    }


    // Return immediately if needed.
    if(isEnabled == false)
    {
      return;
    }
    if (_initialized == false)
    {
      InitTokens();
    }



    // Upload to our server.
    if (sendToOurTrackingSystem)
    {
      // The ftue milestone calls in Tracking pass false here, so only the Facebook step can run
      // for those.
      RemoteSaves.instance.UploadUserEvent(e);
    }


    // Social network tracking.
    if (!string.IsNullOrEmpty(e.mmpName))
    {
      // Among the mmpName values, only "IAP" is forwarded to Facebook.
      if (e.mmpName == "IAP")
      {
        // Upload to Facebook.
        SocialNetworkFacebook.LogPurchase(e);
      }
    }
  }



  public static void Disable()
  {
    isEnabled = false;
  }



  public static void Enable()
  {
    isEnabled = true;
  }
}
