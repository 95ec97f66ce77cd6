/*
 * A promo countdown label. Start computes the expiry moment once. Each frame, one time component
 * (seconds, minutes or hours, set by TypeOfTime) is written as two digits in place of _replaceText
 * in the original template. Several of these labels can be combined to form hh:mm:ss.
 */
using UnityEngine;
using System;
using TMPro;

[RequireComponent (typeof(TextMeshProUGUI))]
public class PromoTimerText : MonoBehaviour {

    public Promo _promo;
    protected TextMeshProUGUI _text;
    protected IAPPackageData _package;
    string _originalText;
    public TimeType TypeOfTime;
    [HideInInspector]
    public DateTime _promoExpiresAt;
    public string _replaceText = string.Empty;

    public enum TimeType {
        Seconds,
        Minutes,
        Hours
    }
    
    void Awake(){
        if(_promo == null){
            Debug.LogError("No promo referened in "+gameObject.name );
        }

        _text = GetComponent<TextMeshProUGUI>();
        _originalText = _text.text;
    }

    void Start()
    {
        _originalText = _text.text;
        // The sum is passed as ticks, in 100 ns units, so both values must be tick counts. The
        // result is compared against UtcNow.
        _promoExpiresAt =  new DateTime(_promo._timer._startTime + _promo._response.ShowTime);
    }

    void Update()
    {
        UpdateLabel();
    }

    void UpdateLabel(){
        if(_promo == null) 
        {
            SetText(new TimeSpan());
            return;
        }
        SetText((_promoExpiresAt - DateTime.UtcNow));
    }

    void SetText(TimeSpan timeLeft){
        // Once expired, the remaining time is clamped to zero, so the label shows "00".
        if(timeLeft.TotalMilliseconds < 0){
            timeLeft = TimeSpan.Zero;
        }
        string val = "99";
        // Each case shows a component, not a total. For 1h 5m 30s left, Seconds shows "30",
        // Minutes "05" and Hours "01". With 26 hours left, Hours shows "02", because whole days
        // are not included.
        switch(TypeOfTime){
            case TimeType.Seconds:
                val = timeLeft.Seconds.ToString("00");
                break;
            case TimeType.Minutes:
                val = timeLeft.Minutes.ToString("00");
                break;
            case TimeType.Hours:
                val = timeLeft.Hours.ToString("00");
                break;
            default:
                break;
        }

        _text.text = _originalText.Replace(_replaceText,val);
    }
}
