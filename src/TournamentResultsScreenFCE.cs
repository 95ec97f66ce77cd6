using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The result of an ended tournament: shows the coin and experience prizes, and on collect gives
/// them, claims the tournament's prize gifts and drops the result from the unclaimed list.
/// </summary>
public class TournamentResultsScreenFCE : FullScreenWindow
{
    public static TournamentResultsScreenFCE instance;

    public TextBoxProxy _coinPrizeText;
    public TextBoxProxy _xpPrizeText;

    private TournamentUserScore _data;
    private bool _collected;

    public override void Awake()
    {
        instance = this;
        base.Awake();
    }

    public override void Start()
    {
        base.Start();
        DoneLoading();
    }

    /// <summary>
    /// Sets the result shown. Called on the prefab after the screen was made from it, so it is
    /// handed on to the screen that is up.
    /// </summary>
    public void SetData(TournamentUserScore data)
    {
        if (instance != null && instance != this)
        {
            instance.SetData(data);
            return;
        }
        _data = data;
        if (data == null)
            return;
        if (_coinPrizeText != null)
            _coinPrizeText.text = data.coinPrize.ToString("N0");
        if (_xpPrizeText != null)
            _xpPrizeText.text = data.xpPrize.ToString("N0");
    }

    public void CollectClicked()
    {
        if (_collected)
            return;
        _collected = true;

        if (_data != null)
        {
            Brain brain = Brain.instance;
            if (_data.coinPrize > 0)
                brain._credits.AddCredits(_data.coinPrize, true);
            if (_data.xpPrize > 0)
                brain._xp.AddExperienceRaw(_data.xpPrize, true);

            List<FreeGifts> gifts = _data.giftList;
            if ((gifts == null || gifts.Count == 0) && !string.IsNullOrEmpty(_data.gifts))
                gifts = _data.ParseGifts().freeGifts;
            if (gifts != null)
            {
                foreach (FreeGifts gift in gifts)
                {
                    if (gift != null && !gift.claimed)
                        gift.ClaimGiftComplete(true);
                }
            }

            DataPersister.instance._log.playedTournament = true;
            TournamentDataManager.instance.RemoveTournamentFromCheckingList(_data.key, true);
        }
        Hide(true);
    }

    /// <summary>Closing any other way collects too.</summary>
    public override void Hide()
    {
        if (!_collected)
            CollectClicked();
        else
            base.Hide();
    }
}
