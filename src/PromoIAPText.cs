/*
 * Fills a price label template from the promo's first IAP package. The text is checked every
 * frame, but it is rebuilt only when the VIP-adjusted coin amount changes. Placeholder {0} takes
 * the dollar price, {1} the coin amount and {2} the bonus percent.
 */
using UnityEngine;
using System;
using TMPro;

[RequireComponent (typeof(TextMeshProUGUI))]
public class PromoIAPText : MonoBehaviour {

    public Promo _promo;
    protected TextMeshProUGUI _text;
    protected IAPPackageData _package;
    string _originalText;
    int _tempAmount = -1;
    int _currentAmount = -1;
    
    void Awake(){
        if(_promo == null){
            Debug.LogError("No promo referened in "+gameObject.name );
        }

        _text = GetComponent<TextMeshProUGUI>();
        _originalText = _text.text;
        _package = _promo._iapPackageDatas[0];

        if(_package == null)
        {
            Debug.LogError("Promo does not contain an iAP package!");
        }
    }

    void Start()
    {
        _originalText = _text.text;
    }

    void Update()
    {
        UpdateLabel();
    }

    void UpdateLabel(){
        if(!Brain.instance.isActiveAndEnabled) return;

        // The cast truncates the amount. Because _currentAmount starts at -1, the first active
        // frame always writes the text, as long as the amount is not -1. Template "{1} coins for
        // ${0}" with amount 5000 becomes "5000 coins for $" followed by the price.
        int newAmount = (int)_package.FinalCoinAmount(Brain.instance._vipManagerModel);
        if(newAmount != _currentAmount)
        {
            _text.text = _originalText.Replace("{0}",_package.dollarPrice.ToString()).Replace("{1}",newAmount.ToString()).Replace("{2}",_package.percentBonus.ToString());
            _currentAmount = newAmount;
        }
    }
}
