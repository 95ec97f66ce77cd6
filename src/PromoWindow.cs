/*
 * Polls a remote promo service on a timer, downloads each promo's asset bundle, instantiates the
 * Promo it holds, sorts promos into lists by action type, and decides which lobby pop-up or promo
 * to show. CheckForPromos throttles and starts CheckForPersonalPromosCor, which posts the saved
 * UserPromo, stores the server's copy when it is flagged modified, and passes the active promo ids
 * to GetAndSetPromos. That coroutine stamps start times on the saved timers, decrypts each
 * returned response and asks DownloadManager for its bundle. OnPromoDownloaded then loads the
 * bundle, and OnBundleLoaded instantiates it through AddPromo, matching it to its response by
 * filename in _downloadedPromos and recording it in _loadedPromos. Both network coroutines retry
 * after a random 30–60 second wait on failure, and the static instance set in Awake lets static
 * helpers and callbacks reach this window.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using JsonFx.Json;
using UnityEngine;

public class PromoWindow : FullScreenWindow
{
	/// <summary>
	/// 900 seconds; CheckForPromos sets _nextCheckTime to Time.time plus this, so a check at t=100
	/// blocks unforced calls until t=1000.
	/// </summary>
	public const float PromoCheckInterval = 15f * 60f;
	public const bool PromosOn = true;


	/// <summary>
	/// Every promo instantiated from a bundle lands here; CyclePromos, CycleLobbyPromoButton and
	/// TryShowingLobbyPopUps all walk this list.
	/// </summary>
	private List<Promo> _promos = new List<Promo>();
	/// <summary>
	/// Filled by ProcessNewPromo with ChangeSlotTuning promos whose theme is already unlocked.
	/// </summary>
	private List<Promo> _dynamicTuningPromos = new List<Promo>();
	/// <summary>
	/// ThemeUnlock promos for themes not yet unlocked; IsThemeUnlocked searches this list.
	/// </summary>
	private List<Promo> _machineUnlockPromos = new List<Promo>();
	private List<Promo> _tournamentUnlockPromos = new List<Promo>();
	private List<Promo> _machineBonusPromos = new List<Promo>();
	private List<string> _processedPromoIds = new List<string>();

	/// <summary>
	/// Pairs each pending bundle download with its decrypted response; OnBundleLoaded looks entries
	/// up by filename, not by request identity.
	/// </summary>
	public Dictionary<DownloadRequest, PersonalPromoResponse> _downloadedPromos = new Dictionary<DownloadRequest, PersonalPromoResponse>();
	/// <summary>
	/// Keyed by promo GUID; GetAndSetPromos skips a download when the same GUID is already loaded
	/// from the same URL.
	/// </summary>
	public Dictionary<string, Promo> _loadedPromos = new Dictionary<string, Promo>();

	public Material _bgMat;
	public Material _buttonMat;

	public Promo _activePromo;
	public Promo _activeLobbyButtonPromo;
	public Promo _activeDynamicTuningPromo;

	public float _timeBetweenPromos = 5f;

	public Transform _promoColumnParent;

	public bool ProcessPromos = true;

	public Transform _bg;
	public Transform _closeButton;
	public GameObject _buyButton;
	public Transform _timerParent;
	/// <summary>
	/// Transparent black acts as the "not captured yet" marker that BeforeShow tests.
	/// </summary>
	private Color _originalPromoPriceColor = new Color(0f,0f,0f,0f);
	public tk2dTextMesh _coinAmount;
	public tk2dTextMesh _expiresH;
	public tk2dTextMesh _expiresM;
	public tk2dTextMesh _expiresS;
	public tk2dTextMesh _expiresTitle;
	public tk2dTextMesh _oldPrice;
	public RageSpline _oldPriceSlash;
	public tk2dTextMesh _newPrice;
	public TripleTextBox _error;

	/// <summary>
	/// Absolute Time.time in seconds; 0 lets the next CheckForPromos call run at once.
	/// </summary>
	public float _nextCheckTime = 0f;

	private bool _isPurchasing = false;

	public float _viewTime = 0f;

	public bool ForceNewUserPromo = false;

	PromoWindowCloseStatus _closeStatus = PromoWindowCloseStatus.closed;

	bool _newCoinStoreSet = false;

	// globally useful promo things
	public static Promo _bonusExperiencePromo = null;
	private Promo _skuRequiredPromo = null;
	/// <summary>
	/// Handed out by GetProgressiveSalePromo only while its time window is valid.
	/// </summary>
	private Promo _progressiveSalePromo = null;


	public GameObject[] _promoSaleGameObjects;
	public GameObject[] _promoTimerGameObjects;

	System.Action _noPurchaseCloseCb = null;

	/// <summary>
	/// Set in Awake; static debug helpers and OnBundleLoaded go through it.
	/// </summary>
	public static PromoWindow instance;

	// iteration ints
	public int _currentPromoIndex = 0;
	/// <summary>
	/// Kept within 0..Count-1 by the modulo and clamp in CycleLobbyPromoButton.
	/// </summary>
	public int _currentLobbyButtonPromoIndex =  0;

	bool _definitelyShow = false;
	Vector3 _originalPromoAnchorPos = Vector3.zero;
	Vector3 _originalPromoCounterLocalPos = Vector3.zero;
	Color _originalPromoCounterColor = Color.white;
	/// <summary>
	/// Zero scale means the lobby counter layout has not been captured; SetLobbyButtonToPromo
	/// captures it once.
	/// </summary>
	Vector3 _originalPromoCounterScale = Vector3.zero;

	public bool _readyForBonusWheel = false;

	Color _originalPromoPriceColor2 = Color.white;
	float _originalPromoPriceScale = 1.0f;
	Color _originalPromoTimerColor = Color.white;
	float _originalPromoTimerScale = 1.0f;

	static Promo _promoToUse = null;

	public static Promo GetBonusExperiencePromo() { return _bonusExperiencePromo; }

	/// <summary>
	/// Resetting _nextCheckTime here makes the first CheckForPromos call proceed without force.
	/// </summary>
	public override void Awake()
	{
		base.Awake ();

		_noPurchaseCloseCb = null;

		instance = this;
		_nextCheckTime = 0f;
	}

	// Use this for initialization
	public override void Start ()
	{
		base.Start ();
		DoneLoading ();
		return;
	}
		

	public void DownloadAssetBundlesTest(){
		return;
	}

	/// <summary>
	/// The bundle must hold at least one asset; only the first asset name is loaded, and that
	/// prefab must carry a Promo component. The promo is initialised and added to _promos before
	/// its _id is assigned.
	/// </summary>
	public Promo AddPromo( AssetBundle bundle, string PromoID = "") {
		ZENLANIX.Debug.Log ((object)bundle);
		ZENLANIX.Debug.Log (bundle.GetAllAssetNames () [0]);
		GameObject obj = Instantiate (bundle.LoadAsset (bundle.GetAllAssetNames () [0]) as GameObject) as GameObject;
		obj.transform.localScale = Vector3.one;
		Promo p = obj.GetComponent<Promo> ();
		p.InitializePromo (false);
		AddPromo (_promos, p);
		p._id = PromoID;
		return p;
	}

	/// <summary>
	/// Tuning data arrival only requests a check; the interval throttle still applies.
	/// </summary>
	void GotTuningData( TuningData data){
		CheckForPromos ();
	}

	/// <summary>
	/// Restarts both cycle indices at 0 and drops the static bonus promo; _loadedPromos and
	/// _downloadedPromos are left as they are.
	/// </summary>
	private void ClearAllPromos(){
		_promos.Clear ();
		_processedPromoIds.Clear ();
		_dynamicTuningPromos.Clear ();
		_machineUnlockPromos.Clear ();
		// drop bonus exp stuff
		_bonusExperiencePromo = null;
		_skuRequiredPromo = null;
		_progressiveSalePromo = null;

		_tournamentUnlockPromos.Clear ();
		_machineBonusPromos.Clear ();
		_currentLobbyButtonPromoIndex = 0;
		_currentPromoIndex = 0;
	}


	void  OnDestroy( ){
		// New delegates built from the same instance methods compare equal to the registered ones,
		// so removal still matches them.
		IAPManager.instance.RemoveCallbacks( new Action<string>( PurchaseSuccess ), new Action<string>( PurchaseFailed ), new Action( IapInventoryQueried ) );
		if( _bgMat != null ){
			// Any exception from destroying the material is swallowed so teardown continues.
			try{
				Destroy( _bgMat );
				_bgMat = null;
			}
			catch( Exception e ){

			}
		}
	}

	void UpdateTimer(){
	}

	/// <summary>
	/// force skips the interval test; the coroutine runs on Brain's component, so deactivating this
	/// window does not stop it.
	/// </summary>
	public void CheckForPromos(bool force=false) {
		if (Time.time >= _nextCheckTime || force) {
			ZENLANIX.Debug.Log ("Starting check for promos");
			_nextCheckTime = Time.time + PromoCheckInterval;
			Brain.instance.StartCoroutine (CheckForPersonalPromosCor ()); 
		}
	}

	IEnumerator CheckForPersonalPromosCor(){
		// Polls once per frame until the window is ready, save data is loaded and a guid exists,
		// since the post sends that save state.
		while (!_ready || !DataPersister.instance._loadedData || String.IsNullOrEmpty(DataPersister.instance._data.guid)) {
			ZENLANIX.Debug.Log("Not ready for grabbing promos");
			yield return 1;
		}

		// In the first second of play, waits one more frame before posting.
		if (Time.time < 1f) {
			yield return 1;
		}



		ZENLANIX.Debug.Log("Grabbing promos");

		// Replaces the saved promo state with an empty one so the server sees a fresh user.
		if( ForceNewUserPromo ){
			DataPersister.instance._data.promo = new UserPromo();
		}

		UserPromo oldUserPromo = DataPersister.instance._data.promo;

		if( oldUserPromo == null ){
			ZENLANIX.Debug.Log("No user promo found, creating new one");
			oldUserPromo = new UserPromo();
			DataPersister.instance._data.promo = oldUserPromo;
		}
		

		PostData pd = new PostData();
		pd.json = JsonWriter.Serialize (oldUserPromo);
		// Local offset from UTC in whole hours; the int cast truncates toward zero, so UTC-5:30
		// gives -5.5 and then -5.
		pd.snType = (int)(DateTime.Now.Subtract (DateTime.UtcNow).TotalHours);

		string url = string.Format ("{0}/{1}", RemoteSaves.PROMO_URL, "UpdatePromos" );

		FCWWW www = new FCWWW();
		FCWWW.FCWWWResult post = new FCWWW.FCWWWResult();

		yield return Brain.instance.StartCoroutine( www.Post( post, url, pd.HashMessageAndGetForm(), null, 10f, 60f ) );

		string errorMsg = string.Empty;
		bool success = false;

		// "0" means no promos and counts as success with no retry; "-1", an empty body or a
		// transport error leads to a retry; any other body is parsed as a UserPromo.
		if (!string.IsNullOrEmpty (post.error)) {
			errorMsg = post.error;
		} else if (string.IsNullOrEmpty (post.www.text)) {
			errorMsg = "empty result";
		} else if (post.www.text == "0") {
			ZENLANIX.Debug.LogWarning("CheckForPromos: got 0 response code. no promos");
			success = true;
		} else if (post.www.text == "-1") {
			errorMsg = "CheckForPromos: got -1 response code. error! gonna retry.";
		} else {
			// Parsing waits for tuning data, polling once per frame.
			if( TuningDataManager.instance._tuningDataDownloaded == false ){
				ZENLANIX.Debug.LogWarning( "Waiting for the tuning data to download before we process promos!" );
				while( TuningDataManager.instance._tuningDataDownloaded == false ){
					yield return 1;
				}
			}
			try{
				UserPromo returnedPromos = HelperMethods.ParseJson<UserPromo>( post.www.text );

				ZENLANIX.Debug.Log(string.Format("Received new UserPromo class from server with json {0}", post.www.text));
				ZENLANIX.Debug.Log(returnedPromos._modified);

				// The server copy replaces the save only when flagged modified; the flag is
				// cleared first so the stored copy goes back unflagged next time.
				if( returnedPromos._modified == true ){
					returnedPromos._modified = false;
					DataPersister.instance._data.promo = returnedPromos;
				}

				ZENLANIX.Debug.Log ("Promos: got promos. Active Promo Count(" + returnedPromos._activePromos.Count + ")");

					
				if( returnedPromos._activePromos.Count == 0 ){
					ZENLANIX.Debug.LogWarning("No active promos to display");
					// This is an absolute time, so once play has passed 30 seconds the next
					// unforced CheckForPromos call runs immediately instead of waiting 15 minutes.
					_nextCheckTime = 30f;
				}

				List<string> promoIdsToRequest = new List<string>();

				foreach( PromoTimer promo in returnedPromos._activePromos ){

					ZENLANIX.Debug.LogWarning(string.Format("Promo GUID: {0} ActiveTime: {1} InactiveTime: {2} ", promo._promoProxyGuid, promo._startTime, promo._inactiveStartTime));
					promoIdsToRequest.Add(promo._promoProxyGuid);

				}

				
				if( returnedPromos._activePromos.Count > 0 ){
					PromoRequest request = new PromoRequest();
					request._promoIds = promoIdsToRequest;

					// The window is activated because GetAndSetPromos runs as a coroutine on this
					// component.
					gameObject.SetActive(true);
					StartCoroutine(GetAndSetPromos(request));
				}

				success = true;
			}
			catch( Exception e ){
				// The raw body is appended so the error log shows what failed to parse.
				errorMsg = e.ToString() + "\n\n" + post.www.text;
				success = false;
			}
		}
		// On failure a fresh coroutine is started on Brain after 30–60 seconds; this retry path
		// does not consult _nextCheckTime.
		if( !success ){
			ZENLANIX.Debug.LogError( "CheckForPersonalPromos error from " + RemoteSaves.PROMO_URL + "/ : " + errorMsg );
			ZENLANIX.Debug.LogError( "CheckForPersonalPromos error from " + post.www.url + "/ : " + errorMsg );
			if (post != null && post.www != null && !String.IsNullOrEmpty (post.www.text) ) {
				ZENLANIX.Debug.LogError( "CheckForPersonalPromos error with text " + post.www.text);
			}
			yield return new WaitForSeconds (UnityEngine.Random.Range (30f,60f));
			Brain.instance.StartCoroutine (CheckForPersonalPromosCor ());
		}
	}

	/// <summary>
	/// Asks for the full promos behind the requested ids; a failed or empty reply resends the same
	/// request after 30–60 seconds and ends this run.
	/// </summary>
	IEnumerator GetAndSetPromos( PromoRequest request ){

		PostData pd = new PostData();
		pd.json = JsonWriter.Serialize (request);
		pd.snType = (int)(DateTime.Now.Subtract (DateTime.UtcNow).TotalHours);

		string url = string.Format ("{0}/{1}", RemoteSaves.PROMO_URL, "GetPromosWithID" );
		ZENLANIX.Debug.Log ("Getting promos: " + url);
		FCWWW www = new FCWWW();
		FCWWW.FCWWWResult post = new FCWWW.FCWWWResult();

		yield return Brain.instance.StartCoroutine( www.Post( post, url, pd.HashMessageAndGetForm(), null, 10f, 60f ) );

		if( !string.IsNullOrEmpty( post.error ) || post.www == null || string.IsNullOrEmpty( post.www.text ) ){
			ZENLANIX.Debug.LogError( "GetAndSetPromos error from " + url + " : " + ( string.IsNullOrEmpty( post.error ) ? "empty result" : post.error ) );
			yield return new WaitForSeconds (UnityEngine.Random.Range (30f,60f));
			Brain.instance.StartCoroutine( GetAndSetPromos( request ) );
			yield break;
		}

		// Timers are stamped before the body is parsed, so a promo's clock starts even if
		// decryption later throws; ids without a saved timer are skipped.
		foreach( string promoId in request._promoIds ){

			PromoTimer promoTimer = DataPersister.instance._data.promo._activePromos.FirstOrDefault( x=> x._promoProxyGuid == promoId );

			if (promoTimer == null) {
				continue;
			}

			// A start of 0 or -1, or a timer not yet started, gets the current UTC ticks; a
			// running timer keeps its start.
			if( promoTimer._startTime == 0 || promoTimer._startTime == -1 || !promoTimer._started ){
				ZENLANIX.Debug.Log(String.Format("Setting promo {0} start time to {1}", promoId, DateTime.UtcNow.Ticks));
				promoTimer._startTime = DateTime.UtcNow.Ticks;
			}

			promoTimer._started = true;
		}

		try{
			// Cleared per response, so only downloads started from this response can be matched in
			// OnBundleLoaded.
			_downloadedPromos.Clear( );

			// The body is a JSON array of strings, each an encrypted PersonalPromoResponse.
			string[] sProm = JsonReader.Deserialize<string[]>( post.www.text );

			ZENLANIX.Debug.Log ("Promos: got promos. count(" + sProm.Length + ")");

			if (sProm.Length == 0) {
				// An empty list lets the next CheckForPromos call run at once.
				_nextCheckTime = 0f;
			}

			foreach (var prom in sProm) {
				PersonalPromoResponse promo = EncryptedMessage.DecryptMessage<PersonalPromoResponse>(prom, false);
				ZENLANIX.Debug.Log ("New Promo: " + promo.id + "  URL " + promo.URL);
				if (ProcessPromos) {
					// A GUID already loaded from a different URL is downloaded again, and
					// OnBundleLoaded then replaces the old promo.
					if( _loadedPromos.ContainsKey( promo.GUID ) ){
						Promo loadedPromo = _loadedPromos[promo.GUID];
						if (loadedPromo._response.URL == promo.URL) {
							continue;
						}
					}
					DownloadRequestCallbackGroup requestCallbacks = new DownloadRequestCallbackGroup();
					requestCallbacks._successCb = OnPromoDownloaded;
					requestCallbacks._assetBundleLoadedCb = OnBundleLoaded;
					DownloadRequest downloadRequest = DownloadManager.instance.DownloadPromo(promo.URL, DownloadRequestSource.Promo, requestCallbacks, 0);
					// If DownloadManager hands back a request already used as a key, its response
					// is overwritten instead of Add throwing.
					if( _downloadedPromos.ContainsKey( downloadRequest ) ){
						_downloadedPromos[downloadRequest] = promo;
					}else{
						_downloadedPromos.Add( downloadRequest, promo );
					}
				}
			}
		}catch{
			throw;
		}
	}

	/// <summary>
	/// Download success callback; it starts the bundle load, and OnBundleLoaded follows through the
	/// group's bundle-loaded callback.
	/// </summary>
	public bool OnPromoDownloaded( DownloadRequest request ){
		ZENLANIX.Debug.Log ("Attempted to downloaded promo " + request + " with path " + request._path );

		request.LoadAssetBundle( DownloadRequestSource.Promo );

		return true;
	}

	public void OnBundleLoaded( DownloadRequest request ){

		// With no match FirstOrDefault yields a default pair whose key and value are null.
		KeyValuePair<DownloadRequest, PersonalPromoResponse> pair = _downloadedPromos.FirstOrDefault(x => request._filename == x.Key._filename);

		string promosID = string.Empty;

		// When no match is found the promo is still instantiated and stored, but its _response
		// stays null.
		if ( pair.Equals(new KeyValuePair<DownloadRequest, PersonalPromoResponse>()) ) {

			ZENLANIX.Debug.LogWarning( "Cant find downloadrequest with valid filename for " + request._filename );

		} else {

			promosID = pair.Value.GUID;

		}

		Promo promo = instance.AddPromo( request._assetBundle, promosID );

		promo._timer = DataPersister.instance._data.promo._activePromos.FirstOrDefault( x => x._promoProxyGuid == promosID );

		promo._response = pair.Value;

		// The previous promo under the same id is destroyed first, since Dictionary.Add throws on
		// a duplicate key.
		if (_loadedPromos.ContainsKey (promosID)) {
			_loadedPromos [promosID].DestroyPromo ();
		}

		_loadedPromos.Add (promosID, promo);

		// Unload(false) frees the bundle's data but keeps the objects already instantiated from
		// it.
		request._assetBundle.Unload (false);
	}

	/// <summary>
	/// Applies each entry of _promoActions in order; inside the switch both continue and break lead
	/// to the next action.
	/// </summary>
	public void ProcessNewPromo( Promo promo ){
		for (int actionType = 0; actionType < promo._promoActions.Length; actionType++) {
			switch(promo._promoActions[actionType])
			{
				case PromoActionType.BonusXp:
					// With several BonusXp promos, the last one processed wins.
					_bonusExperiencePromo = promo;
					continue;

				case PromoActionType.ThemeUnlock:
					// A theme the player already owns needs no unlock, so the promo is not listed.
					if( DataPersister.instance._data.unlockedMachines.Contains( promo._validTheme ) ){
					} else {
						AddPromo( _machineUnlockPromos, promo );

						if (UILobby.instance != null) {
							UILobby.instance.SetThemeUnlockPromo ();
						}


						continue;
					}
					break;

				case PromoActionType.ChangeSlotTuning:
					if (promo._newTuningConfig != null &&
						DataPersister.instance._data.unlockedMachines.Contains (promo._validTheme)) {

						_dynamicTuningPromos.Add (promo);
					}

					continue;

				case PromoActionType.NewCoinStore:
					if (promo._newCoinStorePrefab != null) {
						// Swaps the coin store prefab the UI manager uses; ProcessDeletedPromo
						// does not restore it.
						UiManager.instance._coinStore = promo._newCoinStorePrefab;
					}
					continue;

				default:
					continue;
			}
		}
	}

	/// <summary>
	/// Undoes ProcessNewPromo's list entries; BonusXp and NewCoinStore are not reverted, so
	/// _bonusExperiencePromo and the coin store prefab keep their values.
	/// </summary>
	public void ProcessDeletedPromo( Promo promo ){
		for (int actionType = 0; actionType < promo._promoActions.Length; actionType++) {
			switch(promo._promoActions[actionType]){
				case PromoActionType.BonusXp:
					continue;

				case PromoActionType.ThemeUnlock:
					RemovePromo( _machineUnlockPromos, promo );

					if (UILobby.instance != null) {
						UILobby.instance.SetThemeUnlockPromo ();
					}


					continue;

				case PromoActionType.ChangeSlotTuning:
					if (promo._newTuningConfig != null &&
						DataPersister.instance._data.unlockedMachines.Contains (promo._validTheme))
					{
						// Uses the same test as adding, so a promo added while this test held is
						// only removed if it still holds.
						RemovePromo( _dynamicTuningPromos, promo );
					}
					continue;

				case PromoActionType.NewCoinStore:
					continue;

				default:
					continue;
			}
		}

		//remove from loaded assets (if loaded) but dont destroy since it could be the active promo
		if (_loadedPromos.ContainsKey (promo._id)) {
			// Removed without DestroyPromo, unlike the replacement path in OnBundleLoaded.
			_loadedPromos.Remove (promo._id);
		}
				

		RemovePromo( _promos, promo );
	}

	//Debug Method for Adding a day to active promos
	public static void AddDayActivePromos(){
		
		ZENLANIX.Debug.Log("Adding a day to all current promos");
		
		foreach( PromoTimer promoTimer in DataPersister.instance._data.promo._activePromos){
			ZENLANIX.Debug.Log("Adding day to " + promoTimer._promoProxyGuid);
			// Start times are DateTime ticks; moving a start back 24 hours makes the promo look a
			// day older.
			DateTime dt = new DateTime( promoTimer._startTime );
			dt = dt.Subtract(new TimeSpan(24,0,0));
			promoTimer._startTime = dt.Ticks;
		}
		
	}


	//Debug Command for listing current promos
	public static void ListPromos(){
		ZENLANIX.Debug.Log (JsonWriter.Serialize(DataPersister.instance._data.promo));
	}

	//Debug Method for Taking a day off of the inactive start time
	public static void TakeDayInactivePromos(){
		
		ZENLANIX.Debug.Log("Removing a day from inactive promos");
		
		foreach( PromoTimer promoTimer in DataPersister.instance._data.promo._inactivePromos){
			// Moving the inactive start back 24 hours makes the promo appear inactive for a day
			// longer.
			DateTime dt = new DateTime( promoTimer._inactiveStartTime );
			dt = dt.Subtract(new TimeSpan(24,0,0));
			promoTimer._inactiveStartTime = dt.Ticks;
		}
		
	}
	

	//Debug Method for Resetting promos
	public static void ResetPromos(){
		
		ZENLANIX.Debug.Log("Removing all active and inactive promos");
		// The next check then sends an empty promo state to the server.
		DataPersister.instance._data.promo = new UserPromo();

		//Clean up our promo folder to free asset bundles
		DownloadManager.instance.DeletePromoFolder ();
	}

	//Debug Method for Checking promos
	public static void RefreshPromos(){
		
		ZENLANIX.Debug.Log("Grabbing new promos from the server with our current promo save");
		// force bypasses the 15-minute throttle.
		instance.CheckForPromos ( true );

	}


	void AddPromo( List<Promo> promoList, Promo promo ){
		promoList.Add (promo);
	}

	void RemovePromo( List<Promo> promoList, Promo promo ){
		promoList.Remove ( promo );
	}

	/// <summary>
	/// Lets other code make the next unforced CheckForPromos call run immediately.
	/// </summary>
	public static void ResetCheckTime(){
		if (PromoWindow.instance != null) {
			PromoWindow.instance._nextCheckTime = 0f;
		}
	}

	public Promo GetCoinStorePromo(){
		// First promo in _promos carrying a NewCoinStore action, or null.
		return _promos.FirstOrDefault ( p => p.ContainsPromoType( PromoActionType.NewCoinStore ) );
	}

	public List<IAPReplacementData> GetSalePackageData(){
		return null;
	}

	/// <summary>
	/// Only the first promo with a matching theme decides the result; with [A(theme x, expired),
	/// B(theme x, valid)] this returns false.
	/// </summary>
	public bool ContainsValidPromoWithTheme( List<Promo> list, string themeId ){
		if (list == null || list.Count == 0) {
			return false;
		}
		for (var i = 0; i < list.Count; i++) {
			if (list [i]._validTheme == themeId) {
				return list [i].IsValidTime ();
			}
		}
			
		return false;
	}

	public bool IsThemeUnlocked( string themeId ){
		return ContainsValidPromoWithTheme (_machineUnlockPromos, themeId);
	}

	public bool IsTournamentUnlocked( string themeId ){
		return ContainsValidPromoWithTheme (_tournamentUnlockPromos, themeId);
	}

	public Promo GetProgressiveSalePromo( ) {
		// An expired progressive sale promo is reported as none, though the field keeps it.
		if (_progressiveSalePromo != null &&
			_progressiveSalePromo.IsValidTime ()) {
			return _progressiveSalePromo;
		}
		return null;
	}

	public void PotentiallyUpdateSlotMachineConfig( SlotMachineSpinResolverModel spinResolver, string themeId ){
		if (!SlotMachine.instance._themeConfig._useSlotDesignerTuning) {
			return;
		}
	}

	public void InitializePromos() {
		// Re-initialises every loaded promo with false; InitializeLobbyPromos and ResetPromoShows
		// run the same loop.
		for (int i = 0, count = _promos.Count; i < count; i++) {
			Promo promo = _promos[i];
			promo.InitializePromo(false);
		}
	}

	public void InitializeLobbyPromos() {
		for (int i = 0, count = _promos.Count; i < count; i++) {
			Promo promo = _promos[i];
			promo.InitializePromo(false);
		}
	}

	public void ResetPromoShows() {
		PersistedDataLog log = DataPersister.instance._log;
		
		for (int i = 0, count = _promos.Count; i < count; i++) {
			Promo promo = _promos[i];
			promo.InitializePromo(false);
		}
	}

	/// <summary>
	/// Round-robin search from _currentPromoIndex; with 3 promos and index 2 it tests promos 2, 0,
	/// 1, and a pick at i=3 sets the index to 4, which maps to promo 1 next time. An empty list
	/// runs no iterations, so the modulo never divides by zero.
	/// </summary>
	public void CyclePromos() {
		ZENLANIX.Debug.Log ("CyclePromos: " + _promos.Count + ", " + _currentPromoIndex);
		if( _shown ){
			ZENLANIX.Debug.Log("CyclePromos: Returning because promo is already shown!");
			return;
		}
		for (int i= _currentPromoIndex, count = (_currentPromoIndex + _promos.Count); i < count; ++i) {
			Promo promo = _promos[i % _promos.Count];
			// Passing the candidate as override keeps ShouldShowPromo from calling back into
			// CyclePromos.
			if ( !ShouldShowPromo(false, true, promo) ) {
				continue;
			}
			_currentPromoIndex = i + 1;
			ZENLANIX.Debug.Log("CyclePromos: new promo = " + promo);
			_activePromo = promo;
			if (ShouldShowPromo ()) {
				ZENLANIX.Debug.Log ("CyclePromos: ShouldShowPromo = true, trying to show now");	
				TryShowingLobbyPopUps();
			} else {
				ZENLANIX.Debug.Log ("CyclePromos: ShouldShowPromo = false");	
				ShouldShowPromo(true, false);
			}
			break;
		}
	}
	
	/// <summary>
	/// Each pass visits every promo and stops when the index wraps to where it began, so the index
	/// ends unchanged and the lobby promo button is hidden.
	/// </summary>
	public void CycleLobbyPromoButton() {
		if (_promos == null || _promos.Count == 0) {
			return;
		}
		int tmpIdx = _currentLobbyButtonPromoIndex;
		while(true){
			if (_currentLobbyButtonPromoIndex >= _promos.Count) {
				ZENLANIX.Debug.LogWarning ("Exceeded promo bounds in CycleLobbyPromoButton! " + _currentLobbyButtonPromoIndex.ToString() + " " + _promos.Count.ToString());
				// Clamps after the list shrinks, e.g. index 5 with 3 promos becomes 2.
				_currentLobbyButtonPromoIndex = _promos.Count - 1;
				tmpIdx = _currentLobbyButtonPromoIndex;
			}
			Promo promo = _promos[_currentLobbyButtonPromoIndex];
			_currentLobbyButtonPromoIndex = (_currentLobbyButtonPromoIndex + 1) % _promos.Count;
			
			if (_currentLobbyButtonPromoIndex == tmpIdx) {
				// This local shadows the static instance field.
				LobbyBottomBarUnified instance = LobbyBottomBarUnified.instance;
				if (instance != null && instance._promo != null) {
					instance._promo.gameObject.SetActive(false);
				}
				break;
			}
		}
	}

	public int GetCoinRewardFromPromo( Promo promo ){
		return -1;
	}


	/// <summary>
	/// Only opens the coin store of the first NewCoinStore promo; the callback argument is not
	/// stored.
	/// </summary>
	public bool ShowCoinStoreBundlePromo(System.Action noPurchaseCloseCb = null) {
		Promo promo = GetCoinStorePromo ();
		if (promo != null) {
			promo.CreateCoinStore ();
			return true;
		}
		return false;
	}

	public void ClearPromo() {
		_activePromo = null;
	}
	
	/// <summary>
	/// Logs and returns false in both branches; pk only appears in the logs.
	/// </summary>
	public bool ShowDynamicTuningPromo( string pk, bool showImmediately = false ) {
		if( _dynamicTuningPromos == null || _dynamicTuningPromos.Count == 0 ) {
			ZENLANIX.Debug.LogWarning("Dynamic Tuning promo not found! PK: " + pk );
			return false;
		}
		
		ZENLANIX.Debug.LogWarning( "Did not find dynamic tuning promo with PK: " + pk );
		return false;
	}
	
	void DownloadFinishedCallback() {
		// Unity's overloaded == treats a destroyed component as null.
		if (this == null || _activePromo == null) {	
			return;
		}
	}
	void IapInventoryQueried(){
	}

	private void PurchaseSuccess( string sku ){
	}

	/// <summary>
	/// Clearing _isPurchasing stops Advance from reporting a purchase in progress.
	/// </summary>
	private void PurchaseFailed( string error ){
		_closeStatus = PromoWindowCloseStatus.triedToPurchase;
		_error.Text = error;
		_isPurchasing = false;
	}

	//Set LOBBY BUTTON TO PROMO
	public void SetLobbyButtonToPromo() {
		LobbyBottomBarPromo lbPromo = LobbyBottomBarUnified.instance._promo;
		
		if (lbPromo == null) {
			ZENLANIX.Debug.LogError("PromoWindow.SetLobbyButtonToPromo: lbPromo is null!");
			return;
		}

		lbPromo. _promoBuyParent.SetActive(true);
		Promo promo = _activeLobbyButtonPromo;
		if (promo == null) {
			ZENLANIX.Debug.LogError("This should never happen in SETLOBBYBUTTONTOPROMO!");
			return;
		}
		lbPromo._promoText.Commit();
		lbPromo.StartPromoTimer(promo);
		lbPromo._promoBuySprite.Create(false);
		
		// Captured once, using zero scale as the marker that nothing has been stored.
		if (_originalPromoCounterScale == Vector3.zero) {
			_originalPromoAnchorPos = lbPromo._promoMovableAnchor.localPosition;
			_originalPromoCounterLocalPos = lbPromo._promoCounter.transform.localPosition;
			_originalPromoCounterScale = lbPromo._promoCounter.scale;
			_originalPromoCounterColor = lbPromo._promoCounter.color;
		}
	}
	
	/// <summary>
	/// Waits for the window to be ready before refreshing button text and trying pop-ups.
	/// </summary>
	IEnumerator PromoArtDownloadedCor() {
		while( !_ready ){
			yield return 1;
		}
		UiManager.instance.SetPromoButtonText ();
		TryShowingLobbyPopUps();
	}
	
	/// <summary>
	/// The index is shared by the parallel log lists; -1 when the id list is null or lacks the id.
	/// </summary>
	public int GetIndexOfPromoFromLog( string promoId ) {
		List<string> lastPromoIdL = DataPersister.instance._log.lastPromoIdL;
		return lastPromoIdL == null ? -1 : lastPromoIdL.IndexOf( promoId );
	}

	/// <summary>
	/// Pop-ups are tried in priority order and the first one that shows returns true; nothing is
	/// shown outside the lobby, before full load, while a newer save is pending or before tuning
	/// data arrives.
	/// </summary>
	public bool TryShowingLobbyPopUps( bool fromBackToLobby = false ) {
		ZENLANIX.Debug.Log ("TryShowPromo: readyForBonusWheel=" + _readyForBonusWheel);
		if (!Brain.FullyLoaded) {
			return false;
		}


		if( UiManager.instance._getNewestSave ){
			return false;
		}

		if (!UiManager.IsInLobby()) {
			return false;
		}

		if (!TuningDataManager.instance._tuningDataDownloaded) {
			return false;
		}


		// Coming back to the lobby gives a still-valid dynamic tuning promo first claim.
		if (fromBackToLobby && _activeDynamicTuningPromo != null && _activeDynamicTuningPromo.IsValidTime()) {
			_activePromo = _activeDynamicTuningPromo;
			ShowCurrentPromo();
			return true;
		}

		if( IncentivizedPush.TryShow( false, true ) ){
			return true;
		}

		if( TournamentDataManager.instance.TryShowTournamentResults () ){
			return true;
		}

		if (_readyForBonusWheel && BonusWheelWindow.ConditionallyShowBonusWheel()) {
			return true;
		}

		// The promo waits until the bonus wheel has been checked.
		if (BonusWheelWindow._checkedBonusWheel && ShouldShowPromo())  {
			ShowCurrentPromo(true);
			return true;
		}

		VipManagerModel vipModel = Brain.instance._vipManagerModel;

		if( vipModel.ConditionallyShowDecayWarning() ){
			return true;
		}

		if( vipModel.ConditionallyShowVipSyncPopUp() ){
			return true;
		}


		//Check Promos 

		foreach( Promo promo in _promos )
		{
			promo.TryShowFullScreenWindow( );
		}

		return false;
	}

	/// <summary>
	/// Shows nothing directly: CyclePromos is invoked by name after _timeBetweenPromos seconds (5
	/// by default).
	/// </summary>
	private void ShowCurrentPromo(bool increaseViewCount=false) {
		if (_shown || !_ready) {
			return;
		}

		Invoke ("CyclePromos", _timeBetweenPromos);
	}

	/// <summary>
	/// The first show captures the price and timer appearance; later shows restore it. A real price
	/// colour with zero red and zero alpha would be captured again on every show.
	/// </summary>
	protected override void BeforeShow() {
		base.BeforeShow();

		if (_originalPromoPriceColor.a == 0f && _originalPromoPriceColor.r == 0f) {
			_originalPromoPriceColor = _newPrice.color;
			_originalPromoPriceColor2 = _newPrice.color2;
			_originalPromoPriceScale = _newPrice.scale.x;

			_originalPromoTimerColor = _expiresH.color;
			_originalPromoTimerScale = _timerParent.transform.localScale.x;
		} else {
			_newPrice.color = _originalPromoPriceColor;
			_newPrice.color2 = _originalPromoPriceColor2;
			_newPrice.scale = new Vector3( _originalPromoPriceScale, _originalPromoPriceScale, 1f );

			_expiresH.color = _originalPromoTimerColor;
			_expiresM.color = _originalPromoTimerColor;
			_expiresS.color = _originalPromoTimerColor;
			_expiresTitle.color = _originalPromoTimerColor;

			_timerParent.transform.localScale = new Vector3( _originalPromoTimerScale, _originalPromoTimerScale, 1f );
		}

		_expiresTitle.gameObject.SetActive (true);
		_oldPrice.gameObject.SetActive (false);

		_isPurchasing = false;
	}

	IEnumerator DelayedShowSlashCor( float width, Color color ){
		yield return new WaitForSeconds( 0.1f );

		_oldPriceSlash.ClearPoints();
		_oldPriceSlash.fillColor1 = color;
		_oldPriceSlash.fillColor2 = color;
		_oldPriceSlash.outlineColor1 = color;
		_oldPriceSlash.outlineColor2 = color;
		Vector3 dim = _oldPrice.GetEstimatedMeshBoundsForString( _oldPrice.text).size;
		float buffer = dim.y * 0.1f;
		_oldPriceSlash.OutlineWidth = width;
		_oldPriceSlash.AddPoint(0, new Vector3(0, buffer, 0), Vector3.zero, Vector3.zero, width, true );
		_oldPriceSlash.AddPoint(1, new Vector3(dim.x, dim.y-buffer, 0), Vector3.zero, Vector3.zero, width, true );
		_oldPriceSlash.RefreshMesh( true, true, false );
		_oldPriceSlash.SetMeshHideFlags( HideFlags.DontSave );
	}

	protected override void AfterShow() {
		base.AfterShow ();
		// OnHide runs when the window closes, clearing the active promo and cycling onward.
		AddOnCloseCallback(OnHide);
	}

	public void PromoLobbyButtonClicked()
	{
		ZENLANIX.Debug.Log ("PromoLobbyButtonClicked: _activeLobbyButtonPromo: " + _activeLobbyButtonPromo);
	}
	
	/// <summary>
	/// An expired dynamic tuning promo is cleared here as a side effect.
	/// </summary>
	public bool IsDynamicTuningPromoActive() {
		if( _activeDynamicTuningPromo != null ) {
			if( _activeDynamicTuningPromo.IsValidTime() )
				return true;
			else
				_activeDynamicTuningPromo = null;
		}
		
		return false;
	}

	/// <summary>
	/// With neither an active promo nor an override, it starts a new cycle and returns false; an
	/// override takes precedence over _activePromo.
	/// </summary>
	public bool ShouldShowPromo( bool fromAutoPop=true, bool fromCyclePromos=false, Promo promoOverride=null, bool forceLimitDisplay=false ) {

		if (_activePromo == null && promoOverride == null) {
			CyclePromos();
			return false;
		}

		Promo p = promoOverride == null ? _activePromo : promoOverride;

		if( !_ready )
			return( false );
		if(fromAutoPop && !UiManager.IsInLobby())
			return( false );
		if (!p.IsValidTime ()) {
			return false;
		}

		return false;
	}

	public bool PromoTimingReady( Promo promo	) {
		return false;
	}
		

	/// <summary>
	/// All four lists are replaced together so their indices stay aligned.
	/// </summary>
	private void ResetPromoLogs() {
		PersistedDataLog log = DataPersister.instance._log;

		log.firstPromoSeenTimeL = new List<DateTime>();
		log.lastPromoIdL = new List<string>();
		log.lastPromoSeenTimeL = new List<DateTime>();
		log.lastPromoSeenTimesL = new List<int>();
	}
	
	/// <summary>
	/// Counts views per promo in bands of minutesBetweenReset minutes. With 60, first seen at T: a
	/// view at T+30 raises the count, and a view at T+65 starts a new band with count 1 and
	/// first-seen time now.
	/// </summary>
	private void UpdateViewedPromoList( string promoId, int minutesBetweenReset ) {
		PersistedDataLog log = DataPersister.instance._log;
		if (log.lastPromoIdL == null)
			log.lastPromoIdL = new List<string>();
		if (log.lastPromoSeenTimeL == null)
			log.lastPromoSeenTimeL = new List<DateTime>();
		if (log.lastPromoSeenTimesL == null)
			log.lastPromoSeenTimesL = new List<int>();
		if (log.firstPromoSeenTimeL == null)
			ResetPromoLogs ();
		
		int idx = GetIndexOfPromoFromLog (promoId);
		if (idx == -1) {
			log.lastPromoIdL.Add (promoId);
			log.lastPromoSeenTimeL.Add (DateTime.UtcNow);
			log.lastPromoSeenTimesL.Add (1);
			
			// beginning next band (MinBetweenResetInMinute, MaxDailyDisplayCount)
			log.firstPromoSeenTimeL.Add( DateTime.UtcNow );
		} else {
			
			// last seen times must reset after MinBetweenResetInMinute minutes passed
			DateTime currentTimeDT = DateTime.UtcNow;
			DateTime beginTimeDT = log.firstPromoSeenTimeL [idx];
			// ToUniversalTime leaves a Utc-kind value unchanged and treats Local or Unspecified
			// values as local time.
			DateTime firstBeginTimeDT = beginTimeDT.ToUniversalTime ();
			if (currentTimeDT >= firstBeginTimeDT.AddMinutes (minutesBetweenReset)) {
				log.firstPromoSeenTimeL[idx] = DateTime.UtcNow;
				log.lastPromoSeenTimesL[idx] = 1;
			}
			else
				log.lastPromoSeenTimesL[idx] ++;
			log.lastPromoSeenTimeL[idx] = DateTime.UtcNow;
		}

	}
	

	/// <summary>
	/// Reports true during a state transition or a purchase in progress, false otherwise.
	/// </summary>
	protected override bool Advance()
	{
		if (_inStateTransition || _isPurchasing) {
			return true;
		}
		
		return false;
	}

	void BuyButtonClicked( ) {
	}
	
	static void PlayTournament() {
	}

	public static void PlayThemeUnlockMachinePromo( Promo promo ){
		PlayThemeUnlockMachine(promo);
	}

	/// <summary>
	/// Gives up on a null promo or during a UI transition; outside the lobby it heads back to the
	/// lobby first, and if the lobby object does not exist yet a coroutine on UiManager waits for
	/// it before selecting the theme.
	/// </summary>
	private static void PlayThemeUnlockMachine( Promo promo ) {

		if( promo == null ){
			ZENLANIX.Debug.LogWarning("PlayThemeUnlockMachine does not have a promo to use!");
			return;
		}

		if( UiManager.instance._inStateTransition ){
			ZENLANIX.Debug.Log("In state transisition currently, cannot play promo");
			return;
		}

		if (!UiManager.IsInLobby()) {
			if(UiManager.instance == null){
				ZENLANIX.Debug.LogWarning("UI manager is null in PromoWindow.PlayThemeUnlockMachine");
				return;
			}
			UiManager.instance._lastState = UiState.Lobby;
			UiManager.instance.BackButtonPressed();
		}

		if( UILobby.instance == null ){
			ZENLANIX.Debug.LogWarning( "PlayThemeUnlockMachine: theme selector instance is null, going to wait." );
			if( UiManager.instance != null )
				UiManager.instance.StartCoroutine( PlayThemeUnlockMachineWaitCor( promo._validTheme ) );
			return;
		}

		UILobby.instance.SelectTheme( promo._validTheme, 0.25f, true );
	}

	/// <summary>
	/// Polls once per frame for the lobby instance, then selects the theme.
	/// </summary>
	public static IEnumerator PlayThemeUnlockMachineWaitCor( string themeId ) {
		while (UILobby.instance == null)
			yield return 1;
		UILobby.instance.SelectTheme (themeId, 0.25f, true);
	}
	
	/// <summary>
	/// Same path as the theme unlock, but it selects UiManager's first theme instead of a promo
	/// theme.
	/// </summary>
	private static void PlayBonusXpMachine() {
		
		if (_bonusExperiencePromo == null) {
			ZENLANIX.Debug.LogWarning("PlayBonusXpMachine does not have a promo to use!");
			return;
		}
		
		if( UiManager.instance._inStateTransition ){
			return;
		}
		
		if (!UiManager.IsInLobby()) {
			UiManager.instance._lastState = UiState.Lobby;
			UiManager.instance.BackButtonPressed();
			// clean return to lobby!
		}
		
		string themeId = UiManager.GetFirstTheme ();
		
		if( UILobby.instance == null ){
			ZENLANIX.Debug.LogWarning( "PlayBonusXpMachine: theme selector instance is null, going to wait." );
			UiManager.instance.StartCoroutine( PlayThemeUnlockMachineWaitCor( themeId ) );
			return;
		}
		
		UILobby.instance.SelectTheme( themeId, 0.25f, true );
	}

	private void OnHide() {
		_activePromo = null;
		ZENLANIX.Debug.Log ("Setting active promo to null!");
		// Cycling only happens with more than one promo, so a single promo is not reselected on
		// close.
		if (_promos != null && _promos.Count > 1) {
			CyclePromos ();
		}
	}

	private enum PromoWindowCloseStatus {
		closed,
		purchased,
		triedToPurchase
	}

	protected enum Options
	{
		lobby_button, show, hide,
	}
}
