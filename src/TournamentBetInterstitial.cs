using UnityEngine;

/// <summary>
/// Offered when a slot machine with a tournament opens: the player picks the tournament's minimum
/// bet, a middle bet, or a bet below the minimum (not joining). selectedBetAmount says whether a
/// tournament bet was chosen; after one, the Facebook identity screen may follow.
/// </summary>
public class TournamentBetInterstitial : FullScreenWindow
{
    public static TournamentBetInterstitial instance;
    public static bool selectedBetAmount;

    public TextBoxProxy _minBetText;
    public TextBoxProxy _midBetText;

    public override void Awake()
    {
        instance = this;
        base.Awake();
    }

    public override void Start()
    {
        base.Start();
        TournamentDataManager tdm = TournamentDataManager.instance;
        double[] bets = SlotMachine.instance._model._betAmounts;
        if (_minBetText != null)
            _minBetText.text = tdm.GetMinBetAmount().ToString("N0");
        if (_midBetText != null)
            _midBetText.text = bets[tdm.GetMidBetIndex()].ToString("N0");
        DoneLoading();
    }

    public void MinBetClicked()
    {
        SelectBet(TournamentDataManager.instance.GetMinBetIndex(), true);
    }

    public void MidBetClicked()
    {
        SelectBet(TournamentDataManager.instance.GetMidBetIndex(), true);
    }

    public void NoThanksClicked()
    {
        SelectBet(TournamentDataManager.instance.GetNonValidTournamentBet(), false);
    }

    void SelectBet(int betIndex, bool joinTournament)
    {
        SlotMachine machine = SlotMachine.instance;
        machine.ChangeBetIndex(betIndex - machine._model._currentBetAmountIndex);
        selectedBetAmount = joinTournament;
        if (joinTournament)
            AddOnCloseCallback(TournamentDataManager.instance.PotentiallyShowFacebookIdentityScreen);
        Hide(true);
    }
}
