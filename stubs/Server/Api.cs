// Stand-in for the game's server: the answers to the client's calls (src/RemoteSaves.cs,
// PersistedDataChangeManager, TuningDataManager, PromoWindow), made with the game's own message
// classes, hash and encryption. What clients send is kept as JSON files in the data folder:
// guids.json (guid -> owning device), saves/<guid>.json, changes/<guid>.json (accepted change
// sets, one a line), scores.json (tournament key -> guid -> score), gifts.json (guid -> gifts) and
// log.txt (tracking, error reports, purchase checks). What the server cannot know comes from
// data.json (its promos replaced by promos.json in the data folder when there), the tuning from files/tuning.json.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using JsonFx.Json;

public class Api
{
	private const int RESULT_SUCCESS = PersistedDataChangeInfoBase.RESULT_SUCCESS;
	private const int RESULT_OOS = PersistedDataChangeInfoBase.RESULT_OOS;
	private const int RESULT_MISMATCH = RemoteSaves.DEVICEID_GUID_MISMATCH_ERROR_INT;

	/// <summary>
	/// The fields of the client's JSON bodies (RemoteSaves.Body plus each call's own).
	/// </summary>
	private class Req
	{
		public string guid, deviceId, key, fbId, name, giftGuid, txId, save;
		public int rid, above, below;
		public double score, bet;
		public List<string> ids;
	}

	private class Owner
	{
		public string device;
		public DateTime created;
	}

	private class Score
	{
		public double s, b;
		public string f, n;
		// the final result went to the player (final score post or gift check)
		public bool reported;
	}

	private class Payout
	{
		public int rank;
		public double coins, xp;
	}

	/// <summary>
	/// A tournament of data.json: it runs in rounds of the given hours, keyed "theme:shard:round".
	/// </summary>
	private class Round
	{
		public string theme, shard;
		public double hours, minBetAmount, prizePool;
		public List<LeaderboardRank> players = new List<LeaderboardRank>();
		public List<Payout> payouts = new List<Payout>();
	}

	private class VersionInfo
	{
		public int required, optional;
		public string text;
		public DateTime time;
	}

	private class Setup
	{
		public VersionInfo version;
		public List<Round> tournaments = new List<Round>();
		public List<PersonalPromoResponse> promos = new List<PersonalPromoResponse>();
		public List<FreeGifts> gifts = new List<FreeGifts>();
		public string feedClick, invite;
	}

	public readonly string DataFolder;
	private readonly string _tuningFile;
	private readonly Setup _setup;
	private readonly Dictionary<string, Owner> _owners;
	private readonly Dictionary<string, Dictionary<string, Score>> _scores;
	private readonly Dictionary<string, List<FreeGifts>> _gifts;

	public Api(string dataFolder, string serverFolder)
	{
		DataFolder = dataFolder;
		_tuningFile = Path.Combine(serverFolder, "files", "tuning.json");
		Directory.CreateDirectory(Path.Combine(dataFolder, "saves"));
		Directory.CreateDirectory(Path.Combine(dataFolder, "changes"));
		_setup = JsonReader.Deserialize<Setup>(File.ReadAllText(Path.Combine(serverFolder, "data.json")));
		_owners = Read<Dictionary<string, Owner>>("guids.json");
		_scores = Read<Dictionary<string, Dictionary<string, Score>>>("scores.json");
		_gifts = Read<Dictionary<string, List<FreeGifts>>>("gifts.json");
	}

	/// <summary>
	/// The answer's text for a request, or null (404) for an unknown path or guid.
	/// </summary>
	public string Answer(string path, byte[] body)
	{
		if (path == "/api/pd/verify")
		{
			return Verify(body);
		}
		string text = Encoding.UTF8.GetString(body);
		if (path.StartsWith("/promo/"))
		{
			return Promo(path.Substring(7), HttpUtility.ParseQueryString(text));
		}
		if (path == "/invite")
		{
			return _setup.invite;
		}
		if (path == "/api/log/error" || path.StartsWith("/api/track/"))
		{
			Log(path + " " + text);
			return "0";
		}
		Req r = HelperMethods.ParseJson<Req>(text) ?? new Req();
		switch (path)
		{
			case "/api/version":
				_setup.version.time = DateTime.UtcNow;
				return JsonWriter.Serialize(_setup.version);
			case "/api/tuning/get":
				TuningData tuning = HelperMethods.ParseJson<TuningData>(ReadText(_tuningFile));
				return tuning == null ? null : JsonWriter.Serialize(tuning);
			case "/api/guid/new":
				return NewGuid(r);
			case "/api/guid/register":
				return Register(r);
			case "/api/save/get":
				PersistedData pd = Safe(r.guid) ? HelperMethods.ParseJson<PersistedData>(ReadText(SavePath(r.guid))) : null;
				return pd == null ? null : Signed(pd, r.rid);
			case "/api/save/put":
				return PutSave(r);
			case "/api/iap/verify":
				Log(path + " " + text);
				// The purchase check stays in force: no receipt is valid here.
				return Signed(new ReceiptVerificationResponse { guid = r.guid, deviceId = r.deviceId, receiptId = r.txId, valid = false }, r.rid);
			case "/api/gifts/get":
				return Gifts(r);
			case "/api/gifts/claim":
				foreach (FreeGifts gift in GiftsOf(r.guid).Where(g => g.giftGuid == r.giftGuid))
				{
					gift.claimed = true;
				}
				Write("gifts.json", _gifts);
				return "0";
			case "/api/tournaments/list":
				return JsonWriter.Serialize(_setup.tournaments.Select(t => Listed(t, r.guid)).ToArray());
			case "/api/tournaments/score":
				return PostScore(r, false);
			case "/api/tournaments/score/final":
				return PostScore(r, true);
			case "/api/tournaments/myscores":
				return JsonWriter.Serialize(_scores.Where(e => r.guid != null && e.Value.ContainsKey(r.guid) && RoundOf(e.Key) != null)
					.Select(e => Result(e.Key, r.guid)).ToArray());
			case "/api/tournaments/results":
				Round round = RoundOf(r.key);
				return round == null ? "[]" : JsonWriter.Serialize(Around(Board(r.key, round), r.guid, r.above, r.below));
			case "/api/tournaments/payouts":
				return JsonWriter.Serialize(RoundOf(r.key) == null ? new List<Payout>() : RoundOf(r.key).payouts);
			case "/api/social/users":
				return SocialUsers(r);
			case "/api/social/feedclick":
				return _setup.feedClick;
		}
		return null;
	}

	// ------------------------------------------------------------------ players and saves

	/// <summary>
	/// A device that already has a kept save gets that save's guid back with hasData (the client
	/// then offers to download it); otherwise a new guid, owned by the device, with the gifts of a
	/// new player.
	/// </summary>
	private string NewGuid(Req r)
	{
		string guid = _owners.Where(o => o.Value.device == r.deviceId && File.Exists(SavePath(o.Key)))
			.OrderByDescending(o => File.GetLastWriteTimeUtc(SavePath(o.Key))).Select(o => o.Key).FirstOrDefault();
		bool hasData = guid != null;
		if (!hasData)
		{
			guid = Guid.NewGuid().ToString("N");
			_owners[guid] = new Owner { device = r.deviceId, created = DateTime.UtcNow };
			Write("guids.json", _owners);
			_gifts[guid] = _setup.gifts.Select(g => new FreeGifts { guid = guid, giftGuid = Guid.NewGuid().ToString("N"), prizeId = g.prizeId, quantity = g.quantity, giftDescription = g.giftDescription }).ToList();
			Write("gifts.json", _gifts);
		}
		return Signed(new GuidResponse { guid = guid, hasData = hasData, deviceId = r.deviceId, date = DateTime.UtcNow }, r.rid);
	}

	/// <summary>
	/// The device becomes the owner of the guid.
	/// </summary>
	private string Register(Req r)
	{
		if (!Safe(r.guid))
		{
			return null;
		}
		_owners[r.guid] = new Owner { device = r.deviceId, created = _owners.ContainsKey(r.guid) ? _owners[r.guid].created : DateTime.UtcNow };
		Write("guids.json", _owners);
		return Signed(new GuidResponse { guid = r.guid, hasData = File.Exists(SavePath(r.guid)), deviceId = r.deviceId, date = DateTime.UtcNow }, r.rid);
	}

	/// <summary>
	/// A save upload (RemoteSaves.UploadSave) is kept when its hash checks out, no other device
	/// owns its guid and it continues the kept save (same creation date): a new player's save sent
	/// under a guid that has a save (the client is about to download it) is refused as OOS.
	/// Answers the result code.
	/// </summary>
	private string PutSave(Req r)
	{
		PersistedData pd = HelperMethods.ParseJson<PersistedData>(r.save);
		PersistedData kept = pd == null || !Safe(pd.guid) ? null : HelperMethods.ParseJson<PersistedData>(ReadText(SavePath(pd.guid)));
		if (pd == null || !Safe(pd.guid) || pd.guid != r.guid || !pd.ValidateMessage() || (kept != null && kept.createdDate != pd.createdDate))
		{
			return RESULT_OOS.ToString();
		}
		if (!Owns(pd.guid, r.deviceId))
		{
			return RESULT_MISMATCH.ToString();
		}
		File.WriteAllText(SavePath(pd.guid), r.save);
		return RESULT_SUCCESS.ToString();
	}

	/// <summary>
	/// A change set (EncryptedMessage bytes of PersistedDataChangeSet). The server does not replay
	/// the changes: it checks the set's hash and that its last checksum change is the hash of the
	/// save the set carries (its snapshot) or else of the kept save, and that a snapshot continues the
	/// kept save (same creation date). Accepted, the set is kept and the kept save (or, with none yet,
	/// the snapshot) counts its changes; refused, the answer is OOS with the kept save (signed with
	/// the set's rid) for the client to go back to; another device's guid gives the mismatch code.
	/// </summary>
	private string Verify(byte[] body)
	{
		string json = SimpleEncryption.Decrypt(Convert.ToBase64String(body), false);
		PersistedDataChangeSet set = HelperMethods.ParseJson<PersistedDataChangeSet>(json);
		if (set == null || !Safe(set._guid))
		{
			return null;
		}
		var resp = new PersistedDataVerifyResponse { _guid = set._guid, _deviceId = set._deviceId, _changeId = Math.Max(set._minChangeId, set._maxChangeId) };
		string kept = ReadText(SavePath(set._guid));
		PersistedData keptPd = HelperMethods.ParseJson<PersistedData>(kept);
		PersistedData pd = HelperMethods.ParseJson<PersistedData>(set._pdSnapshot ?? kept);
		// A snapshot is taken with its set's checksum, the first when the client has merged sets;
		// the kept save is the latest, as the last checksum.
		int last = set._changeTypes == null ? -1 : set._pdSnapshot != null ? Array.IndexOf(set._changeTypes, typeof(PersistedDataChangeInfoChecksum).ToString())
			: Array.LastIndexOf(set._changeTypes, typeof(PersistedDataChangeInfoChecksum).ToString());
		PersistedDataChangeInfoChecksum checksum = last < 0 ? null : HelperMethods.ParseJson<PersistedDataChangeInfoChecksum>(set._changes[last]);

		if (!Owns(set._guid, set._deviceId))
		{
			resp._result = RESULT_MISMATCH;
		}
		else if (!set.ValidateMessage() || pd == null || checksum == null || checksum._checksum != pd.GetHash() || (keptPd != null && keptPd.createdDate != pd.createdDate))
		{
			resp._result = RESULT_OOS;
			resp._clientError = "checksum mismatch";
			resp._doDumpException = true;
			resp._serverPd = kept;
			resp._verifedPd = keptPd == null ? null : Signed(keptPd, set.rid);
		}
		else
		{
			resp._result = RESULT_SUCCESS;
			File.AppendAllText(Path.Combine(DataFolder, "changes", set._guid + ".json"), json + "\n");
			if (set._pdSnapshot != null)
			{
				pd = keptPd ?? pd;
				pd.numChanges = resp._changeId + 1;
				File.WriteAllText(SavePath(set._guid), JsonWriter.Serialize(pd));
			}
		}
		return Signed(resp, set.rid);
	}

	/// <summary>
	/// True when the device owns the guid; a guid the server does not know yet becomes the device's.
	/// </summary>
	private bool Owns(string guid, string deviceId)
	{
		Owner owner;
		if (_owners.TryGetValue(guid, out owner))
		{
			return owner.device == deviceId;
		}
		_owners[guid] = new Owner { device = deviceId, created = DateTime.UtcNow };
		Write("guids.json", _owners);
		return true;
	}

	// ------------------------------------------------------------------ gifts, promos, friends

	/// <summary>
	/// The player's unclaimed gifts, and in json the results of ended tournaments not yet told, or
	/// told again while their gifts are unclaimed.
	/// </summary>
	private string Gifts(Req r)
	{
		var results = new Dictionary<string, TournamentUserScore>();
		foreach (KeyValuePair<string, Dictionary<string, Score>> e in _scores)
		{
			Score s;
			if (r.guid != null && e.Value.TryGetValue(r.guid, out s) && RoundOf(e.Key) != null && Ended(e.Key)
				&& (!s.reported || PrizeGifts(r.guid, e.Key).Any(g => !g.claimed)))
			{
				results[e.Key] = Result(e.Key, r.guid);
				s.reported = true;
			}
		}
		Write("scores.json", _scores);
		var resp = new FreeGiftResponse { guid = r.guid, deviceId = r.deviceId, freeGifts = GiftsOf(r.guid).Where(g => !g.claimed).ToList(), json = JsonWriter.Serialize(results) };
		return Signed(resp, r.rid);
	}

	private List<FreeGifts> GiftsOf(string guid)
	{
		List<FreeGifts> gifts;
		return guid != null && _gifts.TryGetValue(guid, out gifts) ? gifts : new List<FreeGifts>();
	}

	/// <summary>The player's prize gifts of a tournament round.</summary>
	private IEnumerable<FreeGifts> PrizeGifts(string guid, string key)
	{
		return GiftsOf(guid).Where(g => g.isTournament && g.giftSource == key);
	}

	/// <summary>
	/// A signed PostData form. UpdatePromos gives the player's UserPromo with every scheduled promo
	/// it has not had yet added as active and the expired ones moved to inactive ("0" when there are no promos, "-1" for a bad
	/// form); GetPromosWithID gives the asked promos, each an encrypted PersonalPromoResponse.
	/// </summary>
	private string Promo(string call, NameValueCollection form)
	{
		int snType, rid;
		int.TryParse(form["snType"], out snType);
		int.TryParse(form["rid"], out rid);
		var post = new PostData { guid = form["guid"], json = form["json"], snType = snType, rid = rid, hash = form["hash"] };
		bool valid = post.ValidateMessage();
		// the promos scheduled for this server: promos.json in the data folder, else data.json's
		List<PersonalPromoResponse> promos = File.Exists(Path.Combine(DataFolder, "promos.json")) ? Read<List<PersonalPromoResponse>>("promos.json") : _setup.promos;
		if (call == "UpdatePromos")
		{
			if (!valid)
			{
				return "-1";
			}
			if (promos.Count == 0)
			{
				return "0";
			}
			UserPromo promo = HelperMethods.ParseJson<UserPromo>(post.json) ?? new UserPromo();
			// a started promo whose ShowTime (ticks) has passed goes inactive
			foreach (PromoTimer t in promo._activePromos.Where(t => t._started && promos.Any(p => p.GUID == t._promoProxyGuid && t._startTime + p.ShowTime <= DateTime.UtcNow.Ticks)).ToList())
			{
				promo._activePromos.Remove(t);
				t._inactiveStartTime = DateTime.UtcNow.Ticks;
				promo._inactivePromos.Add(t);
				promo._modified = true;
			}
			foreach (PersonalPromoResponse p in promos)
			{
				if (!promo._activePromos.Concat(promo._inactivePromos).Concat(promo._viewedPromos).Any(t => t._promoProxyGuid == p.GUID))
				{
					promo._activePromos.Add(new PromoTimer(p.GUID, false));
					promo._modified = true;
				}
			}
			return JsonWriter.Serialize(promo);
		}
		if (call == "GetPromosWithID")
		{
			PromoRequest request = valid ? HelperMethods.ParseJson<PromoRequest>(post.json) : null;
			List<string> ids = request == null ? new List<string>() : request._promoIds;
			return JsonWriter.Serialize(promos.Where(p => ids.Contains(p.GUID)).Select(p => p.GetEncryptedMessage()).ToArray());
		}
		return null;
	}

	/// <summary>
	/// The level of each asked friend the server knows (by the Facebook id of its tournament scores).
	/// </summary>
	private string SocialUsers(Req r)
	{
		var users = new Dictionary<string, SocialNetworkFacebook.SocialUserData>();
		foreach (KeyValuePair<string, Score> e in _scores.Values.SelectMany(x => x))
		{
			if (r.ids != null && e.Value.f != null && r.ids.Contains(e.Value.f) && !users.ContainsKey(e.Value.f))
			{
				PersistedData pd = HelperMethods.ParseJson<PersistedData>(ReadText(SavePath(e.Key)));
				if (pd != null)
				{
					users[e.Value.f] = new SocialNetworkFacebook.SocialUserData { x = pd.xpLevel };
				}
			}
		}
		return JsonWriter.Serialize(users);
	}

	// ------------------------------------------------------------------ tournaments

	/// <summary>
	/// The tournaments' clock: UTC, set ahead by GAME_SERVER_CLOCK_HOURS when given (to see a round end).
	/// </summary>
	private static DateTime Now
	{
		get
		{
			double hours;
			double.TryParse(Environment.GetEnvironmentVariable("GAME_SERVER_CLOCK_HOURS"), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out hours);
			return DateTime.UtcNow.AddHours(hours);
		}
	}

	private static long CurrentRound(Round t)
	{
		return (long)Math.Floor((Now - DateTime.UnixEpoch).TotalHours / t.hours);
	}

	private static DateTime StartOf(Round t, long round)
	{
		return DateTime.UnixEpoch.AddHours(t.hours * round);
	}

	private Round RoundOf(string key)
	{
		long round;
		string[] parts = (key ?? string.Empty).Split(':');
		return parts.Length == 3 && long.TryParse(parts[2], out round) ? _setup.tournaments.FirstOrDefault(t => t.theme == parts[0] && t.shard == parts[1]) : null;
	}

	private bool Ended(string key)
	{
		return Now >= EndOf(key);
	}

	private DateTime EndOf(string key)
	{
		return StartOf(RoundOf(key), long.Parse(key.Split(':')[2]) + 1);
	}

	/// <summary>
	/// The round's players of data.json and the real ones, best first, ranks from 0.
	/// </summary>
	private List<LeaderboardRank> Board(string key, Round t)
	{
		List<LeaderboardRank> board = t.players.Select(p => new LeaderboardRank { g = p.g, f = p.f, n = p.n, s = p.s }).ToList();
		Dictionary<string, Score> scores;
		if (_scores.TryGetValue(key, out scores))
		{
			board.AddRange(scores.Select(e => new LeaderboardRank { g = e.Key, f = e.Value.f, n = e.Value.n, s = e.Value.s }));
		}
		board = board.OrderByDescending(x => x.s).ToList();
		for (int i = 0; i < board.Count; i++)
		{
			board[i].r = i;
		}
		return board;
	}

	/// <summary>
	/// The ranks from `above` before the player to `below` after it (from the top when it has none).
	/// </summary>
	private static List<LeaderboardRank> Around(List<LeaderboardRank> board, string guid, int above, int below)
	{
		int me = Math.Max(0, board.FindIndex(x => x.g == guid));
		int from = Math.Max(0, me - above);
		return board.Skip(from).Take(me - from + below + 1).ToList();
	}

	private Tournament Listed(Round t, string guid)
	{
		long round = CurrentRound(t);
		string key = t.theme + ":" + t.shard + ":" + round;
		List<LeaderboardRank> board = Board(key, t);
		LeaderboardRank me = board.FirstOrDefault(x => x.g == guid);
		return new Tournament
		{
			key = key, theme = t.theme, startTime = StartOf(t, round), endTime = StartOf(t, round + 1), minBetAmount = t.minBetAmount,
			numPlayers = board.Count, prizePool = t.prizePool, yourScore = me == null ? 0 : me.s, yourRank = me == null ? board.Count : me.r,
			yourBet = me == null ? 0 : _scores[key][guid].b
		};
	}

	/// <summary>
	/// The player's result: final once the round has ended, with the prize of its rank, which comes
	/// as two tournament gifts (coins and XP, giftSource the key) made once among the player's gifts.
	/// </summary>
	private TournamentUserScore Result(string key, string guid)
	{
		bool final = Ended(key);
		LeaderboardRank me = Board(key, RoundOf(key)).FirstOrDefault(x => x.g == guid);
		Payout pay = final && me != null ? RoundOf(key).payouts.OrderBy(p => p.rank).FirstOrDefault(p => p.rank >= me.r) : null;
		if (!_gifts.ContainsKey(guid))
		{
			_gifts[guid] = new List<FreeGifts>();
		}
		if (pay != null && !PrizeGifts(guid, key).Any())
		{
			_gifts[guid].Add(new FreeGifts { guid = guid, giftGuid = Guid.NewGuid().ToString("N"), prizeId = (int)TreasurePrizeType.CoinVariableAmount, quantity = (ulong)pay.coins, isTournament = true, giftSource = key, giftDescription = "Tournament prize" });
			_gifts[guid].Add(new FreeGifts { guid = guid, giftGuid = Guid.NewGuid().ToString("N"), prizeId = (int)TreasurePrizeType.ExperienceVariableAmount, quantity = (ulong)pay.xp, isTournament = true, giftSource = key, giftDescription = "Tournament prize" });
			Write("gifts.json", _gifts);
		}
		var gifts = new FreeGiftResponse { guid = guid, freeGifts = PrizeGifts(guid, key).ToList() };
		return new TournamentUserScore { key = key, final = final, coinPrize = pay == null ? 0 : pay.coins, xpPrize = pay == null ? 0 : pay.xp, gifts = JsonWriter.Serialize(gifts) };
	}

	/// <summary>
	/// Keeps the player's score (while the round runs, and the final post sent as its time runs out
	/// while the result is not yet told) and answers the board around it, or for the final post the
	/// player's result.
	/// </summary>
	private string PostScore(Req r, bool final)
	{
		Round t = RoundOf(r.key);
		if (t == null || r.guid == null)
		{
			return null;
		}
		bool ended = Ended(r.key);
		if (!_scores.ContainsKey(r.key))
		{
			_scores[r.key] = new Dictionary<string, Score>();
		}
		Score s;
		if (!_scores[r.key].TryGetValue(r.guid, out s) && !ended)
		{
			_scores[r.key][r.guid] = s = new Score();
		}
		if (s != null)
		{
			if (!ended || (final && !s.reported))
			{
				s.s = r.score;
				s.b = r.bet;
			}
			s.f = r.fbId;
			s.n = r.name;
			s.reported |= final && ended;
		}
		Write("scores.json", _scores);
		if (final)
		{
			return JsonWriter.Serialize(Result(r.key, r.guid));
		}
		List<LeaderboardRank> board = Board(r.key, t);
		long left = Math.Max(0, (long)(EndOf(r.key) - Now).TotalSeconds);
		return JsonWriter.Serialize(new LeaderboardResponse { k = r.key, c = board.Count, p = t.prizePool, e = left, r = Around(board, r.guid, 3, 3) });
	}

	// ------------------------------------------------------------------ files

	private static string Signed(ValidatingMessage message, int rid)
	{
		message.rid = rid;
		message.SetHash();
		return JsonWriter.Serialize(message);
	}

	/// <summary>
	/// Guids name files, so only letters, digits and '-' pass.
	/// </summary>
	private static bool Safe(string guid)
	{
		return !string.IsNullOrEmpty(guid) && guid.All(c => char.IsAsciiLetterOrDigit(c) || c == '-');
	}

	private string SavePath(string guid)
	{
		return Path.Combine(DataFolder, "saves", guid + ".json");
	}

	private static string ReadText(string path)
	{
		return File.Exists(path) ? File.ReadAllText(path) : null;
	}

	private T Read<T>(string name) where T : new()
	{
		string text = ReadText(Path.Combine(DataFolder, name));
		return text == null ? new T() : JsonReader.Deserialize<T>(text);
	}

	private void Write(string name, object value)
	{
		File.WriteAllText(Path.Combine(DataFolder, name), JsonWriter.Serialize(value));
	}

	private void Log(string line)
	{
		File.AppendAllText(Path.Combine(DataFolder, "log.txt"), DateTime.UtcNow.ToString("o") + " " + line + "\n");
	}
}
