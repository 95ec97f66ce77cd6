/*
 * Carries an async purchase change: receipt request, promo packages, price, time, sku prefix and
 * USD prices. Its static helpers turn a sku into goods. GiveGoodsForSku strips the prefix with
 * FixSku and classifies the sku by substring. It then takes coins and VIP points from a coin
 * package, or estimates VIP points for a wheel rebuy, and credits both to the Brain.
 * UpdateCoinPackages builds a package table from a flat float list, five values per package, in
 * the same order _defaultPackages uses.
 */
using System;
using System.Collections.Generic;
using Com.JalteRio.DataPersistence;
using Com.JalteRio.Wheelhouse;
using JsonFx.Json;
using UnityEngine;

public class PersistedDataChangeInfoPurchase : PersistedDataChangeInfoBase
{
	public const string PURCHASE_SANDBOX_KEY = "PDCV_PURCHASE_SANDBOX";
	private const TrackingEventSub2 PURCHASE_EVENT_SUB2 = TrackingEventSub2.purchase;

	public IAPReceiptVerificationRequest _rvr;

	public string _promoId;
	public IAPPackageData[] _promoPackages;

	public double _price;
	
	public DateTime _purchaseTime;

	public string _skuPrefix;

	// this is to emulate verification failure
	public bool _forceVerificationFailure;
	
	public Dictionary<string, float> _skuPricesUSD;


	public PersistedDataChangeInfoPurchase()
	{
		_isAsync = true;
	}

	/// <summary>
	/// Arguments are id, coins, multiplier, dollar price and VIP points. The order matters to
	/// GetVipPointsForPromo, which scans by index and falls back to index 5.
	/// </summary>
	public static IAPPackageData[] _defaultPackages = new IAPPackageData[]
	{
		new IAPPackageData(1, 1.50e7f, 5.0f, 99.99f, 1500f),
		new IAPPackageData(2, 7.50e6f, 4.0f, 49.99f, 750f),
		new IAPPackageData(3, 3.00e6f, 3.0f, 19.99f, 160f),
		new IAPPackageData(4, 1.50e6f, 2.0f, 9.99f, 70f),
		new IAPPackageData(5, 0.75e6f, 1.5f, 4.99f, 30f),
		new IAPPackageData(6, 0.30e6f, 1.2f, 1.99f, 10f),
		new IAPPackageData(7, 3.00e7f, 6.0f, 199.99f, 3000f),
	};
	
	/// <summary>
	/// Returns the first package, in array order, whose sku, baseSku or oldSku equals the given
	/// sku, or null when none does.
	/// </summary>
	private static IAPPackageData FindPackageForSku(string sku, string skuPrefix, IAPPackageData[] packageData)
	{
		for (int i = 0, imax = packageData.Length; i < imax; ++i)
		{
			IAPPackageData d = packageData[i];
			
			if (d.sku == sku || d.baseSku == sku || d.oldSku == sku)
			{
				return packageData[i];
			}
		}
		
		return null;
	}
	
	public static void GiveGoodsForSku(string sku, string skuPrefix, Brain brain, DateTime purchaseTime, IAPPackageData[] packageData)
	{
		// The prefix is removed before classifying, so substring checks and package lookups see
		// the bare sku.
		sku = FixSku(sku, skuPrefix);
		FC.Debug.LogFormat("GiveGoodsForSku: {0}", sku);

		SkuType skuType = GetSkuType(sku);

		float amount = 0;
		float vipPoints = 0;

		switch (skuType)
		{
			case SkuType.Coin:
				IAPPackageData package = FindPackageForSku(sku, skuPrefix, packageData);
				if (package == null)
				{
					FC.Debug.LogError("couldn't find package for " + sku);
					return;
				}

				amount = package.FinalCoinAmount(brain._vipManagerModel);
				vipPoints = package.vipPoints;
				break;
			case SkuType.BonusWheelRebuy:
				Dictionary<string, float> promosUsd = new Dictionary<string, float>();
				vipPoints = GetVipPointsForPromo(brain, sku, packageData, promosUsd);
				// The wheel rebuy grants no coins; it sets the bonus wheel advance flag instead.
				PersistedDataChangeInfoBonusWheel.AdvanceOneDay(brain); // instant purchase to Wonder Wheel
				break;
			default:
				FC.Debug.LogError("GiveGoodsForSku: Unsupported sku " + sku);
				return;
		}

		FC.Debug.LogFormat("GiveGoodsForSku: totalCredits({0}), vipPoints({1})", amount, vipPoints);

		// VIP points are added only when VIP is supported. Credits are added only for a nonzero
		// amount, so a wheel rebuy, whose amount stays 0, adds none.
		if (brain._vipManagerModel.IsVipSupported())
		{
			brain._vipManagerModel.AddPointsAndApplyMult(vipPoints, TrackingEventSub2.purchase, purchaseTime, true);
		}
		
		if (Math.Abs(amount) > 0)
		{
			brain._credits.AddCredits(amount, true, CreditBalanceModel.Giver.Normal);
		}
	}

	enum SkuType
	{
		Coin,
		Promo,
		BonusWheelRebuy,
		Unknown,
	};

	/// <summary>
	/// Checks run in order, so a sku containing both "promo" and "coin" counts as Promo, which
	/// GiveGoodsForSku rejects as unsupported.
	/// </summary>
	private static SkuType GetSkuType(string sku)
	{
		if (sku.Contains("promo"))
			return SkuType.Promo;

		if (sku.Contains("coin"))
			return SkuType.Coin;

		if (sku.Contains("wheel_rebuy"))
			return SkuType.BonusWheelRebuy;

		return SkuType.Unknown;
	}

	/// <summary>
	/// Returns 0 without VIP support or without a USD price for the sku. Otherwise every package
	/// cheaper than that price sets the neighbor to the package just before it (or to package 0 at
	/// index 0), and the last match wins; the result is the neighbor's points per dollar times the
	/// price. With the defaults, a price of 15 matches indexes 3 to 5, so the neighbor is package 5
	/// (4.99 dollars, 30 points), giving 30/4.99*15 ≈ 90.2.
	/// </summary>
	public static float GetVipPointsForPromo(Brain brain, string sku, IAPPackageData[] packageData, Dictionary<string, float> skuPricesUSD)
	{
		if (!brain._vipManagerModel.IsVipSupported())
		{
			return 0;
		}

		float usdPrice;
		if (!skuPricesUSD.TryGetValue(sku, out usdPrice)) {
			return 0;
		}

		IAPPackageData neighbor = null;
		for (int i = 0; i < packageData.Length; i++)
		{
			if (packageData[i].dollarPrice < usdPrice)
			{
				if (i == 0)
				{
					neighbor = packageData[0];
				}
				else
				{
					neighbor = packageData[i-1];
				}
			}
		}

		if (neighbor == null) 
		{
			// No package is cheaper, so index 5 is used; with the defaults, 1.99 dollars gives
			// 10/1.99*1.99 = 10 points. The array needs at least six entries.
			neighbor = packageData[5];
		}
		float pointsPerDollar = neighbor.vipPoints / neighbor.dollarPrice;
		return pointsPerDollar * usdPrice;

	}

	/**
	 * If there is an error trying to read the data, then it returns error message.
	 * The sku prefix is prepended to the base sku of each package.
	 */
	public static string UpdateCoinPackages(string skuPrefix, List<float> coinPurchaseData, out IAPPackageData[] data)
	{
		// Returns null on success, with data filled in, or an error message with data set to null.
		if (coinPurchaseData == null)
		{
			data = null;
			return "coin purchase data is null";
		}
		
		const int coinPackageCount = 7;
		const int extraPackageCount = 28;
		const int totalPackageCount = coinPackageCount + extraPackageCount;
		const int coinPackageValues = 5;
		
		const int COIN_ID = 0,
			      AMOUNT = 1,
				  MULT   = 2,
				  DOL    = 3,
			      VIP    = 4;

		// The shorter layout leaves out five values, which is one whole package.
		const int totalPackageCountOffFacebook = totalPackageCount - 5;

		int iCount = coinPurchaseData.Count;
		if (coinPurchaseData == null || (iCount != totalPackageCount && iCount != totalPackageCountOffFacebook))
		{
			data = null;
			return string.Format("wrong length of coinPurchaseData; expecting it to have {0} (for non-facebook canvas) or {1} (for facebook-canvas)", totalPackageCount, totalPackageCountOffFacebook);
			
		}

		// 35 values give 7 packages and 30 give 6. Package i reads values i*5 to i*5+4, so value 7
		// is package 1's multiplier.
		int lineCount = iCount / coinPackageValues;
		data = new IAPPackageData[lineCount];
		for (int i = 0; i < lineCount; i++)
		{
			// The id arrives as a float and is truncated to an int.
			int id = (int)coinPurchaseData[i * coinPackageValues + COIN_ID];
			float coins = coinPurchaseData[i * coinPackageValues + AMOUNT];
			float multiplier = coinPurchaseData[i * coinPackageValues + MULT];
			float dollarPrice = coinPurchaseData[i * coinPackageValues + DOL];
			float vipPoints = coinPurchaseData[i * coinPackageValues + VIP];
				
			data[i] = new IAPPackageData(id, coins, multiplier, dollarPrice, vipPoints);
			data[i].sku = skuPrefix + data[i].baseSku;
		}

		return null;
	}

	/// <summary>
	/// Strips the prefix from all three sku fields of the package in place.
	/// </summary>
	public static void FixIAPPackageData(IAPPackageData data, string prefix)
	{
		data.baseSku = FixSku(data.baseSku, prefix);
		data.oldSku = FixSku(data.oldSku, prefix);
		data.sku = FixSku(data.sku, prefix);
	}
	
	// This will be empty string for PROD.
	public static string FixSku(string sku, string prefix)
	{
		if (sku == null)
		{
			return null;
		}

		// Replace removes every occurrence of the prefix, not only a leading one, so prefix "t_"
		// turns "t_coin_t_1" into "coin1". When prefix.IsNotEmpty() is false, the sku comes back
		// unchanged.
		return prefix.IsNotEmpty() ? sku.Replace(prefix, string.Empty) : sku;
	}
}
