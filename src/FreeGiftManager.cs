/*
 * Keeps gifts fetched from the remote save service in two guid-keyed dictionaries, one for
 * ordinary free gifts and one for tournament gifts, and records claim bookkeeping in persisted
 * data. Init registers GotPersistedData, which resets all state, replays client-only gifts stored
 * as JSON, requests fresh gifts and re-sends the claims listed in the loaded data. Every response
 * passes through GiftsReceived, which filters gifts with IsGiftClaimable, raises
 * _onFreeGiftsListUpdated, attaches tournament gifts to user scores and hands the matches to the
 * tournament callback. Claims remove a gift locally with ClaimFreeGift or ClaimTournamentGift and
 * reach the server once per guid through ClaimFreeGiftOnServer.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using SimpleDateFormatObjects;
using UnityEngine;

public class FreeGiftManager : FCMonoBehaviour {
	public const string errorMaxReached = "Daily limit reached for this gift.";
	public const string errorGiftIsAlreadyClaimed = "You already claimed this gift!";
	public const string errorGiftIsNotReady = "Error: We're not ready to claim gifts yet!";
	public const string errorInvalidChannelType = "Error: Invalid gift channel type.";
	public const string errorInvalidGiftType = "Error: Invalid gift type.";
	
	/// <summary>
	/// Assigned in Awake, so the most recently awakened manager is the one other classes reach.
	/// </summary>
	public static FreeGiftManager instance;
	public bool _shown = false;

	/// <summary>
	/// Keyed by giftGuid. IsGiftClaimable rejects a non-tournament gift whose guid is already a key
	/// here, so the Add calls in GiftsReceived do not meet a duplicate key.
	/// </summary>
	public Dictionary<string, FreeGifts> _freeGifts = new Dictionary<string, FreeGifts>();
	public Dictionary<string, FreeGifts> _tourneyGifts = new Dictionary<string, FreeGifts>();
	// this isn't reliable for tracking outstanding gifts, but just for showing revenue in the UI
	private Dictionary<string, TournamentUserScore> _keyToTournamentUserScore = new Dictionary<string, TournamentUserScore>();

	/// <summary>
	/// Every guid accepted by GiftsReceived since the last GotPersistedData. A guid seen again that
	/// still passes IsGiftClaimable is reported instead of being added a second time.
	/// </summary>
	private HashSet<string> _giftsSeen = new HashSet<string>();
	/// <summary>
	/// Guids already sent to RemoteSaves.ClaimFreeGift, so each one is sent at most once until
	/// GotPersistedData clears the set.
	/// </summary>
	public HashSet<string> _claimedGiftsOnServer = new HashSet<string>();
	private Brain _brain;

	[CanBeNull]
	private Action<Dictionary<string, TournamentUserScore>> _gotTournamentGiftsCallback;
	
	public event Action _onFreeGiftsListUpdated;
	public event Action<string> _onFreeGiftRemoved;
	
	void Awake() {
		instance = this;
		_brain = Brain.instance;
	}
	
	public void Init() {
		_brain = Brain.instance;
		DataPersister.instance.AddOnDataLoadedCallback(GotPersistedData);
	}

	private void GotPersistedData(PersistedData data) {
		// A null claimedGifts list is replaced with an empty one so the replay loop at the end can
		// iterate it.
		if (data.claimedGifts == null) {
			data.claimedGifts = new List<string>();
		}

		// Everything is cleared so a reload starts over. Without clearing _giftsSeen, the replayed
		// client gifts would be rejected as already seen.
		_freeGifts.Clear();
		_tourneyGifts.Clear();
		_keyToTournamentUserScore.Clear();
		_giftsSeen.Clear();
		_claimedGiftsOnServer.Clear();

		// reload any client gifts we have stored locally
		var cliengGiftList = ParsePendingClientGifts();
		// The stored JSON is cleared before replaying because GiftsReceived writes each accepted
		// client-only gift back through AddPendingClientGiftInternal. If the old JSON were kept,
		// each gift would be stored twice.
		data.pendingClientGifts = null;
		if (cliengGiftList != null && cliengGiftList.Count > 0) {
			GiftsReceived(new FreeGiftResponse { freeGifts = cliengGiftList });
		}

		// The result arrives later through GiftsReceived. The true flag is passed to
		// RemoteSaves.GetFreeGifts as forceCheck.
		CheckForGifts(true);

		// Re-sends every locally recorded claim. Repeats are dropped by _claimedGiftsOnServer.
		foreach (var giftGuid in data.claimedGifts) {
			ClaimFreeGiftOnServer(giftGuid);
		}
	}

	public void AddGotTournamentGiftsCallback(Action<Dictionary<string, TournamentUserScore>> cb) {
		_gotTournamentGiftsCallback = cb;
		CheckForTournamentGifts();
	}
	
	/// <summary>
	/// Builds a map from tournament key to user score for each outstanding tournament gift whose
	/// key has a known score. It does nothing without a callback or gifts. Example: two gifts from
	/// tournament A and one from B, with only A scored, invoke the callback with the single entry
	/// A.
	/// </summary>
	private void CheckForTournamentGifts() {
		if (_gotTournamentGiftsCallback == null) return;
		if (_tourneyGifts.Count == 0) return;
		
		var outstandingGiftScores = new Dictionary<string, TournamentUserScore>();
		foreach (var kv in _tourneyGifts) {
			string tournamentKey = Tournament.GetTournamentKeyFromGift(kv.Value);
			if (!outstandingGiftScores.ContainsKey(tournamentKey)) {
				if (_keyToTournamentUserScore.ContainsKey(tournamentKey)) {
					outstandingGiftScores.Add(tournamentKey, _keyToTournamentUserScore[tournamentKey]);					
				}
			}
		}
		if (outstandingGiftScores.Count > 0) {
			_gotTournamentGiftsCallback.Invoke(outstandingGiftScores);	
		}
	}

	public void CheckForGifts(bool forceCheck = false) {
		RemoteSaves.instance.GetFreeGifts(GiftsReceived, forceCheck);
	}

	private void GiftsReceived(FreeGiftResponse resp) {
		// resp.freeGifts must not be null. Null gifts and gifts with a null guid are logged and
		// skipped.
		for (int i = 0, iMax = resp.freeGifts.Count; i < iMax; i++) {
			var gift = resp.freeGifts[i];
			if (gift == null || gift.giftGuid == null) {
				FC.Debug.LogError("GiftsReceived: GIFT IS NULL!");
			} else {
				// With skipAlreadyExistsCheck false, gifts already in either dictionary or already
				// claimed locally fail here. So the seen-before branch below is reached for gifts
				// that were removed from the dictionaries by a local claim and then arrived again.
				if (IsGiftClaimable(gift)) {
					if (!_giftsSeen.Contains(gift.giftGuid)) {
						FC.Debug.Log("GiftsReceived: added gift! " + gift);
						_giftsSeen.Add(gift.giftGuid);
						if (gift.isTournament) {
							_tourneyGifts.Add(gift.giftGuid, gift);
						} else {
							_freeGifts.Add(gift.giftGuid, gift);
							// Client-only free gifts are also persisted as JSON so
							// ParsePendingClientGifts can restore them after a reload.
							if (gift.isClientOnly) {
								AddPendingClientGiftInternal(gift);
							}
						}
					} else {
						RemoteSaves.instance.UploadUserError("FreeGift", "we thought gift was claimable but we've already seen it! " + gift);
					}
				}
			}
		}
		FC.Debug.Log("Done with gifts received!");
		
		// Raised after every response, even when nothing new was added.
		if (_onFreeGiftsListUpdated != null) {
			_onFreeGiftsListUpdated();
		}

		// Scores are replaced only when the response carries JSON. The client-gift replays built
		// in GotPersistedData and AddPendingClientGift keep the previous map.
		if (resp.json != null) {
			_keyToTournamentUserScore = resp.ParseTournamentUserScore();
		}
		// attach outstanding gifts to tournament user scores
		foreach (var score in _keyToTournamentUserScore.Values) {
			if (score.giftList == null) {
				score.giftList = new List<FreeGifts>();
			}
			foreach (var g in _tourneyGifts) {
				if (Tournament.GetTournamentKeyFromGift(g.Value) == score.key) {
					score.giftList.Add(g.Value);
				}
			}
		}
		
		CheckForTournamentGifts();
	}

	/// <summary>
	/// Returns true only if every gift in the response passes. An empty list gives true. The
	/// single-gift check can also send server claims as a side effect.
	/// </summary>
	public bool IsGiftClaimable(FreeGiftResponse resp) {
		for (int i = 0; i < resp.freeGifts.Count; i++) {
			var gift = resp.freeGifts[i];
			if (!IsGiftClaimable(gift)) {
				return false;
			}
		}
		return true;
	}
	
	public bool IsGiftClaimable(FreeGifts gift, bool skipAlreadyExistsCheck = false) {
		var prizeId = TreasurePrizeType.None;

		if (gift.claimed) {
			return false;
		}
		
		// A prizeId outside TreasurePrizeType stays None and is rejected with the invalid-prize
		// log below.
		if (Enum.IsDefined(typeof(TreasurePrizeType), gift.prizeId)) {
			prizeId = (TreasurePrizeType) gift.prizeId;
		} 
		
		if (prizeId == TreasurePrizeType.None || prizeId == TreasurePrizeType.Error) {
			FC.Debug.LogError("FreeGifts: invalid prize id. guid(" + gift.giftGuid + ") prizeId(" + gift.prizeId + ")");
			return false;
		}
		
		// Duplicates of non-tournament gifts are always rejected. Duplicates of tournament gifts
		// are rejected only when skipAlreadyExistsCheck is false.
		if (!gift.isTournament && _freeGifts.ContainsKey(gift.giftGuid)) {
			return false;
		}

		if (!skipAlreadyExistsCheck && gift.isTournament && _tourneyGifts.ContainsKey(gift.giftGuid)) {
			return false;
		}
		
		// A gift already claimed locally is re-sent to the server and reported as not claimable.
		// Its quantity is passed only for progressive gifts, otherwise zero.
		if (_brain._pd.claimedGifts.Contains(gift.giftGuid)) {
			ClaimFreeGiftOnServer(gift.giftGuid, gift.isProgressive ? (double)gift.quantity : 0);
			return false;
		}
		return true;
	}

	public void ClaimFreeGiftOnServer(string giftGuid, double quantity = 0) {
		if (!_claimedGiftsOnServer.Contains(giftGuid)) {
			_claimedGiftsOnServer.Add(giftGuid);
			RemoteSaves.instance.ClaimFreeGift(giftGuid, quantity);
		}
	}
    
	/// <summary>
	/// Removes the gift locally only, with no event and no server call, unlike ClaimFreeGift.
	/// </summary>
	public void ClaimTournamentGift(FreeGifts gift) {
		if (_tourneyGifts != null && _tourneyGifts.ContainsKey(gift.giftGuid)) {
			_tourneyGifts.Remove(gift.giftGuid);
		}
	}

	/// <summary>
	/// Raises _onFreeGiftRemoved whenever gift is non-null, even if its guid was not in _freeGifts.
	/// The server claim is a separate call.
	/// </summary>
	public void ClaimFreeGift(FreeGifts gift) {
		if (gift != null) {
			if (_freeGifts != null && _freeGifts.ContainsKey(gift.giftGuid)) {
				_freeGifts.Remove(gift.giftGuid);
			}
			if (_onFreeGiftRemoved != null) {
				_onFreeGiftRemoved(gift.giftGuid);
			}
		}
	}

	public FreeGifts GetFirstFreeGift() {
		if (_freeGifts == null) {
			return null;
		}
		// Returns whichever entry the dictionary enumerates first, or null when it is empty.
		foreach (var gift in _freeGifts) {
			return gift.Value;
		}
		return null;
	}

	public int GiftCount {
		get { return _freeGifts == null ? 0 : _freeGifts.Count; }
	}
	
	/// <summary>
	/// Trims the parallel sent and claimed key/date lists to the shorter count of each pair with
	/// TakeLast, then writes them back to persisted data. Example: 5 sent dates and 3 sent keys
	/// leave 3 of each. It returns early before the data and tuning are ready.
	/// </summary>
	public void SetupGiftsData (DateTime now) {
		if(DataPersister.instance == null || DataPersister.instance._data == null || !TuningDataManager.instance._tuningDataDownloaded) return;

		PersistedData pd	=	_brain._pd;
		TuningData	data	=	_brain._tuningData;
		
		List<DateTime>	sentDates		=	pd.sentGiftDates.NullSafe();
		List<string>	sentKeys		=	pd.sentGiftKeys ?? new List<string>();
		List<DateTime>	claimedDates	=	pd.claimedGiftDates.NullSafe();
		List<string>	claimedKeys		=	pd.claimedGiftKeys ?? new List<string>();

		int sentSize		=	Math.Min (sentDates.Count(), sentKeys.Count());
		int claimedSize		=	Math.Min (claimedDates.Count(), claimedKeys.Count());

		sentDates		=	sentDates.TakeLast(sentSize);
		sentKeys		=	sentKeys.TakeLast(sentSize);
		claimedDates	=	claimedDates.TakeLast(claimedSize);
		claimedKeys		=	claimedKeys.TakeLast(claimedSize);

		pd.sentGiftKeys		=	sentKeys;
		pd.sentGiftDates	=	sentDates;
		pd.claimedGiftKeys	=	claimedKeys;
		pd.claimedGiftDates	=	claimedDates;
	}
	
	/// <summary>
	/// The key is the recipient id and the numeric sub type joined by '^'; for example "abc^1" is a
	/// FreeSpins gift to "abc". A key already in sentGiftKeys blocks another send. With doSend
	/// false, the call only checks and records nothing.
	/// </summary>
	public bool CanSendGift (string toSnId, GiftSubType giftSubType, bool doSend, DateTime sendTime) {
		if(DataPersister.instance == null || DataPersister.instance._data == null || !TuningDataManager.instance._tuningDataDownloaded) return false;

		PersistedData pd	=	_brain._pd;
		
		SetupGiftsData(sendTime);
		
		// Casting the enum to int puts the numeric values of GiftSubType into stored keys.
		string key		=	string.Format("{0}^{1}",toSnId, (int)giftSubType);

		if(pd.sentGiftKeys.Contains(key)) return false;

		if(doSend) {
			pd.sentGiftKeys.Add(key);
			pd.sentGiftDates	=	pd.sentGiftDates.Add(sendTime);
		}

		return true;
	}

	/// <summary>
	/// The only failure is the readiness check. ExperienceVariableAmount returns true without
	/// recording anything. Otherwise, with doClaim, a "giftKey^channel^prizeType" key and the claim
	/// date are appended to persisted data.
	/// </summary>
	public bool CanClaimGift(string giftKey, GiftChannelType giftChannel, TreasurePrizeType giftPrizeType, bool doClaim, out string errMsg, DateTime claimDate) {
		FC.Debug.Log(string.Format("CanClaimGift: start! channelType({0}) prizeType({1}) doClaim({2})", giftChannel, giftPrizeType, doClaim));
		if(DataPersister.instance == null || DataPersister.instance._data == null || !TuningDataManager.instance._tuningDataDownloaded) {
			errMsg = errorGiftIsNotReady;
			return false;
		}

		if (giftPrizeType == TreasurePrizeType.ExperienceVariableAmount) {
			errMsg = null;
			return true;
		}

		PersistedData	pd				=	_brain._pd;
		TuningData	data		=	_brain._tuningData;;
		SetupGiftsData(claimDate);
		char[] seperators	=	new[] {'^'};
		if(doClaim) {
			pd.claimedGiftKeys.Add (string.Format("{0}^{1}^{2}", giftKey, (int)giftChannel, (int)giftPrizeType) );
			pd.claimedGiftDates =	pd.claimedGiftDates.Add(claimDate);
		}
		errMsg = null;
		return true;
	}

	/// <summary>
	/// Never returns null. An empty string or JSON that fails to parse gives an empty list, the
	/// latter with an error log.
	/// </summary>
	public List<FreeGifts> ParsePendingClientGifts() {
		var list = new List<FreeGifts>();
		var pd = _brain._pd;
		if (!string.IsNullOrEmpty(pd.pendingClientGifts)) {
			var obj = HelperMethods.ParseJson<FreeGifts[]>(pd.pendingClientGifts);
			if (obj == null) {
				FC.Debug.LogError("FreeGiftManager: could not parse existing pending client gift json! " + pd.pendingClientGifts);
			}
			else {
				for (int i = 0, iMax = obj.Length; i < iMax; ++i) {
					list.Add(obj[i]);
				}
			}
		}
		return list;
	}
	
	/// <summary>
	/// Rewrites the whole stored JSON as the existing pending gifts plus this one.
	/// </summary>
	private void AddPendingClientGiftInternal(FreeGifts gift) {
		FC.Debug.Log("FreeGiftManager: adding client gift: " + gift.ToString());
		var list = ParsePendingClientGifts();
		list.Add(gift);
		_brain._pd.pendingClientGifts = JsonFx.Json.JsonWriter.Serialize(list);
	}

	/// <summary>
	/// Routes the gift through GiftsReceived so it gets the same claimability checks. It returns
	/// true whether or not the gift was accepted.
	/// </summary>
	public bool AddPendingClientGift(FreeGifts gift) {
	    GiftsReceived(new FreeGiftResponse { freeGifts = new List<FreeGifts> { gift } });
	    return true;
	}

	/// <summary>
	/// Removes every stored entry with this guid. It writes an empty string when none remain, which
	/// ParsePendingClientGifts reads as no gifts.
	/// </summary>
	public void RemovePendingClientGift(FreeGifts gift) {
		FC.Debug.Log("FreeGiftManager: removing client gift: " + gift.ToString());
		var list = ParsePendingClientGifts();
		for (int i = list.Count - 1; i >= 0; --i) {
			if (list[i].giftGuid == gift.giftGuid) {
				list.RemoveAt(i);
				FC.Debug.Log("FreeGiftManager: removed client gift: " + gift.giftGuid);
			}
		}
		_brain._pd.pendingClientGifts = list.Count == 0 ? string.Empty : JsonFx.Json.JsonWriter.Serialize(list);
	}

	
	/// <summary>
	/// The numeric values are written into claim keys by CanClaimGift, so renumbering them changes
	/// the stored key format.
	/// </summary>
	public enum GiftChannelType {
		Feed = 0,
		Request = 1,
		FeedBack = 2,
		FBPurchase = 3,
	}
	
	public enum GiftSubType {
		Coins = 0,
		FreeSpins = 1,
	}
}
