/*
 * Drives the tournament sidebar shown during slot play, registered in Awake as a static instance
 * so EndTournament can reset it. Start subscribes to slot machine loads and also runs the handler
 * once, which asks the data manager to maybe start a tournament and opens the bet dialog for
 * eligible players. Every 20th frame while in a slot machine, Update rebuilds the overlay text and
 * visibility from the tournament state. UpdateUi pushes leaderboard responses and tournament data
 * into the ranking section, the prize pool and player labels, and the countdown, and the
 * countdown's completion ends the tournament.
 */
using UnityEngine;

public class TournamentGameUiFCE : MonoBehaviour
{
	/// <summary>
	/// {0:N0} prints a whole number with group separators, so 25000 becomes "25,000" under an
	/// English culture.
	/// </summary>
	public const string BET_TO_GAIN_RANK_TEXT = "Bet {0:N0} or higher to enter jackpot!";
	public const string BET_TO_JOIN_TEXT = "Increase your bet to {0:N0} to join the Tournament!";
	public const string LEVEL_TO_JOIN_TEXT = "Reach level {0} to play in the Tournament!";
	public const string WAITING_FOR_TOURNAMENT = "A tournament will be starting shortly";

	
	public TournamentGameUiRankingSection	_rankingSection;

	/// <summary>
	/// Only fills the level message below; this class makes no level check of its own.
	/// </summary>
	public const int LEVEL_TO_JOIN = 7;
	
	public GameObject 	_messagePanel;
	public GameObject 	_tournamentPanel;
	
	public TextBoxProxy	_tournamentPlayers;
	public TextBoxProxy	_tournamentPrizePool;
	
	public CountdownTimer _tournamentTime;
	
	public CanvasGroup _slotsGroup;
	public Transform _overlay;
	public TextBoxProxy _overlayText;
	
	/// <summary>
	/// Set in Awake, so the latest awakened instance wins; until then it is null, which
	/// EndTournament checks for.
	/// </summary>
	public static TournamentGameUiFCE instance;
	
	public static string FACEBOOK_URL = "http://graph.facebook.com/{0}/picture?type=square";
	public static string GetFacebookPicFilename(string facebookId)
	{
		return string.Format(FACEBOOK_URL, facebookId);
	}

	
	public static void EndTournament()
	{
		if (instance != null)
		{
			instance.ResetUI();
		}
	}
	
	/// <summary>
	/// Clears the labels, the timer and the ranking list, but leaves the overlay and panels as they
	/// are.
	/// </summary>
	private void ResetUI()
	{
		_tournamentPrizePool.text = "0";
		_tournamentPlayers.text = "0";
		_tournamentTime.Reset();
		_rankingSection.ResetUi();
	}
	
	void Awake()
	{
		instance = this;
	}

	TournamentDataManager _tdm;
	void Start()
	{
		_tdm = TournamentDataManager.instance;
		// Calling once after subscribing covers a machine that has already loaded; OnDestroy
		// removes the handler so no load reaches a destroyed object.
		SlotMachine.instance.OnLoad += OnSlotMachineLoad;
		OnSlotMachineLoad();
	}
	void OnDestroy()
	{
		SlotMachine.instance.OnLoad -= OnSlotMachineLoad;
	}
	void OnSlotMachineLoad()
	{
		TournamentDataManager.instance.PotentiallyStartTournament();
		if (TournamentDataManager.instance.CanPlayInTournament())
		{
			UiManager.instance.ShowTournamentBetDialog();
		}
	}
	
	int _showCounter = 0;
	void Update()
	{
		// Throttled to every 20th frame, which is three times a second at 60 fps, and only while a
		// slot machine is on screen.
		if (Time.frameCount % 20 == 0 && UiManager.instance != null && UiManager.instance.InSlotMachine)
		{
			UpdateSidebarOverlay();
		}
	}
	
	public bool PotentiallyShowTournamentInformationSection()
	{
		bool shouldShow = false;
		if (TournamentDataManager.instance.CanPlayInTournament())
		{
			// Alternates between calls: with the counter at 0 the panel is shown and true is
			// returned, and the next call resets the counter and returns false. Ineligible players
			// always get false and leave the counter alone.
			if (_showCounter == 0)
			{
				_showCounter++;
				_messagePanel.SetActive(false);
				_tournamentPanel.SetActive(true);
				shouldShow = true;
			}
			else
			{
				_showCounter = 0;
			}
		}
		return shouldShow;
	}
	
	public void HideTournamentInformationSection()
	{
		_messagePanel.SetActive(true);
		_tournamentPanel.SetActive(false);
	}

	public void UpdateSidebarOverlay()
	{
		bool visible = true;
		string text = string.Empty;
		// Not in a tournament gives the waiting text, and in one but unable to play gives the
		// level text. Eligible players see no overlay while betting, the rank text if they have
		// bet before, and otherwise the join text.
		if (_tdm.InTournament())
		{
			if (_tdm.CanPlayInTournament())
			{
				if (_tdm.IsBettingInTournament (string.Empty))
				{
					visible = false;
				}
				else if (_tdm.HasBetInTournament())
				{
					text = string.Format(BET_TO_GAIN_RANK_TEXT, _tdm.GetMinBetAmount());
				}
				else
				{
					text = string.Format(BET_TO_JOIN_TEXT, _tdm.GetMinBetAmount());
				}
			}
			else
			{
				// The loading slot is hidden in both cases where the player cannot take part.
				_rankingSection._loadingSlot.gameObject.SetActive(false);
				text = string.Format(LEVEL_TO_JOIN_TEXT, LEVEL_TO_JOIN);
			}
		}
		else
		{
			_rankingSection._loadingSlot.gameObject.SetActive(false);
			text = WAITING_FOR_TOURNAMENT;
		}
		UpdateSidebarOverlay(visible, text);
	}
	
	public void UpdateUi(LeaderboardResponse response)
	{
		if (response != null && response.r != null)
		{
			_rankingSection.UpdateUi(response.r);
		}
		
		
		Tournament data = TournamentDataManager._data;
		
		if (data != null)
		{
			// A null response for an eligible player shows the loading slot while the leaderboard
			// is still pending.
			if (response == null && TournamentDataManager.instance.CanPlayInTournament())
			{
				_rankingSection._loadingSlot.gameObject.SetActive(true);
			}
			
			_tournamentPrizePool.text = data.prizePool.ToString("N0");

			// A positive response count takes priority; a count of 0 or no response falls back to
			// data.numPlayers.
			if (response != null && response.c > 0)
			{
				_tournamentPlayers.text = response.c.ToString("N0");
			}
			else
			{
				_tournamentPlayers.text = data.numPlayers.ToString("N0");
			}

			// Restarted on every update with the current start and end times, and completion
			// routes to OnTimerFinished.
			_tournamentTime.StartTimer(data.startTime, data.endTime, OnTimerFinished);
		}
	}

	
	void OnTimerFinished()
	{
		TournamentDataManager.instance.EndTournament(true);
	}

	public Transform GetPointsHitTransform()
	{
		return _rankingSection.GetPointsHitTransform();
	}
	
	public void ConnectedToFacebook(string fbId)
	{
		
	}
	
	public void ShowPaytablePage()
	{
		UiManager.instance.ShowPaytable(PaytablePage.Layout.Tournament, 0);
	}

	public void UpdateSidebarOverlay(bool visible, string text)
	{
		// A visible overlay dims the slots to 30% opacity, and hiding it restores full opacity.
		_slotsGroup.alpha = visible ? 0.3f : 1.0f;
		_overlay.gameObject.SetActive (visible);
		_overlayText.text = text;		
	}
	
	public void SetData(LeaderboardResponse response, Tournament data)
	{
		if (data == null)
		{
			Debug.LogError("Null data in TournamentGameUiTopBar.SetData!");
			return;
		}
	}

	void CalculateTournamentEndingPercent()
	{
		
	}
	
	public void UpdateTime(System.DateTime newTime)
	{
		_tournamentTime.UpdateTime(newTime);
		CalculateTournamentEndingPercent();
	}

	public void UpdatePlayerScore(double score)
	{
		_rankingSection.UpdatePlayerScore(score);
	}
	
	public void HideMessagePanel()
	{
		_tournamentPanel.gameObject.SetActive(false);
		_messagePanel.gameObject.SetActive(true);
	}
	
	public void ShowMessagePanel()
	{
		_messagePanel.gameObject.SetActive(false);
		_tournamentPanel.gameObject.SetActive(true);
	}
	
	public void SetMessageBarData(int numPlayers, double prizePool, string timeLeft)
	{
		_tournamentPlayers.text = numPlayers.ToString("N0");
		_tournamentPrizePool.text = prizePool.ToString("N0");
	}
	
	
	public void InfoButtonPressed()
	{
	}
}
