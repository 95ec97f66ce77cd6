/*
 * Describes one coin package and holds the coin arithmetic the store uses. It carries base
 * credits, bonus multipliers, prices and store skus. The constructor derives baseSku and sku from
 * the whole-dollar part of the price. The coin methods combine percentBonus with the VIP coin
 * multiplier from a VipManagerModel. Equality and hashing use every field except totalCredits and
 * noMultiplier, so packages that differ only in those compare equal.
 */
using UnityEngine;

[System.Serializable]
public class IAPPackageData: System.IEquatable<IAPPackageData>
{
	public int packageType;
	public float baseCreditAmount;
	public float percentBonus;
	public float percentSaleBonus; 	// Sale bonus is separate from regular extra credits.
	public float percentDiscount;
	public float totalCredits;
	public float dollarPrice;
	public float oldDollarPrice;
	public string sku;
	public string oldSku; // to display for discounts
	public string baseSku;
	public float vipPoints;
	public bool noMultiplier;

	public IAPPackageData(int PackageType, float BaseCreditAmount, float PercentBonus, float DollarPrice, float VipPoints)
	{
		this.packageType = PackageType;
		this.baseCreditAmount = BaseCreditAmount;
		this.percentBonus = PercentBonus;
		dollarPrice = DollarPrice;
		// FloorToInt keeps the whole dollars, so a price of 4.99 gives baseSku 'coin4_99', and sku
		// starts as the same string.
		int priceWhole = Mathf.FloorToInt(DollarPrice);
		baseSku = string.Format ("coin{0}_99", priceWhole);
		sku = string.Empty + baseSku;
		vipPoints = VipPoints;
	}

	public float FinalCoinAmount(VipManagerModel model)
	{
		// noMultiplier skips every bonus, the sale bonus included, and returns the bare base
		// credits.
		if (noMultiplier)
		{
			return baseCreditAmount;
		}
		// percentBonus multiplies the base credits and is not a share of them. Base 1000,
		// percentBonus 1.2, VIP multiplier 0.1 and sale bonus 0.5 give 1000 × (1.32 + 0.5) = 1820.
		float finalPercentBonus = (percentBonus * (1.0f + model.GetCurrentCoinPackageMultiplier())) + percentSaleBonus;
		return baseCreditAmount * finalPercentBonus;
	}
	public float GetRawFinalCoinAmount()
	{
		// The same product without VIP or sale bonus: 1000 × 1.2 = 1200.
		return baseCreditAmount * percentBonus;
	}

	public float GetValueAddCoinAmount()
	{
		// The sale bonus is a share of the base credits, added on top of the package's coins.
		return baseCreditAmount * percentSaleBonus;
	}

	/// <summary>
	/// Returns only the coins the VIP multiplier adds: 1.1 × 1200 − 1200 = 120. Raw 1200 plus VIP
	/// 120 plus sale 500 matches FinalCoinAmount's 1820.
	/// </summary>
	public float GetVipAddCoinAmount(VipManagerModel model)
	{
		float rawPackageCoins = GetRawFinalCoinAmount();
		float bonusPackageCoins = (1.0f + model.GetCurrentCoinPackageMultiplier()) * rawPackageCoins;
		return bonusPackageCoins - rawPackageCoins;
	}
	
	public override int GetHashCode()
	{
		// XOR of the field hashes over the same fields Equals compares, so equal packages hash
		// alike.
		return packageType ^ 
			baseCreditAmount.GetHashCode() ^ 
			percentBonus.GetHashCode() ^ 
			percentSaleBonus.GetHashCode() ^ 
			percentDiscount.GetHashCode() ^ 
			dollarPrice.GetHashCode() ^ 
			oldDollarPrice.GetHashCode() ^ 
			(sku == null ? 0 : sku.GetHashCode()) ^
			(oldSku == null ? 0 : oldSku.GetHashCode()) ^ 
			(baseSku == null ? 0 : baseSku.GetHashCode()) ^
		    vipPoints.GetHashCode();
	}

	public override bool Equals(object obj)
	{
		// Requires an exact type match, so a subclass instance never equals a plain
		// IAPPackageData.
		if (obj == null || GetType() != obj.GetType()) return false;
		IAPPackageData d = (IAPPackageData) obj;
		return Equals (d);
	}

	public bool Equals (IAPPackageData data)
	{
		if (data == null) return false;
		// Floats compare with ==, so prices and bonuses must match exactly.
		return data.packageType == packageType &&
			data.baseCreditAmount == baseCreditAmount &&
			data.percentBonus == percentBonus &&
			data.percentSaleBonus == percentSaleBonus &&
			data.percentDiscount == percentDiscount &&
			data.dollarPrice == dollarPrice &&
			data.oldDollarPrice == oldDollarPrice &&
			string.Equals(data.sku, sku) &&
			string.Equals (data.oldSku, oldSku) &&
			string.Equals (data.baseSku, baseSku) &&
			data.vipPoints == vipPoints;
	}
}
