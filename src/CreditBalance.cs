/*
 * Displays one credit figure (total credits, last win or bet) and animates the shown number toward
 * the real balance. AddCredits and CountDown change _actualCredits at once, then either redraw
 * immediately or start ApplyPendingCredits, which eases the display over a time picked from the
 * change's size relative to the last bet. Each type registers itself in a static field. The
 * total-credits view also loads its balance from saved data and snaps to the persisted coin count
 * when it is within a few coins of it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CreditBalance : MonoBehaviour
{
	public enum CreditBalanceType
	{
		TotalCredits,
		LastWin,
		BetAmount,
		Other,
	}

	public CreditBalanceType _type = CreditBalanceType.TotalCredits;
	public TextBoxProxy _textBox;
	public Transform _coinTarget;

	public float _uiUpdateTime;

	[HideInInspector] public double _displayedCredits = 0;	// The amount being displayed onscreen

	[HideInInspector] public double _actualCredits = 0;		// The "actual" amount of credits. The onscreen displayed amount will move towards this
	[HideInInspector] public double _pendingCredits = 0;		// The amount of pending credits, diff between actual credits and displayed credits

	[HideInInspector] public bool _uiIsUpdating = false;		// Whether the displayed credits are still catching up to the actual credits
	[HideInInspector] public bool _uiUpdateForceStop = false;


	/// <summary>
	/// The value the running animation interpolates from. Immediate additions made during an
	/// animation shift it, so they appear without restarting the coroutine.
	/// </summary>
	[HideInInspector] public double _animStartCredits;

	public float _fitInWidth;

	public Vector3 _maxSize;

	public static CreditBalance instanceTotalCredits;
	public static CreditBalance instanceLastWin;
	public static CreditBalance instanceBetAmount;

	private void Awake()
	{
		switch (_type)
		{
			case CreditBalanceType.LastWin:
				instanceLastWin = this;
				break;
			case CreditBalanceType.TotalCredits:
			{
				instanceTotalCredits = this;
				Brain.instance._credits._view = this;
				break;	
			}
				
			case CreditBalanceType.BetAmount:
				instanceBetAmount = this;
				break;
		}
	}

	private void OnEnable()
	{
		// Re-registers on every enable, so re-enabling this view takes its static slot back from
		// another view of the same type.
		Awake();
	}

	void Start ()
	{
		// A zero here would divide by zero when progress is computed, so it defaults to 1.
		// ApplyPendingCredits overwrites it anyway for the Normal and IAP givers.
		if (_uiUpdateTime == 0)
		{
			_uiUpdateTime = 1;
		}

		if (_type == CreditBalanceType.TotalCredits)
		{
			if (DataPersister.instance == null)
			{
				// DataPersister may not exist yet at Start, so the coroutine polls once per frame
				// until it does and then registers the same callback.
				StartCoroutine(WaitForDataPersisterCor());
			}
			else
			{
				DataPersister.instance.AddOnDataLoadedCallback( LoadFromSavedData );
			}
		}
		else
			Reset();
	}
	
	
	IEnumerator WaitForDataPersisterCor()
	{
		while (DataPersister.instance == null)
			yield return 1;
		DataPersister.instance.AddOnDataLoadedCallback( LoadFromSavedData );
	}


	void LoadFromSavedData( PersistedData data )
	{
		// Clears first, so the saved coin count replaces whatever was shown rather than adding to
		// it.
		Reset();
		switch (_type)
		{
			case CreditBalanceType.TotalCredits:
				AddCredits(data.numCoins, true);
				break;
		}
	}


	public void Reset()
	{
		_pendingCredits = 0;

		_actualCredits = 0;
		_displayedCredits = 0;

		_uiIsUpdating = false;
		_uiUpdateForceStop = false;

		UpdateUiText();
	}
	


	public double GetCredits()
	{
		return _actualCredits;
	}

	/// <summary>
	/// Applies only to the total-credits instance: when the display is within 4 of the persisted
	/// count, the displayed, actual and pending values all snap to it. Example: shown 1,000,003
	/// against a saved 1,000,000 gives cheatAmt 3, so all become 1,000,000.
	/// </summary>
	bool FixRounding()
	{
		if (this == instanceTotalCredits)
		{
			double cheatAmt =  _displayedCredits - DataPersister.instance._data.numCoins;
			if (cheatAmt >= -4 && cheatAmt <= 4)
			{
				_displayedCredits = DataPersister.instance._data.numCoins;
				_actualCredits = _displayedCredits;
				_pendingCredits = 0;
				return true;
			}
		}
		return false;
	}

	public void AddCredits( double amt, bool immediately = false, bool playCoinSounds = false, CreditBalanceModel.Giver giver = CreditBalanceModel.Giver.Normal)
	{
		_actualCredits += amt;

		if (immediately)
		{
			// While an animation runs, the coroutine owns the display, so the amount is folded
			// into its start value instead of being drawn directly.
			if (!_uiIsUpdating)
			{
				_displayedCredits += amt;
				FixRounding();
	            UpdateUiText();
	        }
			else
			{
				_animStartCredits += amt;
			}
		}
		else
		{
			_pendingCredits += amt;
			
			// Only one animation runs at a time. An amount added during it is not in that
			// animation's creditDiff and shows up only when the display snaps to _actualCredits at
			// the end. An inactive object starts nothing and keeps its old display.
			if (!_uiIsUpdating && gameObject.activeInHierarchy)
				StartCoroutine( ApplyPendingCredits(playCoinSounds, giver) );
		}
	}

	public void CountDown( bool immediately = false )
	{
		_actualCredits = 0;
		
		if (immediately)
		{
			_displayedCredits = 0;
			UpdateUiText();
		}
		else
		{
			if (!_uiIsUpdating && gameObject.activeInHierarchy)
				StartCoroutine( ApplyPendingCredits(false, CreditBalanceModel.Giver.Normal) );
		}
	}

	IEnumerator ApplyPendingCredits( bool playCoinSounds, CreditBalanceModel.Giver giver )
	{
		_uiIsUpdating = true;
		_uiUpdateForceStop = false;
		
		float timeStart = Time.time;
		_animStartCredits = _displayedCredits;

		double creditDiff = _actualCredits - _displayedCredits;
		// Any other giver keeps the current _uiUpdateTime.
		switch (giver)
		{
			case CreditBalanceModel.Giver.Normal:
				_uiUpdateTime = AnimationTimeForWinAmount(Mathf.Abs((float)creditDiff));
				break;
			case CreditBalanceModel.Giver.IAP:
				_uiUpdateTime = 2.0f;
				break;
		}
		float lastPlayCoinsSoundsTime = Time.time;
		
		while (true)
		{
			float percent = (Time.time - timeStart)/_uiUpdateTime;
			// Squaring the progress gives an ease-in: halfway through the time, the display has
			// covered a quarter of the difference.
			percent *= percent;

			if (playCoinSounds && Time.time - lastPlayCoinsSoundsTime > 0.1f)
			{
				AudioPlayer.instance.PlayRandomSoundEffect( AudioPlayer.instance._globalAudio._coinHit, 0, SpewManager.instance._coinHitVolume );
				lastPlayCoinsSoundsTime = Time.time;
			}

			if( _uiUpdateForceStop )
				percent = 1;

			double newDisplayedCredits = _animStartCredits + creditDiff * percent;
			
			_pendingCredits = _actualCredits - newDisplayedCredits;
			
			if (percent >= 1)
			{
				_displayedCredits = _actualCredits;
				_pendingCredits = 0;
			}
			else
			{
				_displayedCredits = newDisplayedCredits;
			}
			
			UpdateUiText();

			if (_pendingCredits != 0)
				yield return 0;
			else
				break;
		}

		if (FixRounding())
		{
			UpdateUiText();
		}
		
		_uiIsUpdating = false;

		_animStartCredits = 0;
	}
	
    /// <summary>
    /// Maps winAmount, as a multiple of the last bet, to a duration through step bands. Example:
    /// 150 won on a bet of 100 is ratio 1.5, which gives 3. A ratio of 0 or less falls through to
    /// the 2.5 default.
    /// </summary>
    public static float AnimationTimeForWinAmount(double winAmount)
    {
        float winRatio = (float)( winAmount / SlotMachine.instance._model._lastBetAmount );
        
        float animTime = 2.5f;
        if (winRatio > 0 && winRatio < 0.25f)
        {
            animTime = 0.5f;
        }
        else if (winRatio >= 0.25f && winRatio < 0.5f)
        {
            animTime = 0.75f;
        }
        else if (winRatio >= 0.5f && winRatio < 0.75f)
        {
            animTime = 1;
        }
        else if (winRatio >= 0.75f && winRatio < 1)
        {
            animTime = 1.5f;
        }
        else if (winRatio >= 1 && winRatio < 1.25f)
        {
            animTime = 2;
        }
        else if (winRatio >= 1.25f && winRatio < 1.5f)
        {
            animTime = 2.5f;
        }
        else if (winRatio >= 1.5f && winRatio < 2f)
        {
            animTime = 3;
        }
        else if (winRatio >= 2 && winRatio < 3)
        {
            animTime = 3.5f;
        }
        else if (winRatio >= 3 && winRatio < 4)
        {
            animTime = 4;
        }
        else if (winRatio >= 4 && winRatio < 5)
        {
            animTime = 5;
        }
        else if (winRatio >= 5 && winRatio < 10)
        {
            animTime = 10;
        }
        else if (winRatio >= 10 && winRatio < 25)
        {
            animTime = 15;
        }
        else if (winRatio >= 25)
        {
            animTime = 30;
        }
        return animTime;
    }

    /// <summary>
    /// True only when the win is more than five times the last bet.
    /// </summary>
    public static bool PlayCoinsLoopSoundForWinAmount(double winAmount)
    {
        float winRatio = (float)( winAmount / SlotMachine.instance._model._lastBetAmount );
        return winRatio > 5;
    }
	
	public void StopCreditsAnimation()
	{
		if( _uiIsUpdating )
			_uiUpdateForceStop = true;
	}

	private void UpdateUiText()
	{
		// Fractions are truncated rather than rounded, and the number is shown with group
		// separators.
		string s = System.Math.Truncate(_displayedCredits).ToString("N0");
		if (_textBox != null)
		{
			_textBox.text = s;
		}
	}
}
