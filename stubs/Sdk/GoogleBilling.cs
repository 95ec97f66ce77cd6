// Stand-in for Prime31's Google Play billing plug-in (GoogleIAB, GoogleIABManager, GooglePurchase,
// GoogleSkuInfo), headless, offline and unpaid: billing reports supported, inventory answers the
// SKUs asked with their price in dollars as the SKU names it (coin4_99: $4.99) and no purchases, every purchase is cancelled, and a consume fails
// for anything not owned. Answers come at once through GoogleIABManager's events.
using System.Collections.Generic;
using System.Linq;

namespace Prime31
{
	public class GooglePurchase
	{
		public enum GooglePurchaseState { Purchased }

		public string orderId;
		public string productId;
		public GooglePurchaseState purchaseState;
		public string purchaseToken;
	}

	public class GoogleSkuInfo
	{
		public string productId;
		public string price;
	}

	/// <summary>The billing events; the game subscribes with += and GoogleIAB raises them.</summary>
	public static class GoogleIABManager
	{
		public static System.Action billingSupportedEvent;
		public static System.Action<string> billingNotSupportedEvent;
		public static System.Action<List<GooglePurchase>, List<GoogleSkuInfo>> queryInventorySucceededEvent;
		public static System.Action<string> queryInventoryFailedEvent;
		public static System.Action<string, string> purchaseCompleteAwaitingVerificationEvent;
		public static System.Action<GooglePurchase> purchaseSucceededEvent;
		public static System.Action<string, int> purchaseFailedEvent;
		public static System.Action<GooglePurchase> consumePurchaseSucceededEvent;
		public static System.Action<string> consumePurchaseFailedEvent;
	}

	public static class GoogleIAB
	{
		// Bought and not yet consumed.
		private static readonly List<GooglePurchase> _owned = new List<GooglePurchase>();
		private static bool _testNextPurchaseSucceeds;
		private static int _testOrders;

		/// <summary>
		/// FOR TESTS ONLY: the next purchaseProduct succeeds as an unsigned test purchase (the store
		/// side only; the game's own receipt check with its server still runs). Never call from game code.
		/// </summary>
		public static void TestOnlyMakeNextPurchaseSucceed()
		{
			_testNextPurchaseSucceeds = true;
		}

		public static void enableLogging(bool shouldEnable)
		{
		}

		public static void setAutoVerifySignatures(bool shouldVerify)
		{
		}

		public static void init(string publicKey)
		{
			if (GoogleIABManager.billingSupportedEvent != null)
				GoogleIABManager.billingSupportedEvent();
		}

		public static void queryInventory(string[] skus)
		{
			List<GoogleSkuInfo> infos = new List<GoogleSkuInfo>();
			foreach (string sku in skus)
				infos.Add(new GoogleSkuInfo { productId = sku, price = "$" + new string(sku.Where(c => char.IsDigit(c) || c == '_').ToArray()).Replace('_', '.') });
			if (GoogleIABManager.queryInventorySucceededEvent != null)
				GoogleIABManager.queryInventorySucceededEvent(new List<GooglePurchase>(_owned), infos);
		}

		public static void purchaseProduct(string sku, string developerPayload)
		{
			if (!_testNextPurchaseSucceeds)
			{
				if (GoogleIABManager.purchaseFailedEvent != null)
					GoogleIABManager.purchaseFailedEvent("User canceled.", 1);
				return;
			}
			_testNextPurchaseSucceeds = false;
			_testOrders++;
			GooglePurchase purchase = new GooglePurchase
			{
				orderId = "TEST-ORDER-" + _testOrders,
				productId = sku,
				purchaseState = GooglePurchase.GooglePurchaseState.Purchased,
				purchaseToken = "TEST-TOKEN-" + _testOrders
			};
			_owned.Add(purchase);
			string json = string.Format("{{\"orderId\":\"{0}\",\"productId\":\"{1}\",\"purchaseToken\":\"{2}\",\"developerPayload\":\"{3}\"}}",
				purchase.orderId, sku, purchase.purchaseToken, developerPayload);
			if (GoogleIABManager.purchaseCompleteAwaitingVerificationEvent != null)
				GoogleIABManager.purchaseCompleteAwaitingVerificationEvent(json, "UNSIGNED-TEST-PURCHASE");
			if (GoogleIABManager.purchaseSucceededEvent != null)
				GoogleIABManager.purchaseSucceededEvent(purchase);
		}

		public static void consumeProduct(string sku)
		{
			GooglePurchase purchase = _owned.Find(p => p.productId == sku);
			if (purchase == null)
			{
				if (GoogleIABManager.consumePurchaseFailedEvent != null)
					GoogleIABManager.consumePurchaseFailedEvent("Item not owned: " + sku);
				return;
			}
			_owned.Remove(purchase);
			if (GoogleIABManager.consumePurchaseSucceededEvent != null)
				GoogleIABManager.consumePurchaseSucceededEvent(purchase);
		}
	}
}
