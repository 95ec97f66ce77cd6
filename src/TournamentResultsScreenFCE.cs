using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The result of an ended tournament: shows the coin and experience prizes, and on collect gives
/// them, claims the tournament's prize gifts and drops the result from the unclaimed list. Opened
/// without a result (as the tournament's time runs out), it shows the final score once it is back.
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

    void Update()
    {
        TournamentDataManager tdm = TournamentDataManager.instance;
        if (_data == null && !_collected && tdm._finalUserScore != null && !tdm._awaitingFinalResponse)
            SetData(tdm._finalUserScore);
    }

    public void SetData(TournamentUserScore data)
    {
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
