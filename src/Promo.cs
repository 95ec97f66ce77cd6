/*
 * A Unity component for one promotion: it shows a lobby tile, an optional full-screen popup and an
 * optional coin store, and starts IAP purchases for its configured packages. Awake clamps the show
 * interval, rebuilds the package entries, hides the template objects and starts a coroutine. Every
 * five seconds that coroutine checks whether the persisted active promo list still holds this
 * promo's response GUID. Once the GUID is gone, it waits for the lobby and destroys the promo and
 * its card. InitializePromo registers with PromoWindow once and then calls CreatePromo, which
 * places the lobby card and may auto-open the popup.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using DeviceKit;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using DeviceKit.Experimental;


/**
CLASS: Promo
*/
public class Promo : MonoBehaviour
{
    /// <summary>
    /// Wait, in seconds, between the checks in WatchForExpired.
    /// </summary>
    public const float _secondsBetweenChecks = 5;

    [SerializeField]
    public GameObject _fullScreenPromoWindowPrefab;//Leave null if no full screen promo needed
    [HideInInspector]
    public GameObject _fullScreenPromoWindow;
    public IAPScreen _newCoinStorePrefab; //Leave null if no coin store for this promo
    public GameObject _lobbyPromo;
    [HideInInspector]
    public GameObject _lobbyPromoCard;
    public GameObject _conciergeDialogTile;
    public GameObject _recentWinnersWindow;
    public PromoActionType[] _promoActions;
    [HideInInspector, Tooltip("Will be overwritten if loaded in externally")]
    public string _id = string.Empty;
    public int _numShows = -1;
    /// <summary>
    /// A default DateTime is DateTime.MinValue, so the first TryShowFullScreenWindow call always
    /// passes the interval check.
    /// </summary>
    public DateTime _lastShowTime = new DateTime();
    public string _validTheme = string.Empty;
    public IAPPackageData[] _iapPackageDatas;
    /// <summary>
    /// The Range attribute only limits the inspector; Awake also clamps values below 5 at runtime,
    /// for example from external loading.
    /// </summary>
    [Range(5, 1000), Tooltip("Right now this is only used for auto full screen promos")]
    public int _minutesBetweenShows;
    public TextAsset _newTuningConfig;
    public TreasurePrizeType _rewards;
    public PersonalPromoResponse _response;
    public PromoTimer _timer;

    protected bool _initialized;
    protected bool _isLobbyPromo;

    /*
    MONO METHODS
    */
    public void Awake()
    {
        if (_minutesBetweenShows < 5)
        {
            _minutesBetweenShows = 5;
        }

        // Sets _isLobbyPromo if any entry is LobbyPromo; nothing here sets it back to false.
        for (int i = 0; i < _promoActions.Length; i++)
        {
            if (_promoActions[i] == PromoActionType.LobbyPromo)
            {
                _isLobbyPromo = true;
            }
        }

        // Replaces each entry with one built by the IAPPackageData constructor from the five
        // fields read here; any other field comes from that constructor.
        if (_iapPackageDatas != null)
        {
            for (int i = 0; i < _iapPackageDatas.Length; i++)
            {
                IAPPackageData d = _iapPackageDatas[i];
                _iapPackageDatas[i] = new IAPPackageData(d.packageType, d.baseCreditAmount, d.percentBonus, d.dollarPrice, d.vipPoints);
            }
        }

        // The serialized templates are hidden so that only clones appear. CreatePromo and
        // CreateFullScreenPromo activate their clones explicitly, because Instantiate copies the
        // inactive state.
        if (_lobbyPromo != null)
        {
            _lobbyPromo.SetActive(false);
        }

        if (_fullScreenPromoWindowPrefab != null)
        {
            _fullScreenPromoWindowPrefab.SetActive(false);
        }

        if (_newCoinStorePrefab != null)
        {
            _newCoinStorePrefab.gameObject.SetActive(false);
        }

        // The coroutine belongs to this MonoBehaviour and stops when DestroyPromo destroys the
        // game object.
        StartCoroutine(WatchForExpired());
    }

    public void Start()
    {

    }

    public void Update()
    {
        
    }

    public IEnumerator WatchForExpired()
    {
        while (true)
        {
            // _response must be assigned before this first wait ends, because ActivePromo reads
            // its GUID.
            yield return new WaitForSeconds(_secondsBetweenChecks);

            if (!ActivePromo())
            {
                // Destruction is deferred frame by frame until the UI is in the lobby state.
                while (UiManager.instance._state != UiState.Lobby)
                {
                    yield return null;
                }

                DestroyPromo();
            }
        }
    }

    /// <summary>
    /// Linear scan of the persisted active promos for an entry whose proxy GUID equals this promo's
    /// response GUID; an empty list gives false.
    /// </summary>
    public bool ActivePromo()
    {
        bool result = false;
            
        foreach (var promo in DataPersister.instance._data.promo._activePromos)
        {
            if (promo._promoProxyGuid == _response.GUID)
            {
                result = true;
                break;
            }
        }

        return result;
    }

    public void DestroyPromo()
    {
        Debug.Log("Destroying promo " + _id);

        if (_lobbyPromoCard != null)
        {
            Destroy(_lobbyPromoCard);
        }

        // PromoWindow is told before the object goes away, so it can drop its reference to this
        // promo.
        PromoWindow.instance.ProcessDeletedPromo(this);
        Destroy(gameObject);
    }

    public void InitializePromo(bool resetShowPromo = false)
    {
        Debug.Log("Initializing promo " + gameObject.name);
        // The _initialized flag makes PromoWindow registration happen once per instance; later
        // calls only rebuild the lobby presentation through CreatePromo.
        if (!_initialized)
        {
            PromoWindow.instance.ProcessNewPromo(this);
            _initialized = true;
        }

        // Nothing is built while a slot machine is on screen.
        if (UiManager.instance._state == UiState.SlotMachine)
        {
            return;
        }

        CreatePromo(); 
    }

    /**
    PROMO CREATION
    */
    public void CreatePromo()
    {
        // The lobby tile is found by hierarchy path, with a second path as fallback; if neither
        // exists, no card or popup is created.
        GameObject lobbyPromoTile = GameObject.Find("Page_00 / 00 / 01");
        if (lobbyPromoTile == null)
        {
            lobbyPromoTile = GameObject.Find("Page_00 / 00 / 00");
        }

        if (lobbyPromoTile == null)
        {
            return;
        }

        // The first promo to get here sets the shared column parent to the tile's first child.
        // After that, a column holding a single card that already belongs to a promo with this _id
        // stops creation, so the same card is not built twice.
        if (PromoWindow.instance._promoColumnParent == null)
        {
            PromoWindow.instance._promoColumnParent = lobbyPromoTile.transform.GetChild(0);
        }
        else if (lobbyPromoTile.transform.GetChild(0).childCount == 1)
        {
            UITilePromo promo = lobbyPromoTile.transform.GetChild(0).GetChild(0).GetComponent<UITilePromo>();
            Debug.Log(promo);
            if (promo != null && promo._promo != null && promo._promo._id == _id)
            {
                return;
            }
        }
            

        transform.localPosition = Vector3.zero;
        // Points this promo's canvas at the screen camera of the UI camera object found by name.
        GetComponent<Canvas>().worldCamera = GameObject.Find("tk2dCamera - UI").GetComponent<tk2dCamera>().ScreenCamera;
            
        for (int i = 0; i < _promoActions.Length; i++)
        {
            if (_promoActions[i] == PromoActionType.LobbyPromo)
            {
                if (PromoWindow.instance._promoColumnParent == null)
                {
                    PromoWindow.instance._promoColumnParent = lobbyPromoTile.transform.GetChild(0);
                }

                // DestroyImmediate removes the old card at once. With a deferred Destroy, the
                // column would hold two cards until the end of the frame.
                if (lobbyPromoTile.transform.GetChild(0).childCount == 1)
                {
                    DestroyImmediate(lobbyPromoTile.transform.GetChild(0).GetChild(0).gameObject);
                }
                    
                _lobbyPromoCard = Instantiate(_lobbyPromo);
                UITilePromo promo = _lobbyPromoCard.GetComponent<UITilePromo>();
                promo._page = lobbyPromoTile.GetComponent<UIPage>();
                // The clone is parented first, then z is zeroed and scale reset, so it sits flat
                // in the column at unit scale.
                _lobbyPromoCard.transform.SetParent(PromoWindow.instance._promoColumnParent);

                _lobbyPromoCard.transform.localPosition = new Vector3(_lobbyPromoCard.transform.localPosition.x, _lobbyPromoCard.transform.localPosition.y, 0);
                _lobbyPromoCard.transform.localScale = Vector3.one;
                promo._promo = this;
                // Both branches show the card and make this promo PromoWindow's active promo, so
                // the most recently created lobby promo is the active one.
                if (PromoWindow.instance._activePromo == null)
                {
                    _lobbyPromoCard.SetActive(true);
                    PromoWindow.instance._activePromo = this;
                }
                else
                {
                    _lobbyPromoCard.SetActive(true);
                    PromoWindow.instance._activePromo = this;
                }

                // The card replaces the first tile slot of the lobby page.
                promo._page._tiles[0] = promo;
                promo.Set(null, null);
            }

            if (_promoActions[i] == PromoActionType.OpenFullScreenPromo)
            {

            }

            if (_promoActions[i] == PromoActionType.AutoOpenFullScreenPromo)
            {
                // Skipped while a full-screen window is already up.
                if (UiManager.instance._state != UiState.FullScreenWindow)
                {
                    TryShowFullScreenWindow();
                }
            }
        }
    }

    /// <summary>
    /// Shows the popup only when a prefab exists, more than _minutesBetweenShows have passed since
    /// the last show, and the UI is in the lobby. With an interval of 5 and a last show at 10:00, a
    /// call at 10:04 does nothing, and a call at 10:06 shows the popup and stamps 10:06. The stamp
    /// changes only on a real show.
    /// </summary>
    public void TryShowFullScreenWindow()
    {
        if (_fullScreenPromoWindowPrefab != null)
        {
            if ((DateTime.Now - _lastShowTime).TotalMinutes > _minutesBetweenShows)
            {
                //Only attempt to show the window in the lobby. 
                //If we're in a different state when the delay is passed, we'll show next time user switches to lobby
                if (UiManager.instance._state == UiState.Lobby)
                {
                    _lastShowTime = DateTime.Now; 
                    UiManager.instance.ShowPromoPopup(this);
                }
            }
        }
    }

    /// <summary>
    /// Requires a non-null prefab. The clone is activated, since the template was hidden in Awake,
    /// and it is remembered so that CloseFullScreenPromoWindow can hide it.
    /// </summary>
    public FullScreenPromo CreateFullScreenPromo()
    {
        GameObject fullScreen = Instantiate(_fullScreenPromoWindowPrefab);
        fullScreen.SetActive(true);
        _fullScreenPromoWindow = fullScreen.gameObject;
        return fullScreen.GetComponent<FullScreenPromo>();
    }

    public void OpenFullScreenPromoWindow()
    {
        UiManager.instance.ShowPromoPopup(this);
    }

    public void CloseFullScreenPromoWindow()
    {
        // The clone is hidden through FullScreenPromo and the reference is cleared; this method
        // does not destroy the clone.
        if (_fullScreenPromoWindowPrefab != null && _fullScreenPromoWindow != null)
        {
            _fullScreenPromoWindow.GetComponent<FullScreenPromo>().Hide();
            _fullScreenPromoWindow = null;
        }
    }

    public void StartSKUBundleIAP(int index = 0)
    {
        // The index must be below the array length. Otherwise an error is logged with the length,
        // which reads 0 when the array is null.
        if (_iapPackageDatas != null && _iapPackageDatas.Length > index)
        {
            PurchaseIAPPackage(_iapPackageDatas[index]);
        }
        else
        {
            Debug.LogError("Tried to start IAP on _sku not in _sku array index:" + index + ", _skus.Length:" + (_iapPackageDatas != null ? _iapPackageDatas.Length : 0));
        }
    }

    private void PurchaseIAPPackage(IAPPackageData packageToPurchase)
    {
        string machine = HelperMethods.CurrentSlotMachineName;   

        // Two tracking events go with the purchase: "purchase", valued at the coin amount after
        // the VIP model, and "spend", valued at the dollar price. Both use sub2 and sub6 to mark
        // tournament play and its shard, which is empty outside a tournament.
        List<TrackingEvent> args = new List<TrackingEvent>
        {
            new TrackingEvent(TrackingEventCategory.purchase)
            {
                sub1 = TrackingEventSub1.coins, 
                sub2 = TournamentDataManager.instance.InTournament() ? TrackingEventSub2.tournament : TrackingEventSub2.purchase,
                sub3 = machine,
                sub4 = packageToPurchase.packageType.ToString(),
                sub5 = packageToPurchase.baseSku,
                sub6 = TournamentDataManager.instance.InTournament() ? TournamentDataManager.instance.GetTournamentShardNumber() : String.Empty,
                val = Convert.ToDouble(packageToPurchase.FinalCoinAmount(Brain.instance._vipManagerModel)),
                cnt = 1
            },
            new TrackingEvent(TrackingEventCategory.spend)
            {
                sub1 = TrackingEventSub1.coins, 
                sub2 = TournamentDataManager.instance.InTournament() ? TrackingEventSub2.tournament : TrackingEventSub2.purchase,
                sub3 = machine,
                sub4 = packageToPurchase.packageType.ToString(),
                sub5 = packageToPurchase.baseSku,
                sub6 = TournamentDataManager.instance.InTournament() ? TournamentDataManager.instance.GetTournamentShardNumber() : String.Empty,
                val = (double)packageToPurchase.dollarPrice, 
                cnt = 1,
            }
        };

        // Only the spend event carries the "IAP" mmpName.
        args[1].mmpName = "IAP";

        IAPManager.instance.Purchase(packageToPurchase, args);

        // The popup closes as soon as the purchase is handed to IAPManager, without waiting for
        // the result.
        if (_fullScreenPromoWindow != null)
        {
            CloseFullScreenPromoWindow();
        }
    }

     private void GiveCreditsForPurchase(IAPPackageData package)
     {
         AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio.GetSoundForPrize(TreasurePrizeType.CoinVariableAmount));
         // The coin amount after the VIP model is cast to int before it is added to the balance
         // and shown as a win.
         int credits = (int)package.FinalCoinAmount(Brain.instance._vipManagerModel);
         Brain.instance._credits.AddCredits(credits, true, CreditBalanceModel.Giver.IAP);
         RegularWinMessages.instance.ShowWinAmount(credits);
 
         // VIP points are stamped with server UTC time, and then the data is saved.
         Brain.instance._vipManagerModel.AddPointsAndApplyMult(package.vipPoints, TrackingEventSub2.purchase, ServerTimeManager.instance.GetServerTimeUtcNow(),true);
         DataPersister.instance.SaveData(true);
     }

    public void GoToTheme(string theme)
    {
        // The popup is closed before the lobby switches theme.
        CloseFullScreenPromoWindow();
        if (UILobby.instance != null)
        {
            Debug.Log("Loading theme");
            UILobby.instance.SelectTheme(theme, 0.25f);
        }
        else
        {
            Debug.LogError("UILobby.instance is null, cannot switch theme");
        }
    }

    public void OpenCoinStore()
    {
        UiManager.instance.AddCreditsButton();
        // The static referrer is set after the store is requested, so it tags the store opened
        // here as coming from a promo.
        IAPScreen._refer = "promo";
    }

    public void CloseCoinStore()
    {
        IAPScreen.instance.CloseButtonOnClick();
    }

    public void CreateCoinStore()
    {
        if (_newCoinStorePrefab != null)
        {
            IAPScreen newStore = Instantiate(_newCoinStorePrefab);
            newStore.gameObject.SetActive(true);
        }
    }

    public void ClickFullScreenButton1Example()
    {
        
    }

    /// <summary>
    /// The base class treats every time as valid; subclasses may override this.
    /// </summary>
    public virtual bool IsValidTime()
    {
        return true;
    }

    public virtual void PlayMachine()
    {
        Debug.Log("Promo play button pressed! Playing machine " + _validTheme);
        CloseFullScreenPromoWindow();
        // Switches to this promo's _validTheme, passing 1f where GoToTheme passes 0.25f.
        UILobby.instance.SelectTheme(_validTheme, 1f);
    }

    public bool ContainsPromoType(PromoActionType promoType)
    {
        for (int i = 0; i < _promoActions.Length; i++)
        {
            if (_promoActions[i] == promoType)
            {
                return true;
            }
        }

        return false;
    }
}
