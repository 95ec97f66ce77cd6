/*
 * Keeps the player's coin balance in the persisted data and reports changes. The constructor waits
 * for the data to load, and AddCredits then adjusts the stored totals and optionally notifies the
 * UI.
 */
using FC;
using System;

public class CreditBalanceModel {

	private PersistedData _pd;				// we update this player data using this class as an intermediary
	public double _startCredits;			// where are we starting from?
	public CreditBalance _view;				// UI credit display
    public event Action<double, double> _onCreditsSubtracted;

	

    public enum Giver
    {
        Normal,
        IAP
    }

	public CreditBalanceModel()
	{
		DataPersister.instance.AddOnDataLoadedCallback(OnDataLoaded);
	}

	/*
	 * 
	 *  PRIVATE FUNCTIONS
	 * 
	 */

	void OnDataLoaded(PersistedData pd)
	{
		_pd = pd;
		_startCredits = pd.numCoins;
	}

	/*
	 * 
	 *  PUBLIC FUNCTIONS
	 * 
	 */
	public void AddCredits(double amt, bool addToView = false, Giver giver = Giver.Normal)
	{
		_pd.numCoins += amt;

        bool creditSubtracted = false;

        // Only gains raise the lifetime total. Zero and negative amounts both take the else
        // branch, so AddCredits(-50) raises the event with 50 and the new balance, and
        // AddCredits(0) raises it with 0.
        if (amt > 0)
        {
            _pd.numCoinsEver += amt;
        }
        else
        {
            OnCreditsSubtracted(amt * -1, _pd.numCoins);
            creditSubtracted = true;
        }
		
		if (addToView && _view != null)
		{
            _view.AddCredits(amt, creditSubtracted, false, giver);
		}
	}

    public void OnCreditsSubtracted(double subtractedAmount, double newTotal)
    {
        if (_onCreditsSubtracted != null)
        {
            _onCreditsSubtracted(subtractedAmount, newTotal);
        }
    }
}
