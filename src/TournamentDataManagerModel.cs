/*
 * Holds one tournament's client state: data, leaderboard ranks, history, payouts, last sent score
 * and bet, and refresh times. It also provides static display helpers. GotTournamentRanks fills in
 * guest names and pictures derived from each rank's guid hash before storing the array. Other
 * helpers build rank ordinals, icon paths and check whether tuning data and the player's XP level
 * unlock tournaments.
 */
using System;
using Com.Ixreria.Wheelhouse.ClientData;
using JsonFx.Json;
using Com.JalteRio.EchoNest;
using com.JalteRio.Slots;
using UnityEngine;

public class TournamentDataManagerModel
{
	public const int TOURNAMENT_REFRESH_TIME_SECONDS = 15;
	public const int TOURNAMENT_REFRESH_LONG_TIME_SECONDS = 15;
	public const int NUM_TOURNAMENT_SLOTS = 4;
	public const int NUM_GUEST_PICTURES = 8;
	public const int PAYOUT_REQUEST_SECONDS = 15;
	public const float TIME_BETWEEN_CHECK_ENDED_TOURNAMENTS = 10f;
	public const float SEND_SCORE_TIME = 37f;
	public const float GET_PROGRESSIVE_DATA_TIME = 5f;
	public const float END_OF_TOURNAMENT_UPDATE_TIME = 5f;
	public const float POST_PROGRESSIVE_SCORE_UPDATE_TIME = 5f;
	public const float TOURNAMENT_POST_SCORE_UPDATE_TIME = 2.5f;
	public const float TOURNAMENT_RESULTS_SCREEN_TIMER = 5f;

	public string name;

	public Tournament _data = null;
	public LeaderboardRank[] _leaderboardRanks = null;
	public TournamentUserScore[] _tournamentHistory = null;
	public TournamentPayoutLevel[] _payouts = null;
	public double _lastSentScore = 0d;
	public double _lastSentBet = 0d;	
	public double _lastUpdateScore = 0d;
	public TournamentUserScore _finalUserScore;
	public DateTime _timeLastPayoutsSent;
	public DateTime _timeLastTournamentRefresh;
	
	private float _progressiveGiftExpirationTime;
	
	/// <summary>
	/// Edits the given array in place and keeps that same array. Only blank names are replaced, but
	/// every rank, named or not, gets a guest picture.
	/// </summary>
	public void GotTournamentRanks(LeaderboardRank[] ranks)
	{
		for (int i = 0; i < ranks.Length; i++)
		{
			if (string.IsNullOrEmpty(ranks[i].n))
			{
				ranks[i].n = GetGuestName(ranks[i].g);
			}
			ranks[i].guestPicture = GetGuestPictureName(ranks[i].g);
		}
		_leaderboardRanks = ranks;
	}

	/// <summary>
	/// Takes the hash's absolute value as digits, pads it with zeros to at least five characters
	/// and keeps the first four; hash 123 becomes "12300", giving "Guest 1230".
	/// </summary>
	public static string GetGuestName(string guid)
	{
		string s = Math.Abs(guid.GetHashCode()).ToString();
		while (s.Length < 5)
			s += "0";				
		return string.Format("Guest {0}", s.Substring(0,4));
	}

	/// <summary>
	/// The picture index is the absolute hash modulo 8, so it runs 0 to 7; hash 21 gives "guest-5".
	/// </summary>
	public static string GetGuestPictureName(string guid)
	{
		int hash = Math.Abs(guid.GetHashCode());
		return string.Format("guest-{0}", hash % NUM_GUEST_PICTURES);
	}
	
	/// <summary>
	/// Subtracts 100 until the rank is at most 100, so 112 becomes 12 ("th"), 101 becomes 1 ("st")
	/// and 100 stays ("th"). Ranks 11 to 13 are exceptions to the last-digit rule.
	/// </summary>
	public static string GetEndingForRank(long rank)
	{
		while (rank > 100)
			rank -= 100;

		if (rank >= 11 && rank <= 13)
			return "th";
		if (rank % 10 == 1)
			return "st";
		if (rank % 10 == 2)
			return "nd";
		if (rank % 10 == 3)
			return "rd";
		return "th";
	}
	
	/// <summary>
	/// Ranks below 1000 get an ordinal suffix. Larger ones get digit grouping from the current
	/// culture and no suffix, for example "12,345" under en-US.
	/// </summary>
	public static string GetEndedRank(long rank, bool addEndingEvenForHugeRanks = false)
	{
		if (rank < 1000 || addEndingEvenForHugeRanks)
		{
			string thing = rank.ToString() + GetEndingForRank(rank);
			return thing;
		}
		else
		{
			const string format = "N0";
			return rank.ToString(format);
		}
	}
	
	public static string IconFilenameForTheme(string theme)
	{
		return string.Format("images/Tournaments/icon_{0}.png", theme);
	}

	/// <summary>
	/// True only when tuning data is loaded, its tournaments level is positive and the player's
	/// xpLevel is at least that level; a level of 10 with xpLevel 9 gives false.
	/// </summary>
	public static bool TournamentsUnlocked()
	{
		return TuningDataManager._data != null
		    && TuningDataManager._data.tournaments > 0
		    && TuningDataManager._data.tournaments <= DataPersister.instance._data.xpLevel;
	}
}
