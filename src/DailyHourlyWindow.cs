/*
 * Shows the breakdown of a daily or hourly reward as four bars (base, played-yesterday, VIP and
 * total) that fly in one after another while counters run up to each amount. SetValues is called
 * once after the window is instantiated: it stores the amounts, switches the headings for hourly
 * rewards, hides rows that do not apply and starts the animations. Closing the window triggers the
 * real grant through DailyGiftController or Bonus, and the window hides only when that grant's
 * coin spew calls back.
 */
using UnityEngine;
using FC;
using TMPro;
using UnityEngine.UI;
using Holoville.HOTween.Core;
using Holoville.HOTween;

public class DailyHourlyWindow : FullScreenWindow
{
	[SerializeField] private TextMeshProUGUI _dailyHourlyHeadingText;
	[SerializeField] private TextMeshProUGUI _returnHeadingText;
	[SerializeField] private TextMeshProUGUI _baseAmtText;
	[SerializeField] private TextMeshProUGUI _returnAmtText;
	[SerializeField] private TextMeshProUGUI _bonusAmtText;
	[SerializeField] private TextMeshProUGUI _totalText;
	[SerializeField] private TextMeshProUGUI _bonusTypeText;
	[SerializeField] private TextMeshProUGUI _vipText;
	[SerializeField] private Image _vipCrownImage;
	[SerializeField] private GameObject _returnCheckMark;
	[SerializeField] private GameObject _returnXMark;
	[SerializeField] private GameObject _hiddenReturn;
	[SerializeField] private GameObject _returnVFX;
	[SerializeField] private GameObject _hiddenBonus;
	[SerializeField] private GameObject _vipVFX;
	[SerializeField] private GameObject _collectButton;
	[SerializeField] private GameObject _dailyBonusBar;
	[SerializeField] private GameObject _playedYesterdayBar;
	[SerializeField] private GameObject _vipLevelBar;
	[SerializeField] private GameObject _totalBar;
	[SerializeField] private Transform _coinSpew;
    [SerializeField] private FCSoundClip _slideSFX;

    private float _baseAmt;
	private float _bonusAmt;
	private float _returnAmt;
    private float _totalAmt;

	[SerializeField] private GameObject _tinkerBellContainer;
	private bool _isHourly;
    private bool _isClosing;

	/// <summary>
	/// Marks the window as shown without calling base.Start.
	/// </summary>
	public override void Start()
	{
		_shown = true;
	}

	public void SetValues(float baseAmt, float bonusAmt, float returnAmt, bool isHourly)
	{
		_baseAmt = baseAmt;
		_bonusAmt = bonusAmt;
		_returnAmt = returnAmt;
        // The total is the plain sum of the three amounts, for example 100 + 0 + 100 = 200.
        _totalAmt = baseAmt + bonusAmt + returnAmt;

		transform.localPosition = new Vector3(512.8f, 267f, 0);
		transform.localScale = Vector3.one;

		// Only the hourly case rewrites these texts; the daily case keeps whatever the fields
		// already hold.
		if (isHourly)
		{
			_isHourly = true;
			_dailyHourlyHeadingText.text = "HOURLY BONUS!";
			_bonusTypeText.text = "Hourly Bonus";
		}

		// At level 0, the VIP row is covered by its hidden overlay and its effect is switched off;
		// otherwise the row shows the level name and the crown.
		if (Brain.instance._vipManagerModel.GetCurrentLevel() > 0)
		{
			_vipText.text = "VIP " + Brain.instance._vipManagerModel.GetCurrentVipLevelName();
			_vipCrownImage.sprite = VipManagerView.instance.GetBigSpriteForVipLevel(Brain.instance._vipManagerModel.GetCurrentLevel());
		}
		else
		{
			_hiddenBonus.SetActive(true);
			_vipVFX.SetActive(false);
		}

		// The controller passes either 0 or the fixed bonus here, so a zero return amount shows an
		// X mark and no heading.
		if (returnAmt == 0)
		{
			_hiddenReturn.SetActive(true);
			_returnHeadingText.text = string.Empty;
			_returnXMark.SetActive(true);
			_returnVFX.SetActive(false);
		}
		else
		{
			_returnCheckMark.SetActive(true);
		}
		StartAnimations();
	}

	/// <summary>
	/// HOTween.From moves each object from the given offset back to where it currently sits. The
	/// heading, the side figure and the base bar start at 0 s, the played-yesterday bar at 1.2 s,
	/// the VIP bar at 2.15 s, and the total bar and collect button at 3.1 s. Each counter starts
	/// with the same delay as its bar.
	/// </summary>
	private void StartAnimations()
	{
		HOTween.From(_collectButton.transform, 1.2f, new TweenParms()
		.Prop("position", new Vector3(_collectButton.transform.position.x, _collectButton.transform.position.y - 300, _collectButton.transform.position.z)).Delay(3.1f));

		HOTween.From(_dailyHourlyHeadingText.transform, 1.2f, new TweenParms()
		.Prop("position", new Vector3(_dailyHourlyHeadingText.transform.position.x, _dailyHourlyHeadingText.transform.position.y + 450, _dailyHourlyHeadingText.transform.position.z))
		.Ease(EaseType.EaseOutBack, 0.8f));

		RectTransform tinkerBell = _tinkerBellContainer.GetComponent<RectTransform>();
		// Places the container at 140 units plus minus half of Brain._screenWidth (for example x =
		// −372 when that width is 1024), and then it slides in from 500 units further left.
		tinkerBell.anchoredPosition = new Vector2(-1 * Brain._screenWidth * 0.5f + 140, tinkerBell.anchoredPosition.y);
		HOTween.From(tinkerBell, 1.2f, new TweenParms()
		.Prop("position", new Vector3(_tinkerBellContainer.transform.position.x - 500, _tinkerBellContainer.transform.position.y, _tinkerBellContainer.transform.position.z))
		.Ease(EaseType.EaseOutQuad));

		// The start x is Screen.width + 800, so each bar enters from beyond the right edge, and
		// the slide sound plays as its tween starts.
		HOTween.From(_dailyBonusBar.transform, 1.2f, new TweenParms()
        .Prop("position", new Vector3(Screen.width + 800, _dailyBonusBar.transform.position.y, _dailyBonusBar.transform.position.z))
		.Ease(EaseType.EaseOutBack, 1f)
		.OnStart(PlayFlyInSFX));

		StartCountingCoins(_baseAmtText, _baseAmt, 0.25f);

		HOTween.From(_playedYesterdayBar.transform, 0.7f, new TweenParms()
		.Prop("position", new Vector3(Screen.width + 800, _playedYesterdayBar.transform.position.y, _playedYesterdayBar.transform.position.z))
		.Delay(1.2f)
		.Ease(EaseType.EaseOutBack, 1f)
		.OnStart(PlayFlyInSFX));

		StartCountingCoins(_returnAmtText, _returnAmt, 1.2f);

		HOTween.From(_vipLevelBar.transform, 0.7f, new TweenParms()
		.Prop("position", new Vector3(Screen.width + 800, _vipLevelBar.transform.position.y, _vipLevelBar.transform.position.z))
		.Delay(2.15f)
		.Ease(EaseType.EaseOutBack, 1f)
		.OnStart(PlayFlyInSFX));

		StartCountingCoins(_bonusAmtText, _bonusAmt, 2.15f);

		HOTween.From(_totalBar.transform, 0.7f, new TweenParms()
		.Prop("position", new Vector3(Screen.width + 800, _totalBar.transform.position.y, _totalBar.transform.position.z))
		.Delay(3.1f)
		.Ease(EaseType.EaseOutBack, 1f)
		.OnStart(PlayFlyInSFX));
        StartCountingCoins(_totalText, _totalAmt, 3.1f);
    }

	public void CloseDailyHourlyWindow()
	{
        // This flag stops a second tap from requesting a second grant while the first one is
        // spewing.
        if (!_isClosing)
        {
            _isClosing = true;

            // CloseDHWindow is passed as the spew-finished callback, so the window stays up until
            // the coins have landed.
            if (!_isHourly)
            {
                DailyGiftController.instance.GetGift(_coinSpew, CoinSpewType.Normal, CloseDHWindow);
            }
            else
            {
                Bonus.instance.GetBonus(_coinSpew, CoinSpewType.Normal, CloseDHWindow);
            }
        }
	}

	void CloseDHWindow()
    {
        // After a daily reward, a ready hourly bonus opens its own window straight away.
        if (!_isHourly && Bonus.instance._IsBonusReady)
        {
            DailyHourlyGiftController._instance.OpenHourlyBonus();
        }

        AudioPlayer.instance.PlaySoundEffect(AudioPlayer.instance._globalAudio._menuPageSlideLeft);
        Hide();
    }

	private void StartCountingCoins(TextMeshProUGUI text, float maxAmt, float delay)
	{
		// Each call adds a new BonusAmountCounter component to the text's object.
		BonusAmountCounter bac = text.gameObject.AddComponent<BonusAmountCounter>();
		bac.StartCounting(maxAmt, delay);
	}


	private void PlayFlyInSFX()
	{
		AudioPlayer.instance.PlaySoundEffect(_slideSFX);
	}
}
