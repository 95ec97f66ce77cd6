/*
 * Gathers a Google Play purchase with its receipt json and signature and submits them to
 * RemoteSaves.VerifyReceipt once all three are present. The two public Verify overloads may be
 * called in either order. Each stores its part and calls the private Verify, which submits only
 * when json, signature and purchase are all set. Success and Error each call the matching stored
 * callback, if any, then pass the tracking events and the outcome to IAPManager.SendEvents.
 */
using System;
using System.Collections.Generic;
using Prime31;

public class IapSignatureCheck
{
	public string json { get { return _json; } }
	public string signature { get { return _signature; } }
	/// <summary>
	/// These three read from the stored purchase and are empty before one is set.
	/// </summary>
	public string sku { get { return ( _purchase == null ) ? string.Empty : _purchase.productId; } }
	public string token { get { return ( _purchase == null ) ? string.Empty : _purchase.purchaseToken; } }
	public string orderId { get { return (_purchase == null) ? string.Empty : _purchase.orderId; } }

	private GooglePurchase _purchase;
	private List<TrackingEvent> _trackingEvents;
	private string _json;
	private string _signature;
	private Action<GooglePurchase> _successCb;
	private Action<string, int> _failCb;

	public bool Verify(string json, string signature)
	{
		_json = json;
		_signature = signature;
		return Verify();
	}

	/// <summary>
	/// A null trackingEvents keeps the list from an earlier call, and every non-null event gets the
	/// purchase's order id in txt_val.
	/// </summary>
	public bool Verify(GooglePurchase purchase, Action<GooglePurchase> successCb, Action<string, int> failCb, List<TrackingEvent> trackingEvents)
	{
		_purchase = purchase;
		_successCb = successCb;
		_failCb = failCb;

		if (trackingEvents != null)
		{
			_trackingEvents = trackingEvents;
		}

		if (_trackingEvents != null) {
            for (int i = 0, max = _trackingEvents.Count; i < max; ++i)
            {
                TrackingEvent trackingEvent = _trackingEvents[i];
                if (trackingEvent != null)
                {
                    trackingEvent.txt_val = purchase.orderId;
                }
            }
		}

		return Verify();
	}

	public override string ToString()
	{
		return string.Format("sig({0}) sku({1}) json({2})", _signature, _purchase.productId, _json);
	}

	private bool Verify()
	{
		if ( !string.IsNullOrEmpty( _json ) && !string.IsNullOrEmpty( _signature ) && _purchase != null )
		{
			RemoteSaves.instance.VerifyReceipt( this );
			// True means the receipt was submitted, not that it passed verification.
			return true;
		}

		return false;
	}

	public void Success()
	{
		if (_successCb != null)
		{
			_successCb(_purchase);
		}
		SendEvents(true);
	}

	public void Error(string msg)
	{
		if (_failCb != null)
		{
			// The failure callback always receives code 0 from here.
			_failCb(msg, 0);
		}

		SendEvents(false);
	}

	public void SendEvents(bool success)
	{
		IAPManager.instance.SendEvents(success, _trackingEvents);
	}
}
