/*
 * Keeps per-tournament score, bet, rank, end-time and statistic caches keyed by tournament key,
 * exchanges them with the server through RemoteSaves, and passes the results to
 * TournamentGameUiFCE and UiManager. LoadTournaments requests the list, and GotTournaments either
 * seeds the caches from the server on the first load or overrides the server values with the local
 * ones, keeping at most four tournaments. PotentiallyStartTournament and StartTournament make a
 * tournament active in _model._data. Spins then add to _pendingPoints and _pendingBet, which
 * PostTournamentScore folds into the caches before posting. TournamentScoreResponse applies
 * leaderboard replies, and EndTournament posts the final score and clears the active state; final
 * results wait in _unclaimedTournamentResults until TryShowTournamentResults shows one. Awake must
 * run first, because it sets the static instance and builds _model, which nearly every member
 * reads.
 */
using UnityEngine;
using Wellezo.Core.Util;
using System;
using System.Collections.Generic;
using FC.ClientGifts;

public class TournamentDataManager : MonoBehaviour
{
    public static string REQUEST_TIMEOUT_TEXT = "Your request is taking longer than expected.  \n\nYou can continue to wait or close this window and try again later.";
    public static int NUM_SECONDS_WAIT_FOR_DATA = 5;
    /// <summary>
    /// CanPlayInTournament compares the player's experience level against this, so with 1 any level
    /// from 1 up may join.
    /// </summary>
    public static int LEVEL_TO_JOIN = 1;

    /// <summary>
    /// Assigned in Awake. The static _data property and StartTournament reach the active tournament
    /// through it.
    /// </summary>
    public static TournamentDataManager instance;

    /// <summary>
    /// Three states. 1 means the next LoadTournaments starts the load timer. 0 means a first-load
    /// request is in flight, so GotTournaments copies the server's score, bet and rank into the
    /// caches. -1 means a load has completed, so the local caches override the server values and
    /// DataLoaded is allowed to reload.
    /// </summary>
    private int _firstTournamentLoad = 1;
    private float _firstTournamentLoadTime = 0f; //For tracking the time it takes to load this!
    /// <summary>
    /// Set only by GotTournaments and capped at four entries in server order;
    /// PotentiallyStartTournament and TournamentForThemeExists search only these.
    /// </summary>
    public Tournament[] _tournaments;
    private float _waitingTime;
    /// <summary>
    /// The player's own row from the latest accepted score response. Its r is already one-based,
    /// and its s is replaced with the local score, so it can run ahead of the server.
    /// </summary>
    public LeaderboardRank _currentPlayerRank;
    private bool _newResponse;
    /// <summary>
    /// Last accepted leaderboard response. StartTournament nulls it, so the out-of-order check in
    /// TournamentScoreResponse is skipped for the first reply of a tournament.
    /// </summary>
    public LeaderboardResponse _response;

    /// <summary>
    /// Together with _lastRankRequestTime this throttles ShowRankingScreen. While a rank request is
    /// outstanding, new ones are dropped for one minute after the last one; only the rank callback
    /// clears this flag.
    /// </summary>
    private bool _downloadingRanks = false;
    private DateTime _lastRankRequestTime;
    //===============================
    // Member Data - Private
    //===============================
    private bool _waiting;
    private int _secondsBetweenScoreUpdates;
    /// <summary>
    /// Reset to 2.5 by Init and StartTournament; nothing shown here reads it.
    /// </summary>
    private float _waitTimeAfterFirstScore;
    /// <summary>
    /// Prevents GetTournamentScores from issuing a second history request before
    /// TournamentScoresReturned clears it.
    /// </summary>
    private bool _sendingForTournamentScores;
    /// <summary>
    /// Set by PostFinalScore to ten seconds after the current Time.time.
    /// </summary>
    private float _checkTournamentEndForGiftsTime;
    /// <summary>
    /// True from StartTournament until EndTournament; while it is true, PotentiallyStartTournament
    /// joins nothing.
    /// </summary>
    private bool _tournamentActive;
    private float _lastUpdatedUiTime;
    private double _lastSentScoreTime;
    /// <summary>
    /// Init and StartTournament set it to 37; SetTournamentEndingMode lowers it to 5 when the
    /// player ranks near the top.
    /// </summary>
    private float _forceUpdateTime;

    /// <summary>
    /// Toggled by SetTournamentEndingMode: the first call turns it on, and the next score response
    /// evaluates the rank and turns it off.
    /// </summary>
    private bool _tournamentEndingMode;
    /// <summary>
    /// Set when GotTournaments receives a null or empty list, and cleared at the start of every
    /// GotTournaments call.
    /// </summary>
    public bool _needTournamentsRefresh;
    //This handles showing tournament results because it is possible that a gift response will happen before the app is
    //ready to display them.  This holds all those unchecked tournament results.
    private Dictionary<string, TournamentUserScore> _unclaimedTournamentResults = new Dictionary<string, TournamentUserScore>();
    /// <summary>
    /// Raised by PostFinalScore before the final post and cleared by FinalTournamentScoreResponse.
    /// While it is raised, TournamentScoreResponse discards regular replies so they cannot
    /// overwrite final-round state.
    /// </summary>
    public bool _awaitingFinalResponse;
    public bool _endedTournament;

    //For caching the facebook dialog right now - doesn't seem to work/not being used as facebookid never gets unset.
    public DateTime _lastTimeShownFacebookConnectDialog;


    //for storing the potential next score before the animation is finished
    public double _pendingPoints;
    /// <summary>
    /// Bet accumulated by AddBetScore. PostTournamentScore moves it into _keyToBetAmount only when
    /// the key already has an entry; otherwise it keeps accumulating.
    /// </summary>
    public double _pendingBet;
    /// <summary>
    /// The score on screen, kept apart from the model so the view can animate: AddPointsToView adds
    /// to it and SetPointsInView replaces it.
    /// </summary>
    public double _displayedPoints;

    //This handles the timeouts before showing results screen, or refreshing ranks.
    private float _tryShowTournamentResultsScreenTime;

    //MANY THANGS!
    //SCOREKEEPING!
    public TournamentStatistic GetTournamentStatistic(string key)
    {
        // Returns the cached statistic object itself, updated in place: score becomes the stored
        // score plus _pendingPoints, and totalBet becomes the stored bet without _pendingBet. The
        // indexers throw if a statistic exists for the key but no score or bet entry does.
        if (_keyToTournamentStatistic.ContainsKey(key))
        {
            TournamentStatistic stat = _keyToTournamentStatistic[key];
            stat.score = _keyToScore[key] + _pendingPoints;
            stat.totalBet = _keyToBetAmount[key];
            return stat;
        }
        return null;
    }

    public void AddSpin()
    {
        // Each counter method goes through CreateTournamentStatistic, so the active tournament's
        // entry is created on demand and nothing is recorded when no tournament is active.
        if (CreateTournamentStatistic())
        {
            _keyToTournamentStatistic[_model._data.key].numSpins++;
        }
    }
    
    public void AddBigWin()
    {
        if (CreateTournamentStatistic())
        {
            _keyToTournamentStatistic[_model._data.key].numBigWins++;
        }
    }

    public void AddBonusGameDiamonds(double diamonds)
    {
        if (CreateTournamentStatistic())
        {
            _keyToTournamentStatistic[_model._data.key].bonusGameDiamonds += diamonds;
        }
    }


    /// <summary>
    /// Returns false only when there is no active tournament. Otherwise it makes sure a zeroed
    /// entry exists for the active key and returns true, leaving an existing entry untouched;
    /// callers use the result to guard their dictionary indexer.
    /// </summary>
    public bool CreateTournamentStatistic()
    {
        if (_model._data == null)
        {
            FC.Debug.LogError("No data when trying to add a tournament statistic!");
            return false;
        }
        else
        {
            if (!_keyToTournamentStatistic.ContainsKey(_model._data.key))
            {
                TournamentStatistic stats = new TournamentStatistic();
                stats.bonusGameDiamonds = 0;
                stats.numBigWins = 0;
                stats.numSpins = 0;
                stats.totalBet = 0;
                stats.score = 0;

                _keyToTournamentStatistic.Add(_model._data.key, stats);
            }
            return true;
        }
    }

    /// <summary>
    /// Confirmed score per tournament key, without _pendingPoints. PostTournamentScore folds
    /// pending points in, and GotTournaments fills it from the server on the first load.
    /// </summary>
    public Dictionary<string, double> _keyToScore = new Dictionary<string, double>();
    public Dictionary<string, double> _keyToBetAmount = new Dictionary<string, double>();
    /// <summary>
    /// Rank per key from the tournament list; for a key first seen after the first load it defaults
    /// to the player count, which is last place.
    /// </summary>
    public Dictionary<string, long> _keyToRank = new Dictionary<string, long>();
    /// <summary>
    /// End times only for tournaments the player has scored in. SecondsUntilNotif reads the
    /// earliest one, and the final response removes the key.
    /// </summary>
    public Dictionary<string, DateTime> _keyToEndTime = new Dictionary<string, DateTime>();
    public Dictionary<string, TournamentStatistic> _keyToTournamentStatistic = new Dictionary<string, TournamentStatistic>();
    

    /// <summary>
    /// Merges incoming results into the queue; a key that is already queued keeps its earlier
    /// result. FinalTournamentScoreReponseTournamentOver replaces existing entries instead.
    /// </summary>
    public void TournamentGiftsReceived(Dictionary<string, TournamentUserScore> dict)
    {
        foreach (KeyValuePair<string, TournamentUserScore> kvp in dict)
        {
            if (!_unclaimedTournamentResults.ContainsKey(kvp.Key))
            {
                _unclaimedTournamentResults.Add(kvp.Key, kvp.Value);
            }
        }
    }

    /// <summary>
    /// Drops a queued result once it has been handled. The end time is removed only when the flag
    /// is passed, so by default the tournament still counts for SecondsUntilNotif.
    /// </summary>
    public void RemoveTournamentFromCheckingList(string key, bool removeKeyToEndDate = false)
    {
        if (removeKeyToEndDate && _keyToEndTime.ContainsKey(key))    //Removing this key should force the tournaments to reload next time.
        {
            _keyToEndTime.Remove(key);
        }
        
        if (_unclaimedTournamentResults.ContainsKey(key))
        {
            _unclaimedTournamentResults.Remove(key);
        }
    }
    
    
    //Potentially shows the tournament results screen.  Might show the tournaments unlocked screen first.
    public bool TryShowTournamentResults()
    {
        //first we want to check if the user has seen the tournaments unlocked dialog
        if (DataPersister.instance != null &&
            DataPersister.instance._log != null &&
            !DataPersister.instance._log.seenTournamentUnlockedDialog &&
            TournamentDataManagerModel.TournamentsUnlocked())
        {
            // The unlocked dialog takes precedence; queued results stay in the dictionary for a
            // later call.
            return UiManager.instance.ShowTournamentsUnlockedScreen();
        }
        else if (_unclaimedTournamentResults != null &&
            _unclaimedTournamentResults.Count > 0)
        {
            // Declared outside the loop, so once a result with a populated giftList switches it to
            // free_gift_manager, it stays switched for every later result in this call, including
            // after an earlier result was skipped.
            TrackingEventSub5 type = TrackingEventSub5.background_update;
            
            foreach (var kvp in _unclaimedTournamentResults)
            {
                List<FreeGifts> gifts = kvp.Value.giftList;
                bool claimableGift = true;

                // Non-final results are skipped but stay queued.
                if (!kvp.Value.final)
                {
                    FC.Debug.LogError("Server sent back a tournament gift that isn't final! : " + kvp.Value.ToString());
                    continue;
                }
                
                //Data validation
                if (kvp.Value.xpPrize == 0 &&
                    kvp.Value.coinPrize == 0)   //legacy - we had no gifts, just a final score - Just remove the thing!
                {
                    // Legacy results with neither an XP nor a coin prize have any attached gifts
                    // marked claimed at once, and the result is still shown below.
                    if (gifts != null &&
                        gifts.Count > 0)
                    {
                        for (int i = 0; i < gifts.Count; i++)
                        {
                            FreeGifts gift = gifts[i];
                            if (gift != null)
                            {
                                gift.ClaimGiftComplete(true);
                            }
                        }
                    }
                }
                else if (gifts != null &&
                    gifts.Count > 0)    //This will happen if the facebook service time dependent.  Gifts will be populated in parse.
                {
                    type = TrackingEventSub5.free_gift_manager; //This will cause us to track properly.

                    //check if gifts are claimable - get next gift.
                    for (int i = 0; i < gifts.Count; i++)
                    {
                        // A single unclaimable gift in the list blocks the whole result.
                        if (!FreeGiftManager.instance.IsGiftClaimable(gifts[i], true))
                        {
                            FC.Debug.LogError("GIFT IS NOT CLAIMABLE");
                            claimableGift = false;
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(kvp.Value.gifts))
                {
                    // The gift string must parse to exactly two gifts, and the result counts as
                    // claimable if at least one of them is non-null and claimable. For example,
                    // [null, claimable] passes, two unclaimable gifts fail, and three gifts fail
                    // on length.
                    FreeGiftResponse matchChangerResponse = kvp.Value.ParseGifts();
                    if (matchChangerResponse.freeGifts.Count == 2)
                    {
                        claimableGift = false;
                        for (int i = 0; i < 2; i++)
                        {
                            if (matchChangerResponse.freeGifts[i] != null &&
                                FreeGiftManager.instance.IsGiftClaimable(matchChangerResponse.freeGifts[i], false))
                            {
                                claimableGift = true;
                            }
                        }
                    }
                    else
                    {
                        claimableGift = false;
                        FC.Debug.LogError("Gift response has incorrect length");
                    }
                }
                else    //shouldn't ever happen
                {
                    claimableGift = false;
                    FC.Debug.LogError("GIFTS ARE BAD");
                }

                //skip this result and keep it in the queue because the thaingy isn't ready yet
                if (!claimableGift)
                {
                    FC.Debug.LogError("This should never, ever happen in TryShowTournamentResults!");
                    // An unclaimable result is left in the queue and the next one is tried.
                    continue;
                }

                // The first result that gets this far decides the outcome. If the screen shows it,
                // the method returns true; if the screen refuses, the loop stops so later results
                // wait. Results are not removed here; RemoveTournamentFromCheckingList does that.
                if (UiManager.instance.ShowTournamentResultsScreen(kvp.Value, type))
                {
                    return true;
                }
                
                break;
            }
        }

        return false;
    }

    /// <summary>
    /// Works in two phases. A call while ending mode is off, or while no rank is known, turns
    /// ending mode on. TournamentScoreResponse then calls again with a fresh rank, and the rank
    /// share (rank divided by player count) is compared with a threshold of 0.1 above 100 players,
    /// 0.15 above 50, 0.2 above 20, and 0.25 otherwise. For example, rank 8 of 60 gives 0.133,
    /// which is below 0.15, so _forceUpdateTime drops to 5. Ending mode then turns off.
    /// </summary>
    public void SetTournamentEndingMode()
    {
        if (_tournamentEndingMode && _currentPlayerRank != null)
        {
            //Calculating the rank %   rank / numPlayers
            float rank = _currentPlayerRank.r;

            //We want the %'s to be a lot smaller for tournaments with a lot of players, so the ranking is more difficult
            float ratio = 0.25f;
            if (_model._data.numPlayers > 100)
            {
                ratio = 0.1f;
            }
            else if (_model._data.numPlayers > 50)
            {
                ratio = 0.15f;
            }
            else if (_model._data.numPlayers > 20)
            {
                ratio = 0.2f;
            }

            // With zero players the ratio stays 0, which is below every threshold, so the faster
            // update is forced.
            float rankratio = 0;
            if (_model._data.numPlayers > 0)
            {
                rankratio = rank / _model._data.numPlayers;
            }

            if (rankratio < ratio)
            {
                _forceUpdateTime = 5.0f;
            }
            _tournamentEndingMode = false;
        }
        else
        {
            FC.Debug.Log("TV2: Setting tournament ending mode!");
            _tournamentEndingMode = true;
        }
    }

    public float YourRankPercent()
    {
        // For example, rank 1 of 200 gives 0.005, and the last of 200 gives 1.0.
        float percent = -1f;
        if (_model._data != null &&
            _model._data.numPlayers > 0 &&
            _currentPlayerRank != null)
        {
            // Ranks are one-based, so dividing by numPlayers maps the last rank to 1.0; -1 means
            // there is no data or rank.
            percent = _currentPlayerRank.r / (float)_model._data.numPlayers;
        }
        return percent;
    }

    /// <summary>
    /// Holds the active tournament, payouts, leaderboard, history, final score and last-sent
    /// values; created by Init in Awake and never replaced.
    /// </summary>
    TournamentDataManagerModel _model;
    Brain _brain;

    /// <summary>
    /// 0 means payouts were never requested, a Unix timestamp means the first request is pending,
    /// and -1 means the load time was already reported, so it is tracked once per instance.
    /// </summary>
    double _firstPayoutTime = 0.0;
    /// <summary>
    /// Time.time of the last final-score post; cleared to 0 once its load time is reported.
    /// </summary>
    float _finalScoreTime = 0f;
    
    //===============================
    // Member Functions
    //===============================

    private void Init( Brain brain )
    {
        _brain = brain;
        _pendingPoints = 0;
        _displayedPoints = 0;
        _model = new TournamentDataManagerModel();
        _newResponse = false;
        _waiting = false;
        _waitTimeAfterFirstScore = 2.5f;
        _tryShowTournamentResultsScreenTime = 5f;
        _response = null;
        // -1 so that the first PostTournamentScore after Init sends even a score of 0.
        _model._lastSentScore = -1;
        _checkTournamentEndForGiftsTime = 0f;
        _forceUpdateTime = 37.0f;
        _tournamentEndingMode = false;

    }

    /// <summary>
    /// Unity calls Awake before Start, so the singleton and _model exist before other scripts'
    /// Start methods run.
    /// </summary>
    void Awake()
    {
        TournamentDataManager.instance = this;
        this.Init( Brain.instance );

        // The model takes the GameObject's name.
        _model.name = gameObject.name;
    }

    //Lazy Data Stuff


    public static Tournament _data
    {
        get
        {
            // Null-safe for a missing instance or model, unlike the setter, which needs instance
            // to be set already.
            if (instance != null && 
                instance._model != null &&
                instance._model._data != null)
            {
                return instance._model._data;
            }
            return null;
        }
        set
        {
            instance._model._data = value;
        }
    }

    /// <summary>
    /// Forwards to the model. ShowRankingScreen sets it to null before each request, and
    /// _model.GotTournamentRanks receives the reply.
    /// </summary>
    public LeaderboardRank[] _leaderboardRanks
    {
        get
        {
            return _model._leaderboardRanks;
        }
        set
        {
            _model._leaderboardRanks = value;
        }
    }
    
    //This is used for the tournaments history page
    public TournamentUserScore[] _tournamentHistory
    {
        get
        {
            return _model._tournamentHistory;
        }
    }

    public TournamentUserScore _finalUserScore
    {
        get
        {
            return _model._finalUserScore;
        }
    }
    
    /// <summary>
    /// Key of the most recent ranking request, which may be a tournament other than the active one.
    /// </summary>
    public string _tournamentRankKey;
    /// <summary>
    /// Key that the payouts were requested for. PayoutsReturned ignores answers once the active key
    /// differs, so a slow reply cannot overwrite another tournament's payouts.
    /// </summary>
    public string _getPayoutsKey;


    /// <summary>
    /// Adds to _pendingPoints and computes the live total as the stored score plus all pending
    /// points. For example, a stored 1200 with 300 pending plus 50 gives pending 350 and a total of
    /// 1550. The total also replaces the player's leaderboard row score so rank lists show it
    /// before the next post. The view updates only when updateUI is set.
    /// </summary>
    public void AddPointsToModel(double points, bool updateUI=false)
    {
        if (_model._data == null)
        {
            FC.Debug.LogError("Not adding points to a tournament that doesn't exist!");
            return;
        }

        _pendingPoints += points;
        double score = GetCurrentScore();

        score += _pendingPoints;

        FC.Debug.LogWarning(string.Format("TV2: TournamentDataManager.AddPointsRaw added({0:N0}) total({2:N0}) updateUI({1}) pending({3:N0})", points, updateUI, score, _pendingPoints));

        if (_currentPlayerRank != null)
        {
            _currentPlayerRank.s = score;
        }

        if (updateUI)
        {
            SetPointsInView(score);
        }
    }

    /// <summary>
    /// Moves only the displayed number, not the model, so the view can catch up to AddPointsToModel
    /// at its own pace.
    /// </summary>
    public void AddPointsToView(double points)
    {
        _displayedPoints += points;
        FC.Debug.LogWarning(string.Format("TV2: TDM.AddPointsToView added({0:N0}) total({1:N0})", points, _displayedPoints));

        TournamentGameUiFCE.instance.UpdatePlayerScore(_displayedPoints);
    }

    //Update the points that are returned from ServerKeyGen.  Doesn't alter the _pendingPoints.
    public void SetPointsInView(double points)
    {
        FC.Debug.LogWarning("TV2: Set points in view: " + points.ToString("N0"));
        _displayedPoints = points;

        TournamentGameUiFCE.instance.UpdatePlayerScore(_displayedPoints);
    }
    
    /// <summary>
    /// Returns 0 when the key has no entry. It needs _model._data to be non-null, which
    /// AddPointsToModel checks first.
    /// </summary>
    private double GetCurrentScore()
    {
        double score = 0;
        _keyToScore.TryGetValue(_model._data.key, out score);
        
        return score;
    }

    /// <summary>
    /// Confirmed bet plus pending bet. It is 0 whenever there is no active tournament or no bet
    /// entry, even if bets are pending; EndTournament relies on this value being above 0 before it
    /// posts.
    /// </summary>
    private double GetBetScore()
    {
        double score = 0;

        if (_model._data != null &&
            _keyToBetAmount.ContainsKey(_model._data.key))
        {
            score = _keyToBetAmount[_model._data.key] + _pendingBet;
        }
        return score;
    }

    public void AddBetScore(double bet)
    {
        // Not tied to a tournament check; the amount waits until the next PostTournamentScore.
        _pendingBet += bet;
        FC.Debug.Log("TV2: AddingBet: " + bet + " Total Pending: " + _pendingBet);
    }


    void Start()
    {

    }

    private void DataLoaded(PersistedData data)
    {
        // A fresh data load invalidates every per-key cache and the queued results.
        _keyToEndTime.Clear();
        _keyToBetAmount.Clear();
        _keyToRank.Clear();
        _keyToScore.Clear();
        _keyToTournamentStatistic.Clear();
        _unclaimedTournamentResults.Clear();
        RemoteSaves.instance.ResetData();
        // Reloads only if a tournament load has already completed. LoadTournaments(true) returns
        // to first-load mode, so GotTournaments refills the just-cleared caches from the server
        // values.
        if (_firstTournamentLoad == -1)
        {
            LoadTournaments(true);
        }
    }

    private void GotTuningData( TuningData data )
    {

    }

    public void GetPayoutForTournament()
    {
        if (_model._data == null)
        {
            FC.Debug.LogError("No data object in GetPayoutForTournament!");
            return;
        }
        
        // At most one payout request per 15 seconds across all tournaments. For example, a call 10
        // seconds after the last request is dropped, not deferred.
        if (_model._timeLastPayoutsSent.AddSeconds(15) < DateTime.Now)
        {
            _getPayoutsKey = _model._data.key;
            _model._timeLastPayoutsSent = DateTime.Now;
            
            //for tracking load time
            if (_firstPayoutTime == 0)
            {
                _firstPayoutTime = HelperMethods.ConvertToUnixTimestamp(DateTime.Now);
            }

            RemoteSaves.instance.GetPayoutWithKeyForTournament(PayoutsReturned, _model._data.key);
        }
    }

    void PayoutsReturned( TournamentPayoutLevel[] payouts )
    {
        // The load time is reported before the key check, so it is counted even when the answer is
        // then discarded.
        if (_firstPayoutTime > 0)
        {
            double timeToLoad = HelperMethods.ConvertToUnixTimestamp(DateTime.Now) - _firstPayoutTime;
            TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.tournament)
            {
                sub1 = TrackingEventSub1.dialog,
                sub2 = TrackingEventSub2.top_bar,
                sub5 = TrackingEventSub5.tournament_load_time.ToString(),
                cnt = 1,
                val = timeToLoad
            }, true);
            _firstPayoutTime = -1;
        }

        if (_model._data == null || _model._data.key != _getPayoutsKey)
        {
            FC.Debug.Log( "Payouts returned but not updating" );
            return;
        }
        
        _model._payouts = payouts;
    }

    public void ShowRankingScreen( string key = "", bool avoidCache = false, int playerRank = -1)
    {
        // The drop applies only within a minute of the last request; after that a new request goes
        // out even if the old one never returned.
        if (_downloadingRanks)
        {
            if (_lastRankRequestTime > DateTime.Now.AddMinutes(-1))
            {
                //Dropping this so we don't swamp the network - might need to do something about this?
                //Not sure the best way to do here besides dropping the message.
                return;
            }
        }

        _leaderboardRanks = null;
        FC.Debug.Log( "SHOWING THE TOURNAMENT RANKING SCREEN" );

        if (string.IsNullOrEmpty(key))
        {
            // An empty key means the active tournament, which must then exist.
            key = _model._data.key;
        }

        // Without an explicit rank, the live rank row is preferred over the rank stored in the
        // tournament data.
        if (playerRank == -1)
        {
            if (_currentPlayerRank != null)
            {
                playerRank = (int)_currentPlayerRank.r;
            }
            else
            {
                playerRank = (int)_model._data.yourRank;
            }
        }

        UiManager.instance.ShowTournamentRankingScreen(avoidCache);
        _tournamentRankKey = key;
        _lastRankRequestTime = DateTime.Now;
        _downloadingRanks = true;

        int above = 3;
        int below = 3;

        // Asks for 3 rows above and 3 below, but near the top it shifts the window down to about
        // ten rows. For example, rank 1 gives 1 above and 8 below, and rank 0 gives 0 above and 9
        // below.
        if (playerRank < 3)
        {
            above = playerRank;
            below = 10 - above - 1;
        }

        RemoteSaves.instance.GetResultsForTournament(
            ( LeaderboardRank[] ranks ) =>
            {
                FC.Debug.Log("TOURNAMENT RANKS RECEIVED");
                _model.GotTournamentRanks(ranks);
                _downloadingRanks = false;
            },
            key,
            above, below);
    }

    public void GetTournamentScores()
    {
        if (_sendingForTournamentScores == false)
        {
            UiManager.instance.ShowTournamentHistoryScreen();
            _sendingForTournamentScores = true;
            // History stays null until the reply arrives.
            _model._tournamentHistory = null;
            RemoteSaves.instance.GetMyScores(TournamentScoresReturned);
        }
    }

    void TournamentScoresReturned( TournamentUserScore[] scores )
    {
        _sendingForTournamentScores = false;
        if (scores == null ||
            scores.Length <= 0) 
        {
            FC.Debug.LogWarning("No tournament scores returned!");
        }
        // Stored even when null or empty; only a warning marks it.
        _model._tournamentHistory = scores;
    }

    //Sets the score to whatever is cached in the data, simply posts a score - might be a score that is the same thing as the last time we posted them.
    public void PostFirstScore()
    {
        if (_model._data == null)
        {
            return;
        }

        // Needs a score entry, which GotTournaments creates for every listed tournament.
        if (!_keyToScore.ContainsKey(_model._data.key))
        {
            FC.Debug.LogError("NO KEY FOUND IN TOURNAMENT DATA MANAGER! " + _model._data.ToString());
            return;
        }

        FC.Debug.Log("PostFirstScore: Sending first score");

        CreateTournamentStatistic();
        // Sends the stored score without pending points. Recording it lets PostTournamentScore
        // skip an unchanged score later, though the bet is not recorded here.
        _model._lastSentScore = _keyToScore[_model._data.key];
        _lastSentScoreTime = HelperMethods.ConvertToUnixTimestamp(DateTime.Now);
        
        double bet = 0;
        _keyToBetAmount.TryGetValue(_model._data.key, out bet);
        
        RemoteSaves.instance.PostTournamentScore(TournamentScoreResponse,
            _model._data.key,
            _keyToScore[_model._data.key],
            bet);
    }

    /// <summary>
    /// Plain pass-through to PostTournamentScore.
    /// </summary>
    public void PostScore(bool postFinalScore = false, bool forceSendSameScore = false)
    {
        PostTournamentScore(postFinalScore, forceSendSameScore);
    }

    /// <summary>
    /// Folds pending points into the stored score, rounds it, and zeroes the pending points. For
    /// example, stored 1000 plus 37.6 pending becomes 1038 with 0 pending. A positive score marks
    /// the player as having played and registers the end time. The post is sent only when the score
    /// or bet differs from the last one sent, or when it is final or forced; a final post goes
    /// through PostFinalScore with FinalTournamentScoreResponse as the callback.
    /// </summary>
    public void PostTournamentScore(bool postFinalScore = false, bool forceSendSameScore = false)
    {
        if (_keyToScore == null ||
            _model._data == null)
        {
            FC.Debug.LogError("SendTournamentScore: bad");
            return;
        }

        double score = 0;

        //Cleanup the pending points and current in one spot - you just have to make sure
        //_pendingPoints is zero'd out somewhere - should this be done with the btnstartspin animation chain?
        if (!_keyToScore.ContainsKey(_model._data.key))
        {
            _keyToScore.Add(_model._data.key, 0);
        }
        score = _keyToScore[_model._data.key] + _pendingPoints;
        score = Mathf.Round((float)score);
        _keyToScore[_model._data.key] = score;
        _pendingPoints = 0;

        double bet = 0;
        // Without a bet entry, _pendingBet is kept and the bet sent is 0.
        if (!_keyToBetAmount.TryGetValue(_model._data.key, out bet))
        {
            FC.Debug.Log("TOURNAMENT KEY NOT FOUND FOR BET AMOUNT!" + _model._data.key);
        }
        else
        {
            bet += _pendingBet;
            _keyToBetAmount[_model._data.key] = bet;
            _pendingBet = 0;
        }

        //Marking the first time we actually send a score for a tournament.
        if (score > 0)
        {
            // Requires DataPersister.instance and its log to exist.
            DataPersister.instance._log.playedTournament = true;
            if (!_keyToEndTime.ContainsKey(_model._data.key))
            {
                _keyToEndTime.Add(_model._data.key, _model._data.endTime);
            }
        }

        //Making sure we do not send the same score twice - doing this so that we avoid any situation where
        //we spam the server with the same score
        FC.Debug.LogWarning("PostScore: " + score);

        // Skipping unchanged pairs stops repeated posts of the same score and bet.
        if (_model._lastSentScore != score || _model._lastSentBet != bet || postFinalScore || forceSendSameScore)
        {
            _model._lastSentScore = score;
            _model._lastSentBet = bet;
            _lastSentScoreTime = Time.time;

            if (postFinalScore)
            {
                FC.Debug.Log("POSTING THE FINAL SCORE: " + score);
                _finalScoreTime = Time.time;
                PostFinalScore(FinalTournamentScoreResponse, _model._data.key, score, bet);
            }
            else
            {
                RemoteSaves.instance.PostTournamentScore(TournamentScoreResponse,
                    _model._data.key,
                    score,
                    bet);
            }
        }
    }

    /// <summary>
    /// Private overload that sends the final score to RemoteSaves with the given callback; the
    /// public PostFinalScore() is what sets up the state for it.
    /// </summary>
    void PostFinalScore( System.Action<TournamentUserScore> cb, string key, double score, double totalBetAmount )
    {
        RemoteSaves.instance.PostTournamentScoreFinal(cb,
            key,
            score,
            totalBetAmount);
    }

    /// <summary>
    /// A final response removes the end time, so SecondsUntilNotif stops counting the tournament,
    /// and it queues or replaces the result for TryShowTournamentResults. A non-final response
    /// changes nothing.
    /// </summary>
    private void FinalTournamentScoreReponseTournamentOver(TournamentUserScore response)
    {
        if (response.final)
        {
            if (_keyToEndTime.ContainsKey(response.key))
            {
                _keyToEndTime.Remove(response.key);
            }

            if (_unclaimedTournamentResults.ContainsKey(response.key))
            {
                _unclaimedTournamentResults[response.key] = response;
            }
            else
            {
                _unclaimedTournamentResults.Add(response.key, response);
            }
        }
        else
        {
            FC.Debug.Log("FINAL TOURNAMENT RESPONSE RETURNED BUT THE SHIT AINT FINAL " + response.key);
        }
    }

    /// <summary>
    /// Keeps the final score for the results screen, lifts the block on regular responses, and
    /// reports the load time once per final post before queuing the result.
    /// </summary>
    void FinalTournamentScoreResponse( TournamentUserScore response )
    {
        _model._finalUserScore = response;
        _awaitingFinalResponse = false;
        if (_finalScoreTime > 0f)
        {
            float timeToLoad = Time.time - _finalScoreTime;
            TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.tournament)
            {
                sub1 = TrackingEventSub1.dialog,
                sub2 = TrackingEventSub2.result,
                sub5 = TrackingEventSub5.tournament_load_time.ToString(),
                cnt = 1,
                val = timeToLoad
            }, true);
            _finalScoreTime = 0f;
        }
        //Check if there are tournaments to update
        FinalTournamentScoreReponseTournamentOver(response);
    }

    void TournamentScoreResponse( LeaderboardResponse response )
    {
        // Replies that arrive while a final response is awaited are discarded along with malformed
        // ones.
        if (response == null ||
            response.r == null ||
            response.r.Count == 0 ||
            _awaitingFinalResponse)
        {
            string err = "Response is null";
            if (response != null && response.r == null)
            {
                err = "response.r is null";
            }
            else if (response != null && response.r.Count == 0)
            {
                err = "response.r.Count is 0";
            }
            else if (_awaitingFinalResponse)
            {
                err = "Waiting for final response";
            }

            FC.Debug.Log("Bad tournament score response IN TDM! Error: " + err);
            return;
        }

        // Replies for a tournament that is no longer active are dropped. After EndTournament
        // clears _data, every late regular reply ends here.
        if (!IsTournamentKeyStillValid(response.k))
        {
            FC.Debug.LogError("Tournament response does not match current tournament key! " + response.k);
            return;
        }

        List<LeaderboardRank> ranks = response.r;
        if (_response != null) //only the first time!
        {
            // Once a reply has been accepted for this tournament, a reply whose own-player score
            // is below the last server score is treated as out of order and ignored.
            for (int i = 0; i < ranks.Count; i++)
            {
                if (ranks[i].IsCurrentPlayer() &&
                    _model._lastUpdateScore > ranks[i].s)
                {
                    FC.Debug.Log("Old update came before the latest update! Throwing it away");
                    return;
                }
            }
        }

        _model._data.numPlayers = response.c;
        _model._data.prizePool = response.p;

        for (int i = 0; i < ranks.Count; i++)
        {
            // Converts the server's zero-based ranks to one-based in place. YourRankPercent,
            // SetTournamentEndingMode and ShowRankingScreen use the converted value.
            ranks[i].r += 1;
            if (ranks[i].IsCurrentPlayer())
            {
                if (!string.IsNullOrEmpty(DataPersister.instance._FacebookUserId))
                {
                    ranks[i].f = DataPersister.instance._FacebookUserId;
                }
                _currentPlayerRank = ranks[i];
                // The server score is kept for the out-of-order check before the row is
                // overwritten with the local live score, which needs a _keyToScore entry for the
                // active key.
                _model._lastUpdateScore = ranks[i].s;
                ranks[i].s = _keyToScore[_model._data.key] + _pendingPoints;
            }

            // Rows without a Facebook id get a guest picture and name derived from their g value.
            if (string.IsNullOrEmpty(ranks[i].f))
            {
                //Getting the picture name for the image service
                ranks[i].guestPicture = TournamentDataManagerModel.GetGuestPictureName(ranks[i].g);
            }


            if (string.IsNullOrEmpty(ranks[i].n))
            {
                ranks[i].n = TournamentDataManagerModel.GetGuestName(ranks[i].g);
            }
        }

        //If we are in ending mode, we want to figure out if we need to
        //ask for the ranks soon, or if we are too high up at the moment.
        if (_tournamentEndingMode)
        {
            SetTournamentEndingMode();
        }

        _response = response;
        _newResponse = true;
        TournamentGameUiFCE.instance.UpdateUi(response);
        // e is the seconds remaining. The end time is updated only for tournaments already
        // registered, and only when it moves earlier by more than 10 seconds. For example, a
        // stored end 5 seconds later than the new one is kept, while 30 seconds later is replaced.
        if (response.e > 0)
        {
            DateTime newTime = DateTime.UtcNow.AddSeconds(response.e).ToLocalTime();

            if (_keyToEndTime.ContainsKey(_model._data.key))
            {
                //Have to make sure we are not going to update the time by 1 second so that we dont get an infinite
                //ending sequence, this is because the update comes as a score update before the tournament ends.
                if (newTime.AddSeconds(10) < _keyToEndTime[_model._data.key])
                {
                    _keyToEndTime[_model._data.key] = newTime;
                    TournamentGameUiFCE.instance.UpdateTime(newTime);
                }
            }
        }
    }

    //PUBLIC INTERFACE
    public void LoadTournaments(bool resetFirstLoad = false)
    {
        // Resetting returns to state 1, so the request is treated as a first load again.
        if( resetFirstLoad )
        {
            _firstTournamentLoad = 1;
        }
        _model._timeLastTournamentRefresh = DateTime.Now;
        // The flag is true until a load has completed.
        RemoteSaves.instance.GetTournaments(GotTournaments, _firstTournamentLoad != -1);
        // The timer starts only on the move from 1 to 0, so it measures the first load alone.
        if (_firstTournamentLoad == 1)
        {
            _firstTournamentLoadTime = Time.time;
            _firstTournamentLoad = 0;
        }
    }

    public void GotTournaments(Tournament[] tournaments)
    {
        _needTournamentsRefresh = false;

        // An empty reply leaves _firstTournamentLoad unchanged, so the next load is still treated
        // as a first load.
        if (tournaments == null || tournaments.Length == 0)
        {
            _needTournamentsRefresh = true;
            return;
        }

        if (_firstTournamentLoadTime > 0f)
        {
            float timeToLoad = Time.time - _firstTournamentLoadTime;
            TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.tournament)
            {
                sub1 = TrackingEventSub1.dialog,
                sub2 = TrackingEventSub2.lobby,
                sub5 = TrackingEventSub5.tournament_load_time.ToString(),
                cnt = 1,
                val = timeToLoad
            }, true);
            _firstTournamentLoadTime = -1f;
        }

        for (int i = 0; i < tournaments.Length; i++)
        {
            Tournament cur = tournaments[i];
            FC.Debug.LogWarning("TV2: SetTournamentData: " + i + " " + cur.ToString());
            // On the first load the server values win, and any tournament with a positive score
            // gets its end time registered.
            if (_firstTournamentLoad == 0)
            {
                if (!_keyToScore.ContainsKey(cur.key))
                {
                    _keyToScore.Add(cur.key, cur.yourScore);
                    if (cur.yourScore > 0 &&
                        !_keyToEndTime.ContainsKey(cur.key))
                    {
                        _keyToEndTime.Add(cur.key, cur.endTime);
                    }
                }
                else
                {
                    _keyToScore[cur.key] = cur.yourScore;
                }

                if (!_keyToBetAmount.ContainsKey(cur.key))
                {
                    _keyToBetAmount.Add(cur.key, cur.yourBet);
                }
                else
                {
                    _keyToBetAmount[cur.key] = cur.yourBet;
                }

                if (!_keyToRank.ContainsKey(cur.key))
                {
                    _keyToRank.Add(cur.key, cur.yourRank);
                }
                else
                {
                    _keyToRank[cur.key] = cur.yourRank;
                }
            }
            else
            {
                // After the first load the local caches win over the server. Unknown keys start at
                // 0 score and 0 bet, with the player count as rank.
                if (_keyToScore.ContainsKey(cur.key))
                {
                    cur.yourScore = _keyToScore[cur.key];
                }
                else
                {
                    _keyToScore.Add(cur.key, 0);
                }

                if (_keyToBetAmount.ContainsKey(cur.key))
                {
                    cur.yourBet = _keyToBetAmount[cur.key];
                }
                else
                {
                    _keyToBetAmount.Add(cur.key, 0);
                }

                if (_keyToRank.ContainsKey(cur.key))
                {
                    cur.yourRank = _keyToRank[cur.key];
                }
                else
                {
                    _keyToRank.Add(cur.key, (long)cur.numPlayers);
                }
            }
        }

        _firstTournamentLoad = -1;

        // Only the first four tournaments in server order are kept.
        if (tournaments.Length > 4)
        {
            _tournaments = new Tournament[4];
            for (int i = 0; i < 4; i++)
            {
                _tournaments[i] = tournaments[i];
            }
        }
        else
        {
            _tournaments = tournaments;
        }
    }

    //After a spin ends, check if we should join the tournament.
    public void PotentiallyStartTournament()
    {
        // Runs only when no tournament is active and a slot machine is showing.
        if (!_tournamentActive &&
            UiManager.instance.InSlotMachine &&
            _tournaments != null && _tournaments.Length > 0)
        {
            // The loop does not stop at the first match. Each unexpired tournament valid for the
            // current theme is started in turn, so the last match stays active.
            for (int i = 0; i < _tournaments.Length; i++)
            {
                if (_tournaments[i].endTime > System.DateTime.Now &&
                    _tournaments[i].IsTournamentValidForTheme(UiManager.instance._themeConfig._id))
                {
                    StartTournament(_tournaments[i]);
                }
            }
        }
    }

    

    /// <summary>
    /// Returns 0 when there is no active tournament or no players; the count is cast to int.
    /// </summary>
    public int NumPlayersInTournament()
    {
        if (_model._data != null &&
            _model._data.numPlayers > 0)
        {
            return (int)_model._data.numPlayers;
        }

        return 0;
    }

    /// <summary>
    /// Sets the active tournament through the static setter, pushes the stored score plus pending
    /// points to the view, clears _response so the first reply is not rejected as out of order,
    /// resets timers and ending mode, and then posts the stored score.
    /// </summary>
    public void StartTournament( Tournament data )
    {
        _data = data;

        //resetting points to 0
        TournamentDataManager.instance.AddPointsToModel(0, true);

        instance._response = null; //remove any possiblity of showing tournament results incorrectly for this theme - no reason to block fw theme


        FC.Debug.Log("TV2: Joining tournament: " + _data.key + " Info: " + _data.ToString());

        _tournamentEndingMode = false;
        _tournamentActive = true;
        _forceUpdateTime = 37.0f;
        _waitTimeAfterFirstScore = 2.5f;
        TournamentGameUiFCE.instance.UpdateUi(null);
        
        PostFirstScore();
    }

    //Shows the facebook identity screen if you are eligible.
    public void PotentiallyShowFacebookIdentityScreen()
    {
        // && binds tighter than ||, so the screen appears when there is no Facebook id and ten
        // minutes have passed since the last time shown, or when an id exists but no tournament
        // has been played. The timestamp starts at DateTime.MinValue, so the ten-minute check
        // passes at first.
        if (TournamentBetInterstitial.selectedBetAmount &&
            CanPlayInTournament())
        {
            //show if: we have a valid FB ID, but HAVEN'T played a tournament yet OR the ID is not set and we haven't shown in the past 10 min.
            if (string.IsNullOrEmpty(DataPersister.instance._FacebookUserId) &&
                _lastTimeShownFacebookConnectDialog.AddMinutes(10) < System.DateTime.Now ||
                (!string.IsNullOrEmpty(DataPersister.instance._FacebookUserId) &&
                !DataPersister.instance._log.playedTournament)) //may not even want this second part!
            {
                UiManager.instance.ShowTournamentFacebookIdentityScreen();
            }
        }
    }

    public bool InTournament()
    {
        return _tournamentActive;
    }

    /// <summary>
    /// Needs an active tournament, a slot machine, the join level and _tournamentActive to all be
    /// present.
    /// </summary>
    public bool CanPlayInTournament()
    {
        if (_data == null || _brain._slotMachine == null)
        {
            return false;
        }

        return (Brain.instance._xp._expLevel >= LEVEL_TO_JOIN && _tournamentActive);
    }

    /// <summary>
    /// Counts only the confirmed bet; pending bets do not count.
    /// </summary>
    public bool HasBetInTournament()
    {
        if (_data != null &&
            _keyToBetAmount != null &&
            _keyToBetAmount.ContainsKey(_data.key) &&
            _keyToBetAmount[_data.key] > 0)
        {
            return true;
        }
        return false;
    }

    public bool IsBettingInTournament(string key = "")
    {
        //If we are passed a key, we want to make sure it isn't stale()
        if (!string.IsNullOrEmpty(key))
        {
            // A key that does not match the active tournament is rejected as stale.
            if (_data == null ||
                !key.Equals(_data.key))
            {
                FC.Debug.LogWarning("Betting in the wrong tournament! Key: " + key);
                return false;
            }
        }

        // The slot machine's current bet must also reach the tournament minimum.
        return (InTournament() &&
                CanPlayInTournament() &&
                _brain._slotMachine._model.GetBetAmount() >= _data.minBetAmount);
    }

    /// <summary>
    /// Ordinal, case-sensitive comparison; false without an active tournament or with an empty key.
    /// </summary>
    public bool IsTournamentKeyStillValid(string key)
    {
        return _data != null && 
            !string.IsNullOrEmpty(key) && 
            _data.key.Equals(key);
    }

    /// <summary>
    /// Points per unit bet at the minimum bet; for example, a minimum bet of 50 gives 2.
    /// </summary>
    public double GetTournamentPointRatio()
    {
        return 100 / GetMinBetAmount();
    }

    /// <summary>
    /// Returns a bet index below the tournament minimum: the current index if it is already below,
    /// otherwise the index just below the minimum. For example, with a minimum at index 4, current
    /// index 6 gives 3 and current index 2 gives 2. A minimum index of 0 is treated as 1, so the
    /// result is never negative.
    /// </summary>
    public int GetNonValidTournamentBet()
    {
        double[] betAmounts = _brain._slotMachine._model._betAmounts;
        int currBetAmountIndex = _brain._slotMachine._model._currentBetAmountIndex;

        int minBetIndex = GetMinBetIndex();
        if (currBetAmountIndex < minBetIndex)
        {
            return currBetAmountIndex;
        }
        else
        {
            if (minBetIndex <= 0)
            {
                FC.Debug.LogError("MIN BET INDEX IS 0!");
                minBetIndex = 1;
            }

            return minBetIndex - 1;
        }
    }

    public int GetMidBetIndex()
    {
        double[] betAmounts = _brain._slotMachine._model._betAmounts;
        int min = GetMinBetIndex();
        int max = betAmounts.Length - 1;

        // A minimum at index 0, or one within a step of the top, falls back to the top index.
        if (min + 1 >= max ||
            min == 0)
        {
            FC.Debug.LogError("Bad bet index data in get mid index function. Min: " + min + " Max: " + max);
            return max;
        }

        // (max + min) / 2 is integer division, so the result rounds down; minimum 4 and maximum 9
        // give 6.
        return Mathf.CeilToInt((max + min) / 2);
    }

    /// <summary>
    /// Scans from the highest bet down to index 1 and returns either an exact match or, for an
    /// ascending table, the lowest bet above the minimum. For example, with bets [10, 20, 50, 100,
    /// 200] and a minimum of 60, index 3 (100) is returned; a minimum of 50 returns index 2. Index
    /// 0 is never returned from the loop.
    /// </summary>
    public int GetMinBetIndex()
    {
        double[] betAmounts = _brain._slotMachine._model._betAmounts;

        if (_data != null &&
            _data.minBetAmount > 0)
        {
            for (int i = betAmounts.Length - 1; i > 0; i--)
            {
                if (betAmounts[i] == _data.minBetAmount)
                {
                    FC.Debug.Log("TBI: Returning min bet index ! " + i + " Tourney: " + _data.theme + " " + _data.ToString());
                    return i;
                }
                else if (i != 0 &&
                    betAmounts[i] > _data.minBetAmount &&
                    betAmounts[i - 1] < _data.minBetAmount)
                {
                    FC.Debug.Log("TBI: No exact bet amount found");
                    return i;
                }
            }
        }

        FC.Debug.LogError("Nooooo! No data to get min bet index or min bet amount is not found in bet values!");
        // Without data or a match, the fallback is the third-highest index.
        return betAmounts.Length - 3;
    }

    /// <summary>
    /// Returns the table value at the minimum index, which can be above the tournament's minimum
    /// when there is no exact match, or the largest bet when there is no data.
    /// </summary>
    public double GetMinBetAmount()
    {
        double[] betAmounts = _brain._slotMachine._model._betAmounts;

        if (_data != null &&
            _data.minBetAmount > 0)
        {
            return betAmounts[GetMinBetIndex()];
        }

        FC.Debug.LogError("Nooooo! No data to get min bet amount or min bet amount is not valid!");
        return betAmounts[betAmounts.Length - 1]; //Dunno, broke it without errors, whatever.
    }

    //Debug purposes only - an exposed function to get the tournament shard number for the UI screens
    public string GetTournamentShardNumber()
    {
        // Empty without an active tournament.
        if (_model._data != null)
        {
            return Tournament.GetShardFromKey(_model._data.key);
        }

        return string.Empty;
    }

    /// <summary>
    /// The score is posted only when a tournament is active and some bet was placed. The final path
    /// posts it and opens the results screen at once with no result. Otherwise a regular post is
    /// sent. Posting happens before the state is cleared because PostTournamentScore needs
    /// _model._data. The last-sent values return to -1 so the next tournament's first post is not
    /// skipped, and late regular replies fail the key check afterwards while final replies are
    /// still queued.
    /// </summary>
    public void EndTournament( bool endOfTournament )
    {
        FC.Debug.Log("TBI: ENDING TOURNAMENT!");


        //lets divide into two senarios !
        //1. tournament is not ending due to time out. Say I dont want to play any more.. I am fine with the score so lets just ends
        //2. Tournament ends because of time outs.
        if (_tournamentActive && GetBetScore() > 0)
        {
            if (endOfTournament)
            {
                PostFinalScore();
                UiManager.instance.ShowTournamentResultsScreen( null, TrackingEventSub5.end_tournament );//surely completed
            }
            else
            {
                PostTournamentScore(false, false);
            }
        }

        TournamentGameUiFCE.EndTournament();
        _tournamentActive = false;
        _tournamentEndingMode = false;
        _data = null;
        _model._data = null;
        _model._payouts = null;
        _response = null;
        _newResponse = false;
        _currentPlayerRank = null;
        _model._lastSentScore = -1;
        _model._lastSentBet = -1;
        _model._lastUpdateScore = 0;
    }
    
    public void PostFinalScore()
    {
        // The flag is raised before posting so regular replies already in flight are discarded.
        _awaitingFinalResponse = true;
        PostTournamentScore(true, false);

        _checkTournamentEndForGiftsTime = Time.time + 10f;
    }

    /// <summary>
    /// Searches only the at most four kept tournaments, using an exact theme match.
    /// </summary>
    public bool TournamentForThemeExists( string theme )
    {
        if (_tournaments == null || _tournaments.Length == 0)
        {
            return false;
        }

        for (int i = 0; i < _tournaments.Length; i++)
        {
            if (theme.Equals(_tournaments[i].theme))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Despite the variable name, it finds the earliest registered end time and returns the whole
    /// seconds until it, which is negative once that time has passed, or -1 when none is
    /// registered. For example, ends in 90 and 300 seconds give 90.
    /// </summary>
    public int SecondsUntilNotif()
    {
        if (_keyToEndTime == null ||
            _keyToEndTime.Count == 0)
        {
            return -1;
        }

        DateTime latest = DateTime.MinValue;
        foreach (KeyValuePair<string, DateTime> kvp in _keyToEndTime)
        {
            if (latest == DateTime.MinValue ||
                kvp.Value < latest)
            {
                latest = kvp.Value;
            }
        }
        int secs = (int)latest.Subtract(DateTime.Now).TotalSeconds;
        return secs;
    }

}
