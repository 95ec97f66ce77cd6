/*
 * Fills one coin-store package row from an IAPPackageData and passes its buy button to the store
 * screen. SetPackageData keeps the data and writes the credit, bonus, VIP point and price labels.
 * Where IAPManager holds a localized store price for the sku it uses that, and otherwise a
 * currency-formatted dollar price. The discount section with the old price appears only when the
 * data has both a positive discount and an old sku. SetHighlight toggles the hot tag and swaps
 * each listed image between its normal and highlight sprites.
 */
using UnityEngine;
using UnityEngine.UI;

public class IAPPackage : MonoBehaviour
{
	/// <summary>
	/// Pairs a UI image with its normal and highlighted sprites; Highlight and UnHighlight just
	/// assign one of them to the image.
	/// </summary>
	[System.Serializable]
	public struct HighlightImage
	{
		public Image _elementImage;
		public Sprite _normal;
		public Sprite _highlight;

		public void Highlight() { _elementImage.sprite = _highlight; }
		public void UnHighlight() { _elementImage.sprite = _normal; }
	}

	public IAPPackageData		_data;

	public TextBoxProxy		_baseCreditAmount;
	public TextBoxProxy		_percentBonus;
	public TextBoxProxy		_totalCredits;
	public TextBoxProxy		_beforeDollarPrice;
	public TextBoxProxy		_dollarPrice;
	public TextBoxProxy		_vipPoints;
	public GameObject		_discountBanner;
	public GameObject		_discountPriceSection;
	public TextBoxProxy		_discountPercent;

	public Transform			_t;
	public RectTransform		_hotTag;

	public HighlightImage[] _highlightImages;

	void Awake()
	{
		// Caches the transform here because IAPScreen reads _t right after Instantiate to parent
		// the row.
		_t = transform;
	}

	public void BuyButtonClicked()
	{
		// Goes through the screen singleton, so an IAPScreen must have set instance before any row
		// can be bought.
		IAPScreen.instance.SelectPackageAndPurchase(this);
	}

	public void SetPackageData(IAPPackageData data, int idx)
	{
		VipManagerModel vipModel = Brain.instance._vipManagerModel;

		// _data is assigned before the optional labels, so later sku lookups and purchases see
		// this package even when some labels are missing.
		_data = data;
		// '##,#' groups thousands, so 25000 becomes 25,000.
		_baseCreditAmount.text = data.baseCreditAmount.ToString("##,#");

        if (_percentBonus != null)
        {
			// Shows the bonus beyond 100% of the base. With percentBonus 1.2 and a VIP multiplier
			// of 0.1, 1.2 × 1.1 − 1 = 0.32, which '#00%' prints as 32% (it multiplies by 100 and
			// pads to two digits).
			float finalPercent = (data.percentBonus * (1.0f + vipModel.GetCurrentCoinPackageMultiplier())) - 1.0f;
			if (data.percentSaleBonus > 0)
            {
				// The sale bonus is shown as a second term, e.g. '32% + 50%', because
				// FinalCoinAmount adds it separately.
				_percentBonus.text = string.Format("{0} + {1}", finalPercent.ToString("#00%"), data.percentSaleBonus.ToString("#00%"));
            }
			else
            {
				_percentBonus.text = finalPercent.ToString("#00%");
			}

        }

		if (_vipPoints != null)
        {
            // N0 rounds to a whole number with group separators.
            _vipPoints.text = (data.vipPoints * vipModel.GetCurrentVipPointMultiplier()).ToString("N0");
        }

        if (_totalCredits != null)
		{
			_totalCredits.text = data.FinalCoinAmount(Brain.instance._vipManagerModel).ToString("##,#");
		}

		// A store-supplied price string takes priority; the configured dollarPrice is a fallback
		// formatted in the current culture's currency.
		if (data == null || string.IsNullOrEmpty(data.sku))
        {
			_dollarPrice.text = "??";
        }
		else if (IAPManager.instance != null && IAPManager.instance._skuPrices != null
			&& IAPManager.instance._skuPrices.ContainsKey(data.sku))
		{
			_dollarPrice.text = IAPManager.instance._skuPrices[data.sku];
        }
        else
        {
			_dollarPrice.text = string.Format ("{0:C}", data.dollarPrice);
		}

        // The discounted layout needs both a positive percentDiscount and an oldSku to price the
        // struck-out amount.
        if (data.percentDiscount <= 0 || string.IsNullOrEmpty(data.oldSku))
        {
            if (_discountPriceSection != null)
            {
                _discountPriceSection.gameObject.SetActive(false);
            }
            if (_beforeDollarPrice != null)
            {
                _beforeDollarPrice.gameObject.SetActive(false);
            }
        }
        else
        {
            if (_beforeDollarPrice != null)
			{
				if(IAPManager.instance != null && IAPManager.instance._skuPrices != null
					&& IAPManager.instance._skuPrices.ContainsKey (data.oldSku))
				{
					_beforeDollarPrice.text = IAPManager.instance._skuPrices[data.oldSku];
				}
				else
				{
	                _beforeDollarPrice.text = string.Format ("{0:C}", data.oldDollarPrice);
				}
			}
            if (_discountBanner != null)
            {
                _discountBanner.gameObject.SetActive(true);
                // percentDiscount is printed as stored, so a value of 20 reads '20% OFF'.
                _discountPercent.text = string.Format("{0}% OFF", data.percentDiscount);
            }
        }
	}

	public void SetHighlight(bool highlight)
	{
		if (_hotTag != null)
		{
			_hotTag.gameObject.SetActive(highlight);
        }

        // The hot tag is optional, but _highlightImages must be assigned, even if empty, for this
        // loop.
        foreach (HighlightImage highlightImage in _highlightImages)
		{
			if (highlight)
			{
				highlightImage.Highlight();
			}
			else
			{
				highlightImage.UnHighlight();
			}
        }
	}
}
