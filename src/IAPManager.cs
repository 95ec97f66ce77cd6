/*
 * Runs in-app purchases through the Prime31 Google Play billing plugin. It subscribes to the
 * plugin's events, queries the store inventory for prices and unconsumed purchases, starts
 * purchases and consumes, and reports results through registered success, fail and inventory
 * callbacks. Only one store operation runs at a time, tracked in _iapStoreState. A request that
 * arrives while another is running is parked in a single pending slot, and RunPendingIapCommand
 * replays it after the next fail, success or inventory callback. Inventory queries wait until
 * billing is reported supported and tuning data has arrived, because the SKU list comes from
 * tuning package data. Bought SKUs stay in the save's owed set until AddPurchasedSkuUnverified
 * removes them, so a payment whose reward was never granted can be found again.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Prime31; // Android & ios
using JsonFx.Json;

public class IAPManager
{
	public const string REAL_SKU_PREFIX = "hw.";
	public const string SKU_PREFIX = "";
	public const string OTHER_PLATFORM_SKU_PREFIX = "hw.";
	/// <summary>
	/// Capacity of the persisted receipt list; once it is full, AddReceipt overwrites entries in a
	/// ring instead of growing the list.
	/// </summary>
	public const int IAP_RECEIPT_LIST_SIZE = 100;

	/// <summary>
	/// Current coin packages: the defaults at construction, then replaced by GotTuningData.
	/// QueryInventoryInternal builds the store SKU list from these, and PDCVPurchase grants goods
	/// from them when no promo is active.
	/// </summary>
	public IAPPackageData[] _packageData;

	// state
	private bool _billingPreSupported;
	/// <summary>
	/// Set true only by a successful inventory query and false by a failed one.
	/// _billingPreSupported only means the plugin reported billing available. RestorePurchases
	/// needs both to be true.
	/// </summary>
	public bool _billingSupported;
	/// <summary>
	/// Store price strings keyed by SKU, filled from inventory results. The first price seen for a
	/// SKU is kept and later queries do not overwrite it.
	/// </summary>
	public Dictionary<string, string> _skuPrices = new Dictionary<string, string>();
	/// <summary>
	/// SKUs the store reports as purchased but not yet consumed. The set is cleared and rebuilt on
	/// every successful inventory query, and a SKU is removed when its consume succeeds.
	/// </summary>
	public HashSet<string> _unconsumedPurchases = new HashSet<string>();
	/// <summary>
	/// This class only adds to this value, in AddPurchasedSkuVerified.
	/// </summary>
	public float _USDSpendToday;
	private IapStoreState _iapStoreState;
	/// <summary>
	/// Set by PurchaseWithoutConsume after it starts the purchase. On success, the next purchase
	/// then goes back to idle instead of being consumed.
	/// </summary>
	private bool _dontConsumeNext;
	/// <summary>
	/// Gates every inventory query, because the SKU list depends on package data from tuning.
	/// </summary>
	private bool _gotTuningData;
	// temporary command while running another. example: restore purchases while getting inventory for a regular purchase.
	private IapStoreState _pendingIapCommand;
	private string _pendingIapSku;
	/// <summary>
	/// Force flag passed to RefreshPurchaseData when a queued inventory query is replayed.
	/// </summary>
	private bool _pendingIapForceQueryInventory;
	private List<TrackingEvent> _pendingTrackingEvents;
	private string _purchaseError; // error from purchase request. if the consume fails with a ridiculous message, use the purchase error instead.
	private string _purchaseSku; // actually just sku for consume and restore purchases. Purchase requests use the struct, so since it's same amount of work I left it like this.
	private string _billingInitError; // error when initializing billing
	/// <summary>
	/// Tracking events for the purchase in flight. They are sent as failed on a purchase error and
	/// handed to receipt verification on consume, then cleared.
	/// </summary>
	private List<TrackingEvent> _eventsToUploadOnReceiptVerification;

	/// <summary>
	/// Static hooks fired by AddPurchasedSkuVerified with the total purchase count of every SKU
	/// that shares the bought SKU's prefix.
	/// </summary>
	public static Action<int> _onCoinSkuBought;
	public static Action<int> _onPromoSkuBought;

	/// <summary>
	/// Set by the constructor, so it refers to the most recently constructed manager.
	/// </summary>
	public static IAPManager instance;

	/// <summary>
	/// Set by RestorePurchases and cleared by the next inventory success or failure, which decides
	/// whether a restore-failed dialog is shown.
	/// </summary>
	private bool _restorePurchasesAttempt;
	/// <summary>
	/// Earliest Time.time at which an unforced inventory query may run again; each query that runs
	/// moves it 30 seconds ahead.
	/// </summary>
	private float _nextQueryInventoryTime;
	/// <summary>
	/// Cooldown for the pending-purchase dialog; each call that passes the check moves it 300
	/// seconds ahead.
	/// </summary>
	private float _pendingSkuMessageNextTime;
	/// <summary>
	/// Failed-query retry count, reset by RefreshPurchaseData. QueryInventoryFailedEvent retries
	/// while the count is 4 or less.
	/// </summary>
	private int _queryInventoryRetries;
	/// <summary>
	/// Signature check for the current purchase. It is created when a purchase starts, or lazily
	/// when the plugin reports a completed purchase, and dropped once a Verify call returns true.
	/// </summary>
	private IapSignatureCheck _currentIapCheck;

	private event Action _queryInventoryCb;
	private event Action<string> _successCb;
	private event Action<string> _failCb;

	//___________________________________________________________________________________________________________________________________

	public IAPManager()
	{
		// The static instance is set before anything else so that code reached from the
		// subscriptions below sees this manager.
		instance = this;

		_billingPreSupported = false;
		_billingSupported = false;
		_USDSpendToday = 0f;
		_packageData = PersistedDataChangeInfoPurchase._defaultPackages;
		FC.Debug.Log( "IAPManager init" );

		// Listen to all events
		GoogleIABManager.billingSupportedEvent += BillingSupportedEvent;
		GoogleIABManager.billingNotSupportedEvent += BillingNotSupportedEvent;
		GoogleIABManager.queryInventorySucceededEvent += QueryInventoryEventAndroid;
		GoogleIABManager.queryInventoryFailedEvent += QueryInventoryFailedEvent;
		GoogleIABManager.purchaseCompleteAwaitingVerificationEvent += PurchaseCompleteAwaitingVerificationEvent;
		GoogleIABManager.purchaseSucceededEvent += PurchaseSucceededEvent;
		GoogleIABManager.purchaseFailedEvent += PurchaseFailedEvent;
		GoogleIABManager.consumePurchaseSucceededEvent += ConsumePurchasedEventAndroid;
		GoogleIABManager.consumePurchaseFailedEvent += ConsumePurchasedFailEvent;


		_queryInventoryRetries = 0;
		if( _billingSupported )
		{
			FC.Debug.Log( "IAPManager: init but _billingSupported, so not doing anything" );
			return;
		}
		else if( _billingPreSupported )
		{
			FC.Debug.Log( "IAPManager: init but _billingPreSupported, so calling BillingSupportedEvent()" );
			BillingSupportedEvent( );
			return;
		}

		// Plugin signature auto-verification is switched on before init; the billing result then
		// arrives through BillingSupportedEvent or BillingNotSupportedEvent.
		GoogleIAB.enableLogging( false );
		GoogleIAB.setAutoVerifySignatures( true );
		GoogleIAB.init( "YOUR_GOOGLE_PLAY_PUBLIC_KEY" );
	}

	//___________________________________________________________________________________________________________________________________
	// called when strings to package data is refreshed, so we're sure we have package data strings
	public void AfterLoaded()
	{
		// Package SKUs come from tuning data, so GotTuningData must run before any inventory query
		// can do anything.
		TuningDataManager.instance.AddOnGotTuningDataCallback( GotTuningData );
	}

	//___________________________________________________________________________________________________________________________________

	public int GetPackageDataSize( )
	{
		// Returns the last valid index rather than the count. For example, six packages give 5,
		// and an empty array gives -1. An active coin-store promo's packages take the place of the
		// defaults.
		Promo promo = PromoWindow.instance.GetCoinStorePromo();
		if ( promo != null ) {
			return promo._iapPackageDatas.Length - 1;
		}
		return instance._packageData.Length - 1;
	}

	//___________________________________________________________________________________________________________________________________

	public IAPPackageData GetPackageDataByIndex( int index )
	{
		// With a coin-store promo active, a new IAPPackageData is built from five fields of the
		// promo entry. Otherwise the element of _packageData itself is returned, with no new
		// object built.
		Promo promo = PromoWindow.instance.GetCoinStorePromo();
		IAPPackageData[] packageData = null;

		if ( promo != null ) {
			packageData = promo._iapPackageDatas;
		}

		if ( packageData != null ) {
			IAPPackageData copiedPackage = new IAPPackageData( packageData[index].packageType, packageData[index].baseCreditAmount, packageData[index].percentBonus, packageData[index].dollarPrice, packageData[index].vipPoints );
			return copiedPackage;
		}

		return _packageData[ index ];
	}

	//___________________________________________________________________________________________________________________________________

	private void GotTuningData( TuningData obj )
	{
		_gotTuningData = true;
		// Replaces _packageData from the tuning purchase data. If billing was already reported,
		// the query is started here, because BillingSupportedEvent's earlier QueryInventory call
		// did nothing while tuning data was missing.
		PersistedDataChangeInfoPurchase.UpdateCoinPackages( string.Empty, obj.coinPurchaseData, out _packageData );

		if( _billingPreSupported )
		{
			BillingSupportedEvent();
		}
	}

	//___________________________________________________________________________________________________________________________________

	public bool IsValidSku( string sku )
	{
		// A SKU counts as valid only after a successful inventory query has returned a price for
		// it.
		if( string.IsNullOrEmpty( sku ) )
		{
			return false;
		}

		if( _skuPrices != null && _skuPrices.ContainsKey( sku ) )
		{
			return true;
		}

		return false;
	}

	//___________________________________________________________________________________________________________________________________
	public void RestorePurchases()
	{
		// An owed or unconsumed purchase is reported with a forced dialog instead of a store
		// query, so restore never re-queries while goods are still waiting.
		string skuNotConsumed = HasOwedOrUnconsumedSku();
		if( !string.IsNullOrEmpty( skuNotConsumed ) )
		{
			ShowPendingSkuDialog( skuNotConsumed, true, true );
			return;
		}
		else if( !_billingPreSupported || !_billingSupported )
		{
			UiManager.instance.ShowGenericDialog( "Restore Purchases Failed", "Restore Purchases failed: billing is not supported. \nRestarting the app or your phone might fix this.", null, "Ok", "No" );
			return;
		}

		// QueryInventoryEvent or QueryInventoryFailedEvent reads and clears this flag to decide
		// which restore dialog to show.
		_restorePurchasesAttempt = true;

		RefreshPurchaseData( null, true );
	}

	//___________________________________________________________________________________________________________________________________

	public void RefreshPurchaseData( string sku = null, bool force = true )
	{
		// With a SKU that is already unconsumed or owed, the store is skipped and the inventory
		// callback fires at once. Without billing reported, the call does nothing and no callback
		// fires.
		if( !string.IsNullOrEmpty( sku ) && HasUnconsumedSku( sku ) )
		{
			// it's already unconsumed. it's okay to try to "consume" it multiples times in a row
			// UPDATE: this usually happens when you don't have enough money to buy an item, but it goes through
			// and tries to restore your purchases. Pointless refresh call. skipping.
			RunQueryInventoryCb();
		}
		else if( !string.IsNullOrEmpty( sku ) && HasOwedSku( sku ) )
		{
			// it's already owed. don't need to call query inventory. just let us know something
			RunQueryInventoryCb();
		}
		else if( _billingPreSupported )
		{
			_billingInitError = null;
			// Resetting the error and the retry count gives each explicit refresh the full five
			// retries.
			_queryInventoryRetries = 0;
			QueryInventory( force );
		}
	}

	//___________________________________________________________________________________________________________________________________

	private void BillingSupportedEvent()
	{
		// Marks billing as available before querying. If tuning data has not arrived, the query is
		// a no-op, and GotTuningData starts it later.
		_billingPreSupported = true;

		FC.Debug.Log( "IAPManager: BillingSupportedEvent, got tuning data = " + _gotTuningData );
		QueryInventory( true );
	}

	//___________________________________________________________________________________________________________________________________

	private void QueryInventory( bool force = true )
	{
		// Without tuning data there is no SKU list, so the request is dropped rather than queued.
		if( _gotTuningData )
		{
			Brain.instance.StartCoroutine( QueryInventoryCor( force ) );
		}
	}

	//___________________________________________________________________________________________________________________________________

	private IEnumerator QueryInventoryCor( bool force )
	{
		// if not already querying, and it's been X time since last time, proceed with query.
		if( _iapStoreState != IapStoreState.nothing )
		{
			FC.Debug.Log( "IAPManager: QueryInventoryCor: not querying inventory because we're already doing something: " + _iapStoreState.ToString() );

			// While another kind of operation runs, a query is parked in the pending slot,
			// replacing any command already there. A query already in progress is left alone
			// because its result will serve this request too.
			if( _iapStoreState != IapStoreState.doingQueryInventory )
			{
				_pendingIapCommand = IapStoreState.doingQueryInventory;
				_pendingIapForceQueryInventory = force;
			}

			yield break;
		}
		else if( !_billingPreSupported )
		{
			FC.Debug.Log( "IAPManager: QueryInventoryCor: not querying inventory because _billingPreSupported = false" );
			yield break;
		}
		else if( force || Time.time >= _nextQueryInventoryTime )
		{
			_nextQueryInventoryTime = Time.time + 30f;
			QueryInventoryInternal();
			yield break;
		}
		
		FC.Debug.Log( "IAPManager: QueryInventoryCor: not querying inventory because time. " + Time.time + " vs " + _nextQueryInventoryTime );

		yield break;
	}
	
	//___________________________________________________________________________________________________________________________________

	private void QueryInventoryInternal()
	{
		if( !_gotTuningData )
		{
			return;
		}

		// Collects package SKUs that are not null, plus promo SKUs from tuning, into one request.
		// A SKU present in both lists is sent twice.
		List<string> skus = new List<string>();
		foreach( IAPPackageData packageData in _packageData )
		{
			if( packageData.sku != null )
			{
				skus.Add( packageData.sku );
			}
		}
		if ( TuningDataManager._data.promoSkus != null )
		{
			foreach( string sku in TuningDataManager._data.promoSkus )
			{
				skus.Add( sku );
			}
		}

		// The busy check is repeated because the retry path in QueryInventoryFailedEvent and
		// ConsumePurchasedFailEvent call this method directly, bypassing QueryInventoryCor. When
		// busy, a forced query is queued instead.
		if ( _iapStoreState != IapStoreState.nothing ) {
			FC.Debug.Log( "IAPManager: QueryInventoryInternal: not querying inventory because we're already doing something: " + _iapStoreState.ToString() );
			_pendingIapCommand = IapStoreState.doingQueryInventory;
			_pendingIapForceQueryInventory = true;
		} else {
			// The query waiter is started before the state changes. RunQueryInventoryCb and
			// RunFailCb cancel it.
			Brain.instance.RunIapQueryInventoryWaiter();
			_iapStoreState = IapStoreState.doingQueryInventory;
			FC.Debug.Log( "IAPManager: QueryInventoryInternal: querying inventory with " + skus.Count + " skus" );
			GoogleIAB.queryInventory( skus.ToArray() );
		}
	}

	//___________________________________________________________________________________________________________________________________

	private void BillingNotSupportedEvent( string error )
	{
		// Only _billingSupported is cleared; _billingPreSupported keeps whatever value it had.
		_billingSupported = false;
		_iapStoreState = IapStoreState.nothing;

		FC.Debug.Log( "IAPManager: BillingNotSupportedEvent" );
		FC.Debug.Log( error );
	}

	//BillingNotSupportedEvent
	private void BillingNotSupportedEvent()
	{
		BillingNotSupportedEvent( "Can not get items from Amazon Store." );
	}

	/// <summary>
	/// Converts the plugin's purchases and SKU details into GenericStoreProduct lists, so
	/// QueryInventoryEvent deals with a single shape.
	/// </summary>
	private void QueryInventoryEventAndroid( List<GooglePurchase> purchases, List<GoogleSkuInfo> skus )
	{
		List<GenericStoreProduct> genericSkus = new List<GenericStoreProduct>();
		foreach( GoogleSkuInfo sku in skus )
		{
			genericSkus.Add( new GenericStoreProduct(){ productId = sku.productId, price = sku.price } );
		}

		List<GenericStoreProduct> genericPurchases = new List<GenericStoreProduct>();
		foreach( GooglePurchase purchase in purchases )
		{
			genericPurchases.Add( new GenericStoreProduct(){ productId = purchase.productId, purchaseState = purchase.purchaseState } );
		}

		QueryInventoryEvent( genericSkus, genericPurchases );
	}

	private void QueryInventoryEvent( List<GenericStoreProduct> skus, List<GenericStoreProduct> purchases )
	{
		FC.Debug.Log( "IAPManager: QueryInventoryEvent success" );

		// A successful query is what enables purchasing, and it also returns the state to idle so
		// that a queued command can run from RunQueryInventoryCb.
		_billingSupported = true;
		_iapStoreState = IapStoreState.nothing;

		// loop through skus and store the price of the items
		foreach( GenericStoreProduct sku in skus )
		{
			if( !_skuPrices.ContainsKey( sku.productId ) ) 
			{
				_skuPrices.Add( sku.productId, sku.price );
			}
			FC.Debug.Log("IAPManager: got product. sku(" + sku.productId + ") price(" + sku.price + ")");
		}


		// scan for unconsumed purchases
		bool hasUnconsumed = false;
		// Unconsumed purchases are rebuilt from scratch, so the set always reflects only the
		// latest query.
		_unconsumedPurchases.Clear();
		string promoPurchase = null;
		foreach( GenericStoreProduct purchase in purchases )
		{
			if( purchase.purchaseState == GooglePurchase.GooglePurchaseState.Purchased )
			{
				FC.Debug.Log( "got unconsumed purchase. saving it. sku(" + purchase.productId + ") status(" + purchase.purchaseState + ")" );
				_unconsumedPurchases.Add( purchase.productId );
				// A promo purchase is held back while the loop runs, and a later non-promo
				// purchase discards it. For [promo_a, coin_b] only coin_b gets a dialog call. For
				// [coin_b, promo_a] both do, though the promo call shows nothing.
				if ( purchase.productId.Contains( "promo" ) ) {
					promoPurchase = purchase.productId;
				} else {
					ShowPendingSkuDialog( purchase.productId, _restorePurchasesAttempt );
					if ( !string.IsNullOrEmpty( promoPurchase ) ) {
						promoPurchase = null;
					}
				}
				hasUnconsumed = true;
			}
		}

		if ( !string.IsNullOrEmpty( promoPurchase ) ) {
			ShowPendingSkuDialog( promoPurchase, _restorePurchasesAttempt );
		}
		
		// saved owed skus. case: has internet issues or crashed a bunch of times
		if( DataPersister.instance._data.owedSkus != null )
		{
			foreach( string sku in DataPersister.instance._data.owedSkus )
			{
				ShowPendingSkuDialog( sku );
				hasUnconsumed = true;
				break;
			}
		}

		// restore purchases failed if we have nothing to restore
		if( _restorePurchasesAttempt )
		{
			_restorePurchasesAttempt = false;
			if( !hasUnconsumed )
			{
				ShowNoPurchasesToRestoreDialog();
			}
		}

		// Runs last, so callbacks see the refreshed prices and unconsumed set; it also replays any
		// pending command.
		RunQueryInventoryCb();
	}

	public void ShowNoPurchasesToRestoreDialog()
	{
		UiManager.instance.ShowGenericDialog( "Restore Purchases Failed", "We couldn't find any purchases to be restored.", null, "OK", string.Empty );
	}

	public void ShowPendingSkuDialog( string sku, bool force=false, bool showNoPurchasesToRestoreForPromo=false )
	{
		bool showDialog = false; 
		// A promo SKU passes the cooldown and resets it, but it never shows a dialog, because
		// showDialog is cleared for it.
		if( force || Time.time >= _pendingSkuMessageNextTime )
		{
			showDialog = true;
			// cooldown if forcing a loot receipt. normally you can't bypass this cooldown.
			_pendingSkuMessageNextTime = Time.time + 300f;
			string dialogText = null;
			if ( sku.Contains( "promo" ) ) {
				dialogText = "To get your on-sale purchase, open up the sale window again.\n";
				showDialog = false;
			} else {
				dialogText = "To get your coins, open up the Coin Store.\n";
			}

			if( showDialog )
			{
				string message = string.Format( "You have a purchase waiting for you: {0}.\n{1}  If you need additional help, contact us from the Options screen.", sku, dialogText );
				UiManager.instance.ShowGenericDialog( "Found Pending Purchase!", message, null, "OK", string.Empty );
			}
		}
	}

	public void QueryInventoryFailedEvent( string error ) {
		FC.Debug.Log( "IAPManager: QueryInventoryFailedEvent" );
		FC.Debug.Log( error );

		// The error is kept so that later Purchase and ConsumeSku failures can report the store's
		// reason.
		_billingInitError = error;
		_iapStoreState = IapStoreState.nothing;
		_billingSupported = false;
		if ( _restorePurchasesAttempt ) {
			_restorePurchasesAttempt = false;
			UiManager.instance.ShowGenericDialog( "Restore Purchases Failed", "Restore Purchases failed: could not query the store. " + error, null, "OK", string.Empty );
		}

		// Retries happen immediately through QueryInventoryInternal. With counts 0 through 4 that
		// gives five retries after the first failure; on the sixth failure the fail callback
		// fires.
		if ( _queryInventoryRetries <= 4 ) {
			_queryInventoryRetries++;
			QueryInventoryInternal();
		} else {
			RunFailCb( error );
		}
	}

	private void QueryInventoryFailedEvent()
	{
		QueryInventoryFailedEvent( "Can't get list of Amazon items." );
	}

	/// <summary>
	/// Returns "???" when there is no price, for example before the first successful inventory
	/// query.
	/// </summary>
	public string GetPriceForSku( string sku ) {
		if( !string.IsNullOrEmpty( sku ) && _skuPrices != null && _skuPrices.ContainsKey( sku ) ) {
			return _skuPrices[ sku ];
		}
		return "???";
	}

	public float GetUsdPriceForSku( string sku )
	{
		// For an empty SKU it uploads an error and returns a fixed placeholder amount.
		if( string.IsNullOrEmpty( sku ) )
		{
			RemoteSaves.instance.UploadUserError( "MAT", string.Format( "GetUsdPriceForSku: sku is null or empty)", sku ), false );
			return 12.34f;
		}

		// Keeps the digits and turns each '_' into '.'; every other character is dropped. For
		// example, "hw.4_99" gives "4.99" and returns 4.99. A SKU like "coin_4_99" gives ".4.99",
		// which fails to parse and returns 0 after uploading an error.
		StringBuilder result = new StringBuilder();
		for( int i=0, len=sku.Length; i<len; i++ )
		{
			char c = sku[ i ];

			if( char.IsDigit( c ) )
			{
				result.Append( c );
			}
			else if( c == '_' )
			{
				result.Append( "." );
			}
		}
		string s = result.ToString();

		if( !string.IsNullOrEmpty( s ) )
		{
			float start = 0f;
			// Invariant culture is used so that '.' is the decimal separator whatever the device
			// locale.
			if( float.TryParse( s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out start ) )
			{
				return start;
			}
		}

		RemoteSaves.instance.UploadUserError( "IAP", string.Format( "GetUsdPriceForSku: missing sku: {0}",  sku ), false );
		return 0f;
	}

	//___________________________________________________________________________________________________________________________________

	public void PurchaseWithoutConsume( string sku )
	{
		// Only a fail callback is registered; it unregisters itself on the first failure.
		AddCallbacks( null, PurchaseWithoutConsumeFailCallback, null );
		Purchase( new PurchaseRequest( sku, TreasurePrizeType.None, 0 ), null );
		// This must come after Purchase, which clears _dontConsumeNext when it starts a new
		// purchase.
		_dontConsumeNext = true;
	}

	private void PurchaseWithoutConsumeFailCallback( string errorMsg )
	{
		RemoveCallbacks( null, PurchaseWithoutConsumeFailCallback, null );
		FC.Debug.Log( "IAPManager: PurchaseWithoutConsume error: " + errorMsg );
	}

	public void Purchase( IAPPackageData package, List<TrackingEvent> eventsToUploadOnReceiptVerification )
	{
		// Stamps each tracking event with the final coin amount and the VIP bonus before
		// forwarding the request with that amount.
		int vc = (int)package.FinalCoinAmount(Brain.instance._vipManagerModel);
		foreach (TrackingEvent te in eventsToUploadOnReceiptVerification)
		{
			te.coin_source = (ulong)vc;
			te.vip_bonus = (ulong)package.GetVipAddCoinAmount(Brain.instance._vipManagerModel);
		}

		Purchase( new PurchaseRequest( package.sku, TreasurePrizeType.None, vc ), eventsToUploadOnReceiptVerification );
	}

	//___________________________________________________________________________________________________________________________________
	public void Purchase( PurchaseRequest pr, List<TrackingEvent> eventsToUploadOnReceiptVerification )
	{
		string sku = pr._sku;
		FC.Debug.Log( "IAPManager: Purchase: " + sku);

		// The save's guid must exist because it is passed to the store with the purchase.
		if( DataPersister.instance == null || DataPersister.instance._data == null || string.IsNullOrEmpty( DataPersister.instance._data.guid ) )
		{
			FC.Debug.Log( "IAPManager: Purchase: guid is not set yet." );
			RunFailCb( "We're still setting up your game. Please try your purchase in a couple of minutes." );
			return;
		}

		// An owed SKU was already paid for, so the purchase is treated as a success; RunSuccessCb
		// records the SKU as owed again, which does nothing new.
		if( HasOwedSku( sku ) )
		{
			FC.Debug.Log("IAPManager: Purchase: already own sku. " + sku );
			// I've owed for this sku before and i'm retrying to get it, so upload the events too
			_eventsToUploadOnReceiptVerification = eventsToUploadOnReceiptVerification;
			// we crashed/died before we got our goodies. Just behave as if we can proceed
			RunSuccessCb( sku );
			return;
		}

		// A SKU that is still unconsumed is consumed instead of bought again, which reaches the
		// success path through ConsumePurchasedEventAndroid.
		if( HasUnconsumedSku( sku ) )
		{
			FC.Debug.Log( "IAPManager: Purchase: already own sku, but need to consume it. " + sku );
			// I've owed for this sku before and i'm retrying to get it, so upload the events too
			_eventsToUploadOnReceiptVerification = eventsToUploadOnReceiptVerification;
			ConsumeSku( sku );
			return;
		}

		_dontConsumeNext = false;

		if( UiManager.instance._getNewestSave ) {
			RunFailCb( "Error: you have a newer save available. Please return to the lobby." );
			return;
		}
		// While busy, the purchase is queued in the pending slot. The fail callback fires at once
		// unless the busy operation is only an inventory query, and even then the request is still
		// queued.
		if( _iapStoreState != IapStoreState.nothing ) {
			if ( _iapStoreState != IapStoreState.doingQueryInventory ) {
				RunFailCb( "Error: invalid state for purchase: " + _iapStoreState.ToString() );
			}
			_pendingIapCommand = IapStoreState.doingPurchase;
			_pendingIapSku = sku;
			_pendingTrackingEvents = eventsToUploadOnReceiptVerification;
			return;
		}

		// Without a successful inventory query the purchase fails, and a forced refresh is started
		// so a later attempt can succeed.
		if( !_billingSupported )
		{
			if( string.IsNullOrEmpty( _billingInitError ) ) {
				RunFailCb( "Error: Store initialization failed." );
			} else {
				RunFailCb( "Store error: " + _billingInitError );
			}

			// this corrects the followign situation: when the game first starts up, _billingSupported == false, but
			// we don't query inventory again to see if we're able to purchase or not.
			RefreshPurchaseData( null, true );
			return;
		}

		// The state is set before calling the plugin, so any request that comes in while the store
		// UI is open is queued.
		_iapStoreState = IapStoreState.doingPurchase;
		_purchaseSku = sku;
		_eventsToUploadOnReceiptVerification = eventsToUploadOnReceiptVerification;
		Brain.instance.RunIapStoreWaiter();
		SocialNetworkFacebook.SetPortraitEnabled();
		_currentIapCheck = new IapSignatureCheck();
		GoogleIAB.purchaseProduct( _purchaseSku, DataPersister.instance._data.guid );
	}

	//___________________________________________________________________________________________________________________________________

	public void ConsumeSku( string sku )
	{
		// A newer save blocks consuming as well as purchasing.
		if( UiManager.instance._getNewestSave ) {
			RunFailCb( "Error: you have a newer save available. Please return to the lobby." );
			return;
		}

		FC.Debug.Log( "IAPManager: ConsumeSku: " + sku);
		if( !_billingSupported )
		{
			if( string.IsNullOrEmpty( _billingInitError ) ) {
				RunFailCb( "Error: Store initialization failed." );
			} else {
				RunFailCb( "Store error: " + _billingInitError );
			}

			// this corrects the followign situation: when the game first starts up, _billingSupported == false, but
			// we don't query inventory again to see if we're able to purchase or not.
			RefreshPurchaseData( null, true );
			return;
		}

		// While busy, the consume is queued. It fails at once unless the busy operation is an
		// inventory query or a consume of the same SKU already in the pending slot.
		if( _iapStoreState != IapStoreState.nothing )
		{
			if ( _iapStoreState != IapStoreState.doingQueryInventory ) {
				if ( _iapStoreState != IapStoreState.doingConsume || _pendingIapSku != sku ) {
					RunFailCb( "Error: invalid state for consume: " + _iapStoreState.ToString() );
				}
			}

			_pendingIapCommand = IapStoreState.doingConsume;
			_pendingIapSku = sku;
			return;
		}

		_iapStoreState = IapStoreState.doingConsume;
		_purchaseSku = sku;
		Brain.instance.RunIapStoreWaiter();
		GoogleIAB.consumeProduct( sku );
	}

		
	//___________________________________________________________________________________________________________________________________

	private void PurchaseSucceededEvent( GooglePurchase purchase )
	{
		SocialNetworkFacebook.SetPortraitDisabled();
		// A missing product id marks the save with the shady flag and goes down the failure path
		// with response code 0.
		if( purchase == null || string.IsNullOrEmpty( purchase.productId ) ) {
			RemoteSaves.instance.UploadUserError( "IAP", "error: GooglePurchase or productId is null", false );
			DataPersister.instance._data.shady = true;

			PurchaseFailedEvent( "Store error. Please try again.", 0 );
			return;
		}

		// Success from the plugin only leads to the consume step; goods are granted after the
		// consume succeeds.
		PurchaseSucceededAndReceiptVerifiedEvent( new GenericStoreProduct(){ productId = purchase.productId } );
	}

	private void PurchaseCompleteAwaitingVerificationEvent( string purchaseData, string signature )
	{
		FC.Debug.Log( string.Format("Purchase complete. awaiting verification. json({0}) sig({1})", purchaseData, signature) );
		// The plugin can report completion without a purchase having started through Purchase, so
		// a check is created on demand.
		if( _currentIapCheck == null )
		{
			_currentIapCheck = new IapSignatureCheck();
		}
		if( _currentIapCheck.Verify( purchaseData, signature ) ) {
			_currentIapCheck = null;
		}
	}

	/// <summary>
	/// A receipt seen before sets the shady flag on the save and is rejected.
	/// </summary>
	public bool IsUniqueReceipt( string receipt ) {
		if( DataPersister.instance._data.iapReceipts.Contains( receipt ) ) {
			DataPersister.instance._data.shady = true;
			return false;
		}
		return true;
	}

	/// <summary>
	/// Stores up to 100 receipts, then overwrites slots in a ring. With 100 stored and iapRIdx at
	/// 205, slot 5 is replaced and the index becomes 206.
	/// </summary>
	public void AddReceipt( string receipt ) {
		List<string> receipts = DataPersister.instance._data.iapReceipts;
		if( receipts.Count < IAP_RECEIPT_LIST_SIZE ) {
			receipts.Add( receipt );
		} else {
			receipts[ DataPersister.instance._data.iapRIdx % IAP_RECEIPT_LIST_SIZE ] = receipt;
			DataPersister.instance._data.iapRIdx ++;
		}
	}

	private void PurchaseSucceededAndReceiptVerifiedEvent( GenericStoreProduct purchase )
	{
		FC.Debug.Log( "IAPManager: Purchase success. Now consuming product: " + purchase.productId );
		_purchaseError = null;

		// A no-consume purchase goes straight back to idle without firing the success callback.
		if( _dontConsumeNext )
		{
			_dontConsumeNext = false;
			_iapStoreState = IapStoreState.nothing;
		}
		else
		{
			// The state moves straight from purchase to consume with no idle gap, so queued
			// commands wait until the consume result arrives.
			_iapStoreState = IapStoreState.doingConsume;
			Brain.instance.RunIapStoreWaiter();
			GoogleIAB.consumeProduct( purchase.productId );
		}
	}

	/// <summary>
	/// Response code -1 marks a failure that comes with no plugin code.
	/// </summary>
	public void PurchaseFailedEvent( string error )
	{
		PurchaseFailedEvent( error, -1 );
	}

	public void PurchaseFailedEvent( string error, int responseCode ) {
		FC.Debug.Log( "IAPManager: PurchaseFailedEvent: " + responseCode + ", " + error);

		// this case: running on hacked google play client. avoid this by using RELEASE build
		if ( responseCode == -1002 || error.Contains( "-1002:Bad response received" ) ) {
			// For -1002 the current operation is copied into the pending slot and the method
			// returns without resetting state or firing callbacks. It replays from whichever later
			// callback path next reaches RunPendingIapCommand with the state idle.
			_pendingIapCommand = _iapStoreState;
			_pendingIapSku = _purchaseSku;
			_pendingTrackingEvents = _eventsToUploadOnReceiptVerification;
			return;
		}
		// "Item Already Owned": consume the item instead of failing
		if ( responseCode == 7 || error.Contains( "7:Item Already Owned" ) ) {
				// An already-owned item is queued for consume instead of failing. As with -1002,
				// the state is not reset here.
				_pendingIapCommand = IapStoreState.doingConsume;
				_pendingIapSku = _purchaseSku;
				// this is smart. wait for it to consume, then open up the store again. the server is shady.
				// let it resolve first, then let the player attempt afterwards.
				return;
		}

		// Failed tracking events are uploaded with mmpName cleared (see SendEvents) before the
		// fail callback fires, and that callback then replays any pending command.
		SendEvents( false, _eventsToUploadOnReceiptVerification );
		SocialNetworkFacebook.SetPortraitDisabled();
		_purchaseError = error;
		_iapStoreState = IapStoreState.nothing;
		RunFailCb( error );
	}

	public void OnResumePause()
	{
		// Hands a cancellation message to Brain's fail waiter; RunFailCb cancels that waiter when
		// a real result arrives first.
		Brain.instance.RunIapFailWaiter( "Purchase cancelled." );
	}

	/// <summary>
	/// Resets to idle and reports the given error through the fail path, the same way as a normal
	/// purchase failure.
	/// </summary>
	public void AfterFailWait( string error )
	{
		FC.Debug.Log( "IAPManager: PurchaseFailedEvent - AfterFailWait: " + error);
		SocialNetworkFacebook.SetPortraitDisabled();
		_purchaseError = error;
		_iapStoreState = IapStoreState.nothing;
		RunFailCb( error );
	}

	private void ConsumePurchasedEventAndroid( GooglePurchase purchase )
	{
		if( purchase == null || string.IsNullOrEmpty( purchase.productId ) ) {
			RemoteSaves.instance.UploadUserError( "IAP", "error: GooglePurchase or productId is null", false );
			DataPersister.instance._data.shady = true;

			PurchaseFailedEvent( "Store error. Please try again.", 0 );
			return;
		}

		// The SKU leaves the unconsumed set before the receipt checks, so a rejected receipt still
		// counts as consumed here.
		if( _unconsumedPurchases != null )
		{
			_unconsumedPurchases.Remove( purchase.productId );
		}

		if( !IsUniqueReceipt( purchase.orderId ) ) {
			PurchaseFailedEvent( "Not a unique receipt: purchase.orderId", 0 );
			DataPersister.instance._data.shady = true;
			return;
		}

		// With the shady flag set, goods are granted only through the check's success callback
		// after verification. Otherwise they are granted at once, and verification runs afterwards
		// without callbacks. In both cases the events go to the check and are then cleared.
		if( DataPersister.instance._data.shady ) {
			// verify receipt first
			FC.Debug.Log( "IAP: shady. verifying receipt first" );
			if( _currentIapCheck != null && _currentIapCheck.Verify( purchase, ReceiptVerified, PurchaseFailedEvent, _eventsToUploadOnReceiptVerification ) ) {
				_currentIapCheck = null;
			}
			_eventsToUploadOnReceiptVerification = null;
		} else {
			// consume receipt first
			FC.Debug.Log( "IAP: not shady. verifying receipt after" );
			ReceiptVerified( purchase );
			if( _currentIapCheck != null && _currentIapCheck.Verify( purchase, null, null, _eventsToUploadOnReceiptVerification ) ) {
				_currentIapCheck = null;
			}
			_eventsToUploadOnReceiptVerification = null;
		}
	}

	private void ReceiptVerified( GooglePurchase purchase )
	{
		ConsumePurchasedEvent( new GenericStoreProduct(){ productId = purchase.productId } );
	}

	/// <summary>
	/// Every successful consume ends here: the state goes back to idle, and RunSuccessCb records
	/// the SKU as owed and notifies listeners.
	/// </summary>
	private void ConsumePurchasedEvent( GenericStoreProduct purchase )
	{
		FC.Debug.Log( "IAPManager: Consume product success." );

		_iapStoreState = IapStoreState.nothing;
		RunSuccessCb( purchase.productId );
	}

	private void ConsumePurchasedFailEvent( string error )
	{
		_iapStoreState = IapStoreState.nothing;
		FC.Debug.Log( "IAPManager: ConsumePurchasedFailEvent: " + error );

		// For this plugin message, a fresh inventory query is started first while the state is
		// idle, and then a consume of the same SKU is queued. RunQueryInventoryCb drops that
		// consume if the query shows the SKU is no longer unconsumed.
		if( error.Contains( "you cannot consume a project that has not been purchased or if you have not first queried your inventory to retreive the purchases." ) )
		{
			// refresh purchases. when we're done, bam. try to consume again.
			QueryInventoryInternal();
			_pendingIapSku = _purchaseSku;
			_pendingIapCommand = IapStoreState.doingConsume;
		}
		else if ( string.IsNullOrEmpty( _purchaseError ) ) {
			RunFailCb( error );
		} else {
			RunFailCb( _purchaseError );
		}
	}

	//___________________________________________________________________________________________________________________________________

	private void RunPendingIapCommand()
	{
		// A queued command runs only when the state is idle; otherwise it stays queued and an
		// error is logged.
		if( _pendingIapCommand != IapStoreState.nothing )
		{
			if( _iapStoreState != IapStoreState.nothing ) {
				FC.Debug.LogError( "IAPManager: RunPendingIapCommand: (" + _pendingIapCommand + ") iap store state is still doing something: " + _iapStoreState );
				return;
			}

			FC.Debug.Log( "IAPManager: RunPendingIapCommand: running it. command(" + _pendingIapCommand + ")" );

			// The slot is copied and cleared before dispatching, so the dispatched call can queue
			// a new command without it being wiped. A replayed purchase is rebuilt with a coin
			// amount of 0.
			IapStoreState command = _pendingIapCommand;
			string pendingSku = _pendingIapSku;
			bool forceQueryInventory = _pendingIapForceQueryInventory;
			List<TrackingEvent> eventsToUploadOnReceiptVerification = _pendingTrackingEvents;
			_pendingIapCommand = IapStoreState.nothing;
			_pendingIapSku = null;
			_pendingIapForceQueryInventory = false;
			_pendingTrackingEvents = null;

			switch( command )
			{
				case IapStoreState.doingQueryInventory:
					RefreshPurchaseData( pendingSku, forceQueryInventory );
					break;
				case IapStoreState.doingPurchase:
					Purchase( new PurchaseRequest( pendingSku, TreasurePrizeType.None, 0 ), eventsToUploadOnReceiptVerification );
					break;
				case IapStoreState.doingConsume:
					ConsumeSku( pendingSku );
					break;
			}


			FC.Debug.Log( "IAPManager: RunPendingIapCommand: finished. command(" + command + ") newPendingCommand(" + _pendingIapCommand + ")" );
		}
	}

	//___________________________________________________________________________________________________________________________________

	public void ForcePurchaseError( string msg )
	{
		RunFailCb( msg );
	}

	/// <summary>
	/// Cancels all three waiters, then reports the failure and replays any pending command, even
	/// when no fail callback is registered.
	/// </summary>
	private void RunFailCb( string msg )
	{
		Brain.instance.CancelIapQueryInventoryWaiter();
		Brain.instance.CancelIapStoreWaiter();
		Brain.instance.CancelIapFailWaiter();
		if( _failCb != null ) 
		{
			// Null and user-cancel messages (including code -1005) become an empty string.
			if ( msg == null )
			{
				msg = string.Empty;
			}
			else if( msg.ToLower().Contains( "user cancelled" ) || msg.Contains("-1005") || msg.ToLower().Contains( "user cancelled" ) )
			{
				msg = string.Empty;
			}

			_failCb( msg );
		}

		RunPendingIapCommand();
	}

	private void RunSuccessCb( string sku )
	{
		Brain.instance.CancelIapQueryInventoryWaiter();
		Brain.instance.CancelIapStoreWaiter();
		Brain.instance.CancelIapFailWaiter();

		// The SKU is recorded as owed in the save before listeners run, so it survives a crash
		// until AddPurchasedSkuUnverified removes it.
		if( !string.IsNullOrEmpty( sku ) )
		{
			AddOwedSku( sku );
		}

		if( _successCb != null ) 
		{
			_successCb( sku );
		}

		RunPendingIapCommand();
	}

	/// <summary>
	/// Only the query waiter is cancelled here, because a store waiter may belong to a purchase
	/// still in progress.
	/// </summary>
	private void RunQueryInventoryCb()
	{
		Brain.instance.CancelIapQueryInventoryWaiter();
		if( _queryInventoryCb != null ) {
			_queryInventoryCb();
		}

		// i leave this here in case there's a case where you don't have more unconsumed purchases but you still need one consumed
		// i know that i've seend the case where you don't need any unconsumed purchases to check, but the user does have a consmed purchase. solved.
		if( _pendingIapCommand == IapStoreState.doingConsume && !HasUnconsumedSku( _pendingIapSku ) )
		{
			_pendingIapCommand = IapStoreState.nothing;
			_pendingIapSku = null;
		}

		RunPendingIapCommand();
	}

	/// <summary>
	/// Each delegate is removed before it is added, so registering the same callback twice does not
	/// make it fire twice.
	/// </summary>
	public void AddCallbacks( Action<string> purchaseSuccessCb, Action<string> purchaseFailCb, Action queryInventoryCb )
	{
		RemoveCallbacks( purchaseSuccessCb, purchaseFailCb, queryInventoryCb );
		if( purchaseSuccessCb != null ) {
			_successCb += purchaseSuccessCb;
		}
		if( purchaseFailCb != null ) {
			_failCb += purchaseFailCb;
		}
		if( queryInventoryCb != null ) {
			_queryInventoryCb += queryInventoryCb;
		}
	}

	public void RemoveCallbacks( Action<string> purchaseSuccessCb, Action<string> purchaseFailCb, Action queryInventoryCb )
	{
		if( purchaseSuccessCb != null ) {
			_successCb -= purchaseSuccessCb;
		}
		if( purchaseFailCb != null ) {
			_failCb -= purchaseFailCb;
		}
		if( queryInventoryCb != null ) {
			_queryInventoryCb -= queryInventoryCb;
		}
	}

	//___________________________________________________________________________________________________________________________________
	// owed or unconsumed purchases
	public string HasOwedOrUnconsumedSku()
	{
		// Order of preference: a non-promo unconsumed SKU, then a non-promo owed SKU, then the
		// last promo SKU seen, where an owed promo replaces an unconsumed one. Iteration order
		// inside each HashSet is not specified.
		string promoPurchase = null;
		// quick return if we have unpurchased items
		if( _unconsumedPurchases != null )
		{
			foreach( string sku in _unconsumedPurchases )
			{
				if ( sku.Contains( "promo" ) ) {
					promoPurchase = sku;
				} else {
					return sku;
				}
			}
		}

		if( DataPersister.instance != null && DataPersister.instance._data != null && DataPersister.instance._data.owedSkus != null )
		{
			foreach( string sku in DataPersister.instance._data.owedSkus )
			{
				if ( sku.Contains( "promo" ) ) {
					promoPurchase = sku;
				} else {
					return sku;
				}
			}
		}
		if ( !string.IsNullOrEmpty( promoPurchase ) ) {
			return promoPurchase;
		}

		return null;
	}

	public bool HasUnconsumedSku( string sku )
	{
		if( _unconsumedPurchases != null && _unconsumedPurchases.Contains( sku ) )
		{
			return true;
		}
		return false;
	}

	public bool HasOwedSku( string sku )
	{
		if( DataPersister.instance._data.owedSkus == null )
		{
			return false;
		}
		return DataPersister.instance._data.owedSkus.Contains( sku );
	}

	public void AddOwedSku( string sku )
	{
		if( DataPersister.instance._data.owedSkus == null )
		{
			DataPersister.instance._data.owedSkus = new HashSet<string>();
		}
		DataPersister.instance._data.owedSkus.Add( sku );
	}

	/// <summary>
	/// In this class this is called only from AddPurchasedSkuUnverified, which clears a SKU's owed
	/// state once it is granted.
	/// </summary>
	private void RemoveOwedSku( string sku )
	{
		if( DataPersister.instance._data.owedSkus == null )
		{
			DataPersister.instance._data.owedSkus = new HashSet<string>();
		}
		DataPersister.instance._data.owedSkus.Remove( sku );
	}

	public void AddPurchasedSkuUnverified( string sku )
	{
		RemoveOwedSku( sku );
		// Counts the purchase without a verified amount; the verified totals are updated
		// separately in AddPurchasedSkuVerified.
		DataPersister.instance._data.numPurchases++;
	}

	public void AddPurchasedSkuVerified( string sku, double USD, string orderIdOrToken )
	{
		FC.Debug.Log( string.Format( "IAPManager.AddPurchasedSkuVerified: sku({0}), usd({1})", sku, USD ) );
		Dictionary<string, int> purchasedSkus = DataPersister.instance._data.purchasedSkus;
		if( purchasedSkus == null )
		{
			purchasedSkus = new Dictionary<string, int>();
			DataPersister.instance._data.purchasedSkus = purchasedSkus;
		}
		// Keeps a per-SKU count, adds USD to the lifetime and daily totals, and resets the spin
		// counter kept since the last purchase.
		if( !purchasedSkus.ContainsKey( sku ) )
		{
			purchasedSkus.Add( sku, 1 );
		}
		else
		{
			purchasedSkus[ sku ] ++;
		}

		DataPersister.instance._data.lifetimeUsdSpendVerified += USD;
		DataPersister.instance._data.numPurchasesVerified ++;
		_USDSpendToday += (float)USD;

		if( DynamicTuningManager.instance != null )
		{
			DynamicTuningManager.instance._spinsSincePurchase = 0;
		}

		// Callbacks match by StartsWith. For example, with {coin_a:2, coin_b:1, promo_x:1} stored,
		// buying coin_b raises its count to 2, and _onCoinSkuBought receives 4. The promo callback
		// does not fire because the SKU does not start with "promo".
		FireOnSkuBoughtCallback( "coin", sku, _onCoinSkuBought, purchasedSkus );
		FireOnSkuBoughtCallback( "promo", sku, _onPromoSkuBought, purchasedSkus );
	}

	private void FireOnSkuBoughtCallback( string skuPrefixWeWant, string skuBought, Action<int> cb, Dictionary<string, int> dict )
	{
		if( cb != null && skuBought.StartsWith( skuPrefixWeWant ) )
		{
			cb( GetSkuPurchaseCountForSkuPrefix( skuPrefixWeWant, dict ) );
		}
	}

	private int GetSkuPurchaseCountForSkuPrefix( string skuPrefix, Dictionary<string, int> dict )
	{
		int count = 0;
		foreach( KeyValuePair<string, int> p in dict )
		{
			string key = p.Key;
			int val = p.Value;

			if( key.StartsWith( skuPrefix ) )
			{
				count += val;
			}
		}

		return count;
	}

	public void SendEvents( bool success, List<TrackingEvent> trackingEvents )
	{
		if( trackingEvents != null )
		{
			for (int i=0; i<trackingEvents.Count; i++)
			{
				TrackingEvent trackingEvent = trackingEvents[i];

				// Null entries are skipped, so a list with gaps still uploads the rest.
				if (trackingEvent == null)
					continue;

				if( success )
				{
					trackingEvent.success = true;
				}
				else
				{
					trackingEvent.success = false;
					// no one needs to know we failed.
					trackingEvent.mmpName = null;
				}
				TrackingEngine.UploadEvent( trackingEvent, true );
			}
		}
	}

	//___________________________________________________________________________________________________________________________________

	private void PDCVPurchase( IapSignatureCheck purchase, List<TrackingEvent> events )
	{
		// Builds a verification request from the check's fields, grants the goods, and then
		// completes the consume, which fires the success callback.
		IAPReceiptVerificationRequest rvr = new IAPReceiptVerificationRequest()
		{
			receipt = purchase.token,
			txId = purchase.orderId,
			sku = purchase.sku,
			json = purchase.json,
			signature = purchase.signature,
		};

		PDCVPurchase( rvr, events );
		ConsumePurchasedEvent( new GenericStoreProduct(){ productId = rvr.sku } );
	}

	//___________________________________________________________________________________________________________________________________
	public void PDCVFakePurchase( IAPPackageData package, List<TrackingEvent> events )
	{
		PDCVFakePurchase( package.sku, events );
	}

	/// <summary>
	/// Grants a SKU with no store transaction: the owed entry is removed, the purchase is counted,
	/// and the goods go through the same grant path as a verified purchase.
	/// </summary>
	public void PDCVFakePurchase( string sku, List<TrackingEvent> events )
	{
		FC.Debug.LogFormat( "PersistedDataChangeInfoPurchase: FakePurchase sku({0}), count of events {1}", sku, events.Count );
		IAPReceiptVerificationRequest rvr = new IAPReceiptVerificationRequest()
		{
			sku = sku,
		};

		AddPurchasedSkuUnverified( sku );
		PDCVPurchase( rvr, events );
	}

	private void PDCVPurchase( IAPReceiptVerificationRequest rvr, List<TrackingEvent> events )
	{
		DateTime time = ServerTimeManager.instance.GetServerTimeUtcNow( false );

		// An active promo with a non-empty id makes the promo's packages the source for the goods.
		IAPPackageData[] data = _packageData;

		// check for promo iap
		Promo promo = PromoWindow.instance._activePromo;
		bool isPromo =	promo != null && promo._id.IsNotEmpty();
		if (isPromo)
		{
			data = promo._iapPackageDatas;
		}

		PersistedDataChangeInfoPurchase.GiveGoodsForSku( rvr.sku, string.Empty, Brain.instance, time, data );

		// For each event whose mmpName is "IAP", the purchase is recorded as verified, with sub5
		// as the SKU, val as the USD amount and txt_val as the order id or token; the save is
		// written afterwards.
		events.Map( e => {
			// in LOBBY process events
			if (e.mmpName == "IAP")
			{
				AddPurchasedSkuVerified( e.sub5, e.val, e.txt_val );
			}
		});

		DataPersister.instance.SaveData( true );
	}


	private void OnPDCVSuccess( PersistedDataChangeInfoBase change, PersistedDataVerifyResponse response )
	{
		GenericKeyValueCollection info = response._additionalInfo;
		// A missing additional-info collection counts as not sandbox.
		bool isSandbox = info != null && info.GetBoolOrDefault( "PDCV_PURCHASE_SANDBOX", false );

		// case: purchase changes always go through this code. no other types.
		if( change.GetType() == typeof( PersistedDataChangeInfoPurchase ) )
		{
			// The change's user data is read as a JSON array of tracking events, each tagged with
			// the sandbox flag before upload.
			TrackingEvent[] collection = JsonReader.Deserialize<TrackingEvent[]>( change._userData );

			if( collection != null )
			{
				collection.Map( e => {
					e.dev = isSandbox;
					TrackingEngine.UploadEvent( e, true );
				});
			}
		}
	}
	//___________________________________________________________________________________________________________________________________

	private class GenericStoreProduct
	{
		public string productId;
		public string price;
		[NonSerialized] public GooglePurchase.GooglePurchaseState purchaseState;

	}

	/// <summary>
	/// The single store operation in progress. nothing is idle and is the only state in which a new
	/// operation may start; the pending slot reuses these values to name a queued command.
	/// </summary>
	private enum IapStoreState
	{
		nothing,
		doingPurchase,
		doingConsume,
		doingQueryInventory,
	}
}
