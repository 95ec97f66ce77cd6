/*
 * Holds the parameters for replacing one sku. It is either a full swap to a new sku with prices
 * and a discount label, or only a coin percentage increase.
 */
using UnityEngine;

public class IAPReplacementData {
	public string skuToReplace;
	public string originalPrice;
	public string newSku;
	public string newPrice;
	public string percentDiscount;
	public float percentCoinIncrease;
	public float percentVipPointIncrease;

	/// <summary>
	/// percentCoinIncrease stays 0, and prices and the discount are kept as display strings.
	/// </summary>
	public IAPReplacementData(string SkuToReplace, string OriginalPrice, string NewSku, string NewPrice, string PercentDiscount, float PercentVipPointIncrease = 1.0f) {
		skuToReplace = SkuToReplace;
		originalPrice = OriginalPrice;
		newSku = NewSku;
		newPrice = NewPrice;
		percentDiscount = PercentDiscount;
		percentVipPointIncrease = PercentVipPointIncrease;
	}

    // For if you only are upping the credits for skus.
	public IAPReplacementData(string SkuToReplace, float PercentCoinIncrease, float PercentVipPointIncrease = 1.0f) {
		skuToReplace = SkuToReplace;
		percentCoinIncrease = PercentCoinIncrease;
		percentVipPointIncrease = PercentVipPointIncrease;
	}
}
