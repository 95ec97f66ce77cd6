/*
 * Runs the coin store window: it builds a row per package, starts purchases and reacts to their
 * results. Awake reads package data from IAPManager, sorts it by price and instantiates the rows.
 * BeforeShow registers PurchaseComplete, PurchaseError and RefreshPurchaseDataCallback with
 * IAPManager, and BeforeClose removes them. DoPurchase sets _doingPurchase, shows the spinner and
 * purchasing text, and hands the selected package to IAPManager.Purchase. The callbacks then
 * either grant credits and hide the window, or restore the buy button and show the error, and both
 * clear _doingPurchase.
 */
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class IAPScreen : FullScreenWindow
{
	[System.Flags]
	public enum AdsExperimentBits
	{
		None = 0,
		Ads = 1,
		Offers = 2,
		InterstitialsD4 = 4,
		InterstitialsD7 = 8,
	}

	public GameObject[] _goAds;
	public GameObject[] _goNoAds;
	public GameObject _watchVideoAdsButton;
	public GameObject _offersButton;

	public bool _tweenPackagesIn = false;
	public float _packageShowTime = 0.25f;
	public float _betweenPackageShowDelay = 0.05f;
	public float _mostPopularShowTime = 1.0f;
	public float _mostPopularShowDelay = 0.1f;

	public IAPPackage[] _packages;
	public Transform _mostPopular;
	public IAPPackage _packagePrefab;
	public IAPPackage _packagePrefabHighlighted;
	public float _packageX = 28.0f;
	public float _bottomPackageY = -217f;
	public float _topPackageY = 166f;

	public IAPPackageData _selectedPackage;

	private bool _doingPurchase;

	public RectTransform _packageView;

	private tk2dTextMesh _buyButtonText;
	public tk2dTextMesh[] _buyButtonTexts;
	private tk2dSprite _spinner;
	public tk2dSprite[] _spinners;

	public TextMeshProUGUI _errorText;

	public TextMeshProUGUI _appStoreText;

	public Image _vipCrown;
	public TextBoxProxy _vipLevelName;

	public bool _progressiveSaleScreen;
	public TextMeshProUGUI _expireText;
	public TextMeshProUGUI _topBannerText;

	public int _rank;
	/// <summary>
	/// Set in Awake; rows and the static helpers reach the screen through it, so the most recently
	/// woken screen receives them.
	/// </summary>
	public static IAPScreen instance = null;

	public static bool _fromOutOfCoins = false;
	public static string _refer;

	AdsExperimentBits _ads;

	public override void Awake ()
	{	
		instance = this;
		base.Awake();

		if (_appStoreText != null)
		{
			_appStoreText.text = "Secure Transactions through the Google Play Store";
		}

		// Any nonzero experiment value selects the second entry of the buy text and spinner
		// arrays. Shorter arrays leave the field null, and every later use of those fields checks
		// for null.
		int index = ((int)_ads == 0) ? 0 : 1;
		if (_buyButtonTexts.Length > index)
		{
			_buyButtonText = _buyButtonTexts[index];
		}
		if (_spinners.Length > index)
		{
			_spinner = _spinners[index];
		}

		for (int i = 0, max = _goAds.Length; i < max; ++i)
		{
			_goAds[i].SetActive((int)_ads > 0);
		}
		for (int i = 0, max = _goNoAds.Length; i < max; ++i)
		{
			_goNoAds[i].SetActive((int)_ads <= 0);
		}

		if (_ads > 0)
		{
			if ((_ads & AdsExperimentBits.Ads) == AdsExperimentBits.Ads)
			{
				_watchVideoAdsButton.SetActive(false);
			}
			else
			{
				_watchVideoAdsButton.SetActive(false);
			}
			if ((_ads & AdsExperimentBits.Offers) != AdsExperimentBits.Offers)
			{
				_offersButton.SetActive(false);
			}
		}

		int packageDataSize = IAPManager.instance.GetPackageDataSize();

		// Row spacing: with top 166, bottom −217 and six packages, 383 / 5 = 76.6, which rounds to
		// 77.
		float packageYDifference = Mathf.Round((_topPackageY - _bottomPackageY) / (packageDataSize - 1));

		if (_progressiveSaleScreen)
		{
			_packageX = 0f;
		}

		_packages = new IAPPackage[packageDataSize];
		System.Collections.Generic.List<IAPPackageData> packageDataList = new System.Collections.Generic.List<IAPPackageData>();

		// Add all packages.
		for(int i = 0; i < packageDataSize+1; i++)
		{
			IAPPackageData dataTmpForSorting = IAPManager.instance.GetPackageDataByIndex(i);
			packageDataList.Add(dataTmpForSorting);
		}
		// SortPackages puts the higher dollarPrice first, so index 0 is the most expensive.
		packageDataList.Sort(SortPackages);

		bool hasCoinPromo = PromoWindow.instance.GetCoinStorePromo() != null;
		// For returning buyers with the tuning flag on, the type 6 slot is filled with a
		// substitute given rank 1. The substitute is the sixth sorted package when a coin promo is
		// active, and the most expensive package otherwise.
		bool isHighDollarHighPackage = DataPersister.instance._data.numPurchases > 0 &&
			TuningDataManager._data.highDollarSku;

		for (int i = 0; i < packageDataSize; i++)
		{
			IAPPackage instantiated = Instantiate(_packagePrefab) as IAPPackage;
			IAPPackageData tmpData = packageDataList[i];
			// Rank counts down from packageDataSize for the priciest package to 1 for the
			// cheapest.
			int tmpPackageRank = packageDataSize - i;

			if (isHighDollarHighPackage && tmpData.packageType == 6)
			{
				if (hasCoinPromo)
				{
					tmpData = packageDataList[5];
				}
				else
				{
					tmpData = packageDataList[0];
				}
				isHighDollarHighPackage = true;
				tmpPackageRank = 1;
			}

			if (tmpData.packageType == 7 && _mostPopular != null)
			{
				// Moves the badge down one row spacing in world space to sit beside the type 7
				// package.
				_mostPopular.transform.Translate(0, -packageYDifference, 0, Space.World);
			}

			// Rows are stored in reverse of the sorted order, so _packages runs from the cheapest
			// at index 0 to the priciest at the end.
			_packages[packageDataSize-1-i] = instantiated;
			(instantiated._t as RectTransform).SetParent(_packageView.transform, false);
			instantiated.SetPackageData(tmpData, tmpPackageRank);
			// The fourth most expensive package is drawn highlighted.
			if (i == 3)
			{
				instantiated.SetHighlight(true);
			}
		}

		// Promo text
		if (_topBannerText != null)
		{
			// Uses the sale bonus of _packages[0], the cheapest package; '#00%' turns 0.5 into
			// 50%.
			_topBannerText.text =
				string.Format(
					"FREE additional {0}!",
				      _packages[0]._data.percentSaleBonus.ToString("#00%"));
		}

		int vipLevel = Brain.instance._vipManagerModel.GetCurrentLevel();
		_vipCrown.sprite = VipManagerView.instance.GetBigSpriteForVipLevel(vipLevel);
		_vipLevelName.text = Brain.instance._vipManagerModel.GetNameForVipLevel(vipLevel);
		// After the window closes, the out-of-coins chest check runs.
		AddOnCloseCallback(ShowCollectChestWindow);
	}

	/// <summary>
	/// Comparison for List.Sort: higher price first. Equal prices return 0, and because List.Sort
	/// is unstable, their relative order is not fixed.
	/// </summary>
	private int SortPackages(IAPPackageData a, IAPPackageData b)
	{
		if (a.dollarPrice > b.dollarPrice)
		{
			return -1;
		}

		if (a.dollarPrice < b.dollarPrice)
		{
			return 1;
		}

		return 0;
	}

	public override void Start ()
	{
		base.Start();

		if (_spinner != null)
		{
			_spinner.gameObject.SetActive (false);
		}

		DoneLoading();
	}

	protected override void BeforeClose()
	{
		// Removes the same three callbacks added in BeforeShow, so a closed screen stops receiving
		// purchase results.
		IAPManager.instance.RemoveCallbacks (PurchaseComplete, PurchaseError, RefreshPurchaseDataCallback);
	}

	public void SelectPackage(IAPPackage package)
	{
		_selectedPackage = package._data;
	}

	public void SelectPackage(IAPPackageData package)
	{
		_selectedPackage = package;
	}

	public void SelectPackageAndPurchase(IAPPackage package)
	{
		SelectPackage(package);
		DoPurchase();
	}

	public void SelectPackageAndPurchase(IAPPackageData package)
	{
		SelectPackage(package);
		DoPurchase();
	}

	private void BuyButtonOnClick()
	{
		DoPurchase();
	}

	private void WatchVideosOnClick()
	{
		ClearError();
	}

	private void CompleteOffersOnClick()
	{
		ClearError();
	}

	protected override void BeforeShow()
	{
		// Registration happens on every show and pairs with the removal in BeforeClose.
		IAPManager.instance.AddCallbacks (PurchaseComplete, PurchaseError, RefreshPurchaseDataCallback);
		if (_buyButtonText != null)
		{
			_buyButtonText.text = "BUY NOW!";
			_buyButtonText.Commit();
		}

		if (_tweenPackagesIn)
		{
			for (int i = 0; i < _packages.Length; i++)
			{
				IAPPackage package = _packages[i];
				// Parks each row 850 units to the right of the view and hides it; AfterShowCor
				// reactivates the rows.
				Vector3 packPos = _packageView.position;
				packPos.x += 850.0f;
				package._t.localPosition = packPos;
				package.gameObject.SetActive (false);
			}
		}

		if (_mostPopular != null)
		{
			// Show the most popular element as scaled down at first.
			_mostPopular.localScale = new Vector3(0.0f, 1.0f, 1.0f);
			// Stays inactive until AfterShowCor scales it to full width.
			_mostPopular.gameObject.SetActive(false);
		}
	}

	protected override void AfterShow()
	{
		base.AfterShow();
		StartCoroutine(AfterShowCor());
	}

	protected override TrackingEvent GetWindowOpenCloseTrackingEvent()
	{
	    // Open/close tracking event that records the progressive sale variant, the current slot
	    // machine and the window object's name.
	    return new TrackingEvent(TrackingEventCategory.dialog)
	    {
	        sub1 = TrackingEventSub1.coin_store,
	        sub3 = _progressiveSaleScreen ? "progressive_sale" : string.Empty,
	        sub4 = HelperMethods.CurrentSlotMachineName,
	        sub5 = gameObject.name,
	        sub6 = TrackingEventSub6.view.ToString(),
	        cnt = 1,
	    };
	}

	IEnumerator AfterShowCor()
	{
		// Clears any purchase flag left over from an earlier showing.
		_doingPurchase = false;
		Tracking.CompleteObjective(TrackingObjective.SawScreenCoins);

		if (_tweenPackagesIn)
		{
			// turn packages back on, so they can tween.
			foreach (IAPPackage package in _packages)
			{
				package.gameObject.SetActive(true);
			}

			// Preselects the third-cheapest row, but only in the tween layout.
			SelectPackage(_packages[2]);
		}

		yield return new WaitForSeconds(_mostPopularShowDelay);

		if (_mostPopular != null)
		{
			_mostPopular.gameObject.SetActive(true);

			HOTween.To(
				_mostPopular,
				_mostPopularShowTime,
				new TweenParms().Prop("localScale", new Vector3(1.0F, 1.0F, 1.0F)).Ease(EaseType.EaseOutCubic)
			);
		}

		// Purchase data is refreshed only once at least 60 seconds of real time have passed since
		// startup.
		if (Time.realtimeSinceStartup >= 60f)
		{
			IAPManager.instance.RefreshPurchaseData(null, true);
		}
	}

	/// <summary>
	/// Walks the rows from the cheapest up and handles only the first matching sku. An owed sku
	/// goes to PurchaseComplete. An unconsumed sku puts the UI into purchasing state and asks
	/// IAPManager to consume it.
	/// </summary>
	private void RefreshPurchaseDataCallback()
	{
		foreach (IAPPackage package in _packages)
		{
			string tmpSku = package._data.sku;
			if (IAPManager.instance.HasOwedSku(tmpSku))
			{
				FC.Debug.Log("IAPScreen: found owed sku: " + tmpSku);
				PurchaseComplete(tmpSku);
				return;
			}
			if (IAPManager.instance.HasUnconsumedSku(tmpSku))
			{
				FC.Debug.Log("IAPScreen: found unconsumed sku: " + tmpSku);
				SetUiToPurchasingState();
				IAPManager.instance.ConsumeSku(tmpSku);
				return;
			}
		}
	}

	/// <summary>
	/// Matches the exact sku among the displayed rows only; it returns null when no row has it,
	/// which PurchaseComplete treats as an error.
	/// </summary>
	public IAPPackageData GetPackageForSku(string sku)
	{
		foreach (IAPPackage package in _packages)
		{
			if (package._data.sku == sku)
			{
				return package._data;
			}
		}

		return null;
	}


	void Update()
	{
		if (_doingPurchase && _spinner != null)
		{
			// Turns the spinner 250 degrees per second around z, scaled by frame time.
			_spinner.transform.Rotate (0f, 0f, -250f * Time.deltaTime, Space.Self);
		}

        if (_progressiveSaleScreen && _expireText != null)
        {
            // Once the progressive sale promo is gone, the expiry label switches to 'Last
            // chance!'.
            Promo progressive = PromoWindow.instance.GetProgressiveSalePromo();
            if (progressive == null)
            {
                _expireText.text = "Last chance!";
            }
        }
	}

	/// <summary>
	/// Adds a dot every half second. After one two-second cycle it starts a new copy of itself, so
	/// it continues until StopAllCoroutines runs in PurchaseError or PurchaseComplete.
	/// </summary>
	IEnumerator ShowPurchaseWaitIndicator()
	{
		if (_buyButtonText != null)
		{
			_buyButtonText.text = "Purchasing";
			_buyButtonText.Commit();
			yield return new WaitForSeconds(0.5F);
			_buyButtonText.text = "Purchasing.";
			_buyButtonText.Commit();
			yield return new WaitForSeconds(0.5F);
			_buyButtonText.text = "Purchasing..";
			_buyButtonText.Commit();
			yield return new WaitForSeconds(0.5F);
			_buyButtonText.text = "Purchasing...";
			_buyButtonText.Commit();
			yield return new WaitForSeconds(0.5F);

			StartCoroutine("ShowPurchaseWaitIndicator");
		}
		yield break;
	}


	void SetUiToPurchasingState()
	{
		// RefreshPurchaseDataCallback also calls this when consuming a leftover sku.
		_doingPurchase = true;
		StartCoroutine("ShowPurchaseWaitIndicator");
		if (_spinner != null)
		{
			_spinner.gameObject.SetActive(true);
		}
		SetButtonStatus(false);

		ClearError();
	}

	private void DoPurchase()
	{
		// Needs _selectedPackage to be set; the flag makes repeated taps during a pending purchase
		// do nothing.
		if (_doingPurchase)
		{
			return;
		}

		SetUiToPurchasingState();

		// One purchase event with the base sku, list price, discount and VIP points after the
		// multiplier (100 points at 1.5 gives 150); secs is the time since the window opened.
		List<TrackingEvent> trackingEvents =
			new List<TrackingEvent> { new TrackingEvent(TrackingEventCategory.purchase, TrackingEventType.coin_store)
			{
				store = "default",
				sku = _selectedPackage.baseSku,
				usd = _selectedPackage.dollarPrice,
				discount = _selectedPackage.percentDiscount,
				vip_exp_source = (ulong)(_selectedPackage.vipPoints * Brain.instance._vipManagerModel.GetCurrentVipPointMultiplier()),
				secs = Time.time - _windowOpenTime,
				refer = _refer,
				mmpName = "IAP",
			}
		};

		IAPManager.instance.Purchase(_selectedPackage, trackingEvents);
	}

	private void PurchaseError(string msg)
	{
		// Unity reports a destroyed component as null, so a callback arriving after destruction
		// stops here.
		if(this == null)
			return;

		// The flag is cleared before the visibility check, so a new purchase can start even if the
		// error arrived while the window was hidden.
		_doingPurchase = false;

		if (gameObject == null || !_shown || _inStateTransition)
		{
			return;
		}

		if (ConsoleLog.instance != null)
		{
			FC.Debug.Log("PurchaseError");
			FC.Debug.Log(msg);
		}

		// Stops the purchasing-dots loop along with any other coroutine on this screen.
		StopAllCoroutines();
		if (_spinner != null && _spinner.gameObject != null)
		{
			_spinner.gameObject.SetActive(false);
		}

		if (_buyButtonText != null)
		{
			_buyButtonText.text = "BUY NOW!";
			_buyButtonText.Commit();
		}

		if (_errorText != null)
		{
			_errorText.text = msg;
		}

		SetButtonStatus(true);
	}

	private void PurchaseComplete(string sku)
	{
		// If the window is closed or mid-transition, the sku is not credited here. The purchase is
		// reported remotely and the sku goes to IAPManager's pending dialog.
		if (!_shown || _inStateTransition)
		{
			string errorText = "IAPScreen: purchase success but our window is closed.";
			RemoteSaves.instance.UploadUserError("IAP", errorText, true);

			_doingPurchase = false;
			IAPManager.instance.ShowPendingSkuDialog(sku, true, false);
			return;
		}

		StopAllCoroutines();
		if (_spinner != null)
		{
			_spinner.gameObject.SetActive(false);
		}

		if (_buyButtonText != null)
		{
			_buyButtonText.text = "Success!";
			_buyButtonText.Commit();
		}

		IAPPackageData package = GetPackageForSku(sku);
		if (package == null)
		{
			string text = "purchase complete but we cant find a package for this sku. " + sku;
			FC.Debug.Log(text);
			// Reuses the error path to reset the spinner, the button text and the buttons.
			PurchaseError(text);
			return;
		}

		IAPManager.instance.AddPurchasedSkuUnverified(sku);

		GiveCreditsForPurchase(package);
		_doingPurchase = false;

		// Hide runs only after the credits are granted and the data is saved.
		Hide();
	}

	IEnumerator ChangeBuyTextCor()
	{
		yield return new WaitForSeconds(1.0F);
		if (_buyButtonText != null)
		{
			_buyButtonText.text = "BUY NOW!";
			_buyButtonText.Commit();
		}
	}

	private void GiveCreditsForPurchase(IAPPackageData package)
	{
		AudioPlayer.instance.PlaySoundEffect(
			AudioPlayer.instance._globalAudio.GetSoundForPrize(TreasurePrizeType.CoinVariableAmount)
		);

		// The float total is truncated, so 1820.7 becomes 1820 credits.
		int numCredits = (int) package.FinalCoinAmount(Brain.instance._vipManagerModel);

		Brain.instance._credits.AddCredits(numCredits, true, CreditBalanceModel.Giver.IAP);

		RegularWinMessages.instance.ShowWinAmount(numCredits, 1.6f, 1f);
		// Passes the package's unmultiplied vipPoints together with the server's UTC time.
		Brain.instance._vipManagerModel.AddPointsAndApplyMult(package.vipPoints, TrackingEventSub2.purchase, ServerTimeManager.instance.GetServerTimeUtcNow(false), true);

		// save data...
		DataPersister.instance.SaveData(true);
	}

	protected override bool Advance()
	{
		if (_inStateTransition)
		{
			// close button was pushed during a purchase, block advancement
			return true;
		}

		// True during a state transition or while a purchase is pending.
		return _doingPurchase;
	}

	private void ShowCollectChestWindow()
	{
		// Show collect Chest window When closed.
		if(SlotMachine.instance._loaded && SlotMachine.instance.CheckForOutOfCoins(false))
		{
			if (!Bonus.instance._BonusChestTimerStillHasTimeLeft||DailyGiftController.instance._IsGiftReady)
			{
				UiManager.instance.ShowCollectChestWindow();
			}
		}
	}

	public static void SetVideoAdsAvailable(bool available)
	{
		// Ignored unless the Ads bit is set in the experiment value.
		if (instance != null && (instance._ads & AdsExperimentBits.Ads) == AdsExperimentBits.Ads)
		{
			instance._watchVideoAdsButton.SetActive(available);
		}
	}

	/// <summary>
	/// Static so callers can clear the message without a reference to the screen; does nothing when
	/// no screen or error text exists.
	/// </summary>
	internal static void ClearError()
	{
		if (instance != null && instance._errorText != null)
		{
			instance._errorText.text = string.Empty;
		}
	}
}
