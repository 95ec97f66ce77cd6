using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using JsonFx.Json;
using UnityEngine;

/// <summary>
/// Client of the game's server. The address is the setting GAME_SERVER_URL (default
/// http://127.0.0.1:8085); the save API is under /api, downloadable files under /files, promos
/// under /promo. Each call is one HTTP POST whose body is a JSON object (always with the player's
/// guid and deviceId); the answer's text is parsed and handed to the caller's callback. Answers
/// that are ValidatingMessages must echo the request's rid and carry its hash.
/// </summary>
public class RemoteSaves : MonoBehaviour
{
	public enum ServerType
	{
		Prod,
		Dev,
		Local
	}

	private const string SERVER_SETTING = "GAME_SERVER_URL";
	private const string DEFAULT_SERVER = "http://127.0.0.1:8085";
	private const int CLIENT_VERSION = 51;
	private const float CONNECT_TIMEOUT = 10f;
	private const float TOTAL_TIMEOUT = 30f;
	private const float RETRY_DELAY = 10f;
	private const float FREE_GIFT_CHECK_INTERVAL = 60f;
	private const int FINAL_SCORE_TRIES = 3;

	/// <summary>
	/// Result code of a request whose device id does not belong to the guid.
	/// </summary>
	public const int DEVICEID_GUID_MISMATCH_ERROR_INT = -6;

	public static ServerType _server = ServerType.Prod;
	public static int _localServerCounter;
	public static bool _forceUpdate;
	/// <summary>
	/// Whether files come from a separate file host; this build serves them from the game server.
	/// </summary>
	public static bool _s3Server;

	public static string ANDROID_STORE_URL { get { return "market://details?id=" + GameConsts.BUNDLE_ID; } }
	public static string ANDROID_STORE_URL_ALTERNATE { get { return "https://play.google.com/store/apps/details?id=" + GameConsts.BUNDLE_ID; } }

	/// <summary>
	/// The server's base address (every server type points at the configured one).
	/// </summary>
	private static string ServerUrl
	{
		get
		{
			string url = Environment.GetEnvironmentVariable(SERVER_SETTING);
			return (string.IsNullOrEmpty(url) ? DEFAULT_SERVER : url).TrimEnd('/');
		}
	}

	public static string SAVE_HOST { get { return ServerUrl + "/api"; } }
	public static string VERSION_HOST { get { return ServerUrl + "/files"; } }
	public static string PROMO_URL { get { return ServerUrl + "/promo"; } }
	public static string PD_VERIFY_URL { get { return SAVE_HOST + "/pd/verify"; } }

	private static RemoteSaves _instance;

	/// <summary>
	/// The client, made on first use on its own object that survives scene loads.
	/// </summary>
	public static RemoteSaves instance
	{
		get
		{
			if (_instance == null)
			{
				var go = new GameObject("Remote Saves");
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<RemoteSaves>();
			}
			return _instance;
		}
	}

	public bool _connected = true;
	/// <summary>
	/// Set while this device's claim on the guid is disputed; save verification waits meanwhile.
	/// </summary>
	public bool _ApiLocked;
	public int _versionRequired;
	public int _versionOptional;
	public string _newVersionText;

	private float _lastFreeGiftCheck = float.MinValue;

	private class VersionAnswer
	{
		public int required;
		public int optional;
		public string text;
		public DateTime time;
	}

	/// <summary>
	/// Checks at once, and again when the game is loaded, so that a version the server requires is
	/// asked for.
	/// </summary>
	void Start()
	{
		CheckConnection(null);
		StartCoroutine(WhenFullyLoaded(() => CheckConnection(null)));
	}

	private static IEnumerator WhenFullyLoaded(Action then)
	{
		while (!Brain.FullyLoaded)
		{
			yield return null;
		}
		then();
	}

	// ------------------------------------------------------------------ requests

	private static Dictionary<string, object> Body(params object[] keysAndValues)
	{
		var body = new Dictionary<string, object>();
		PersistedData pd = DataPersister.instance == null ? null : DataPersister.instance._data;
		body["guid"] = pd == null ? null : pd.guid;
		body["deviceId"] = HelperMethods.DeviceId;
		body["clientVersion"] = CLIENT_VERSION;
		for (int i = 0; i + 1 < keysAndValues.Length; i += 2)
		{
			body[(string)keysAndValues[i]] = keysAndValues[i + 1];
		}
		return body;
	}

	private static int NewRid()
	{
		int rid = 0;
		while (rid == 0)
		{
			rid = UnityEngine.Random.Range(int.MinValue, int.MaxValue);
		}
		return rid;
	}

	/// <summary>
	/// Posts the body as JSON to SAVE_HOST + path; onText gets the answer text, onError the error
	/// (a failed request or an empty answer).
	/// </summary>
	private void Post(string path, object body, Action<string> onText, Action<string> onError)
	{
		StartCoroutine(PostCor(path, body, onText, onError));
	}

	private IEnumerator PostCor(string path, object body, Action<string> onText, Action<string> onError)
	{
		byte[] bytes = Encoding.UTF8.GetBytes(JsonWriter.Serialize(body));
		var www = new FCWWW();
		var result = new FCWWW.FCWWWResult();
		yield return StartCoroutine(www.Post(result, SAVE_HOST + path, null, bytes, CONNECT_TIMEOUT, TOTAL_TIMEOUT));

		string error = result.error;
		if (error == null && string.IsNullOrEmpty(result.www.text))
		{
			error = "empty answer";
		}
		if (error != null)
		{
			FC.Debug.LogWarning(string.Format("RemoteSaves {0}: {1}", path, error));
			if (onError != null)
			{
				onError(error);
			}
			yield break;
		}
		if (onText != null)
		{
			onText(result.www.text);
		}
	}

	/// <summary>
	/// Posts and parses the answer as T; a failed request or unreadable answer gives onError.
	/// </summary>
	private void PostFor<T>(string path, object body, Action<T> onAnswer, Action<string> onError) where T : class
	{
		Post(path, body, text =>
		{
			T answer = HelperMethods.ParseJson<T>(text);
			if (answer == null)
			{
				FC.Debug.LogWarning(string.Format("RemoteSaves {0}: unreadable answer: {1}", path, HelperMethods.MaxLength(text, 200)));
				if (onError != null)
				{
					onError("unreadable answer");
				}
				return;
			}
			onAnswer(answer);
		}, onError);
	}

	private void RetryLater(Action request)
	{
		StartCoroutine(RetryLaterCor(request));
	}

	private IEnumerator RetryLaterCor(Action request)
	{
		yield return new WaitForSeconds(RETRY_DELAY);
		request();
	}

	private static void SetServerTime(DateTime serverUtc)
	{
		if (ServerTimeManager.instance != null && HelperMethods.IsSet(serverUtc))
		{
			ServerTimeManager.instance.SetServerTimeUtc(serverUtc);
		}
	}

	// ------------------------------------------------------------------ player identity and saves

	/// <summary>
	/// POST /guid/new {rid}: a GuidResponse for this device, retried until it comes. When the
	/// server already has a save for the device (hasData), that save is offered to load.
	/// </summary>
	public void GetNewGuid(Action<GuidResponse> cb)
	{
		int rid = NewRid();
		PostFor<GuidResponse>("/guid/new", Body("rid", rid), resp =>
		{
			if (!resp.ValidateMessage(rid) || string.IsNullOrEmpty(resp.guid))
			{
				RetryLater(() => GetNewGuid(cb));
				return;
			}
			SetServerTime(resp.date);
			cb(resp);
			if (resp.hasData && UiManager.instance != null)
			{
				UiManager.instance.GotExistingGuidSoShowDialogAndDownloadExistingSave(resp.guid, false);
			}
		}, error => RetryLater(() => GetNewGuid(cb)));
	}

	/// <summary>
	/// POST /guid/register {rid}: makes this device the owner of the player's guid; unlocks the
	/// API and calls done once the server agrees (retried until it does).
	/// </summary>
	public void RegisterGuid(Action done)
	{
		int rid = NewRid();
		PostFor<GuidResponse>("/guid/register", Body("rid", rid), resp =>
		{
			if (!resp.ValidateMessage(rid))
			{
				RetryLater(() => RegisterGuid(done));
				return;
			}
			SetServerTime(resp.date);
			_ApiLocked = false;
			if (done != null)
			{
				done();
			}
		}, error => RetryLater(() => RegisterGuid(done)));
	}

	/// <summary>
	/// Locks the API and asks the player to resolve the device/guid conflict once the game is
	/// loaded.
	/// </summary>
	public void ShowDeviceGuidConflictScreen()
	{
		_ApiLocked = true;
		StartCoroutine(WhenFullyLoaded(() => UiManager.instance.ShowDeviceGuidConflictScreen()));
	}

	/// <summary>
	/// POST /save/get {guid: the save's guid, rid}: the save's PersistedData JSON (hashed with
	/// rid), handed on with the rid to check it against. A failure offers to try again.
	/// </summary>
	public void GetSave(string guid, Action<int> progressCb, Action<string, int> cb)
	{
		int rid = NewRid();
		Dictionary<string, object> body = Body("rid", rid);
		body["guid"] = guid;
		Post("/save/get", body, text =>
		{
			if (progressCb != null)
			{
				progressCb(100);
			}
			cb(text, rid);
		}, error =>
		{
			Brain.instance.ShowGenericErrorMessage("Could not download your saved game.", () => GetSave(guid, progressCb, cb));
		});
	}

	/// <summary>
	/// POST /save/put {save}: the player's save (PersistedData JSON with its hash), kept by the
	/// server for /save/get. The answer is a result code; DEVICEID_GUID_MISMATCH_ERROR_INT means
	/// another device owns the guid. Nothing is sent while the API is locked.
	/// </summary>
	public void UploadSave(PersistedData pd)
	{
		if (_ApiLocked || string.IsNullOrEmpty(pd.guid))
		{
			return;
		}
		pd.SetHash();
		Post("/save/put", Body("save", JsonWriter.Serialize(pd)), answer =>
		{
			if (answer.Trim() == DEVICEID_GUID_MISMATCH_ERROR_INT.ToString())
			{
				ShowDeviceGuidConflictScreen();
			}
		}, null);
	}

	/// <summary>
	/// Forgets what was fetched for the previous data: the next gift check goes to the server.
	/// </summary>
	public void ResetData()
	{
		_lastFreeGiftCheck = float.MinValue;
	}

	/// <summary>
	/// POST /version {}: {"required", "optional", "text", "time"}. Records whether the server
	/// answers and the server's time, asks for an update when this version is too old, and shows
	/// or clears the no-connection dialog.
	/// </summary>
	public void CheckConnection(Action<bool> cb)
	{
		PostFor<VersionAnswer>("/version", Body(), answer =>
		{
			_connected = true;
			_versionRequired = answer.required;
			_versionOptional = answer.optional;
			_newVersionText = answer.text;
			SetServerTime(answer.time);

			DownloadingAndErrorDialog noInternet = DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.NoInternet);
			if (noInternet != null)
			{
				noInternet.HideImmediately();
			}
			// One dialog: another answer may come before the dialog has shown.
			if (Brain.FullyLoaded && UiManager.instance != null && NewVersionAvailableDialog.instance == null)
			{
				PersistedDataLog log = DataPersister.instance._log;
				if (_forceUpdate || _versionRequired > CLIENT_VERSION)
				{
					UiManager.instance.ShowNewVersionAvailableDialog(true);
				}
				else if (_versionOptional > CLIENT_VERSION && log != null && _versionOptional >= log.nextOptionalVersionForDialog)
				{
					UiManager.instance.ShowNewVersionAvailableDialog(false);
				}
			}
			if (cb != null)
			{
				cb(true);
			}
		}, error =>
		{
			_connected = false;
			if (Brain.FullyLoaded && DownloadingAndErrorDialog.GetInstance(DownloadingAndErrorDialog.DialogState.NoInternet) == null)
			{
				Brain.instance.ShowDownloadingAndErrorDialog(DownloadingAndErrorDialog.DialogState.NoInternet, error);
			}
			if (cb != null)
			{
				cb(false);
			}
		});
	}

	// ------------------------------------------------------------------ reports

	/// <summary>
	/// POST /log/error {category, message, important}; the answer is not read.
	/// </summary>
	public void UploadUserError(string category, string message, bool important = true)
	{
		Post("/log/error", Body("category", category, "message", message, "important", important), null, null);
	}

	/// <summary>
	/// POST /track/event: the TrackingEvent's JSON, stamped with the player's state.
	/// </summary>
	public void UploadUserEvent(TrackingEvent e)
	{
		Brain brain = Brain.instance;
		PersistedData pd = DataPersister.instance == null ? null : DataPersister.instance._data;
		if (pd != null)
		{
			e.playerGuid = pd.guid;
			e.bank_balance = pd.numCoins;
			e.experience = pd.xpAmount;
			e.level = pd.xpLevel;
			e.themesUnlocked = pd.unlockedMachines == null ? 0 : pd.unlockedMachines.Count;
		}
		e.deviceId = HelperMethods.DeviceId;
		e.version_number = CLIENT_VERSION;
		e.platform = HelperMethods.OperatingSystem;
		e.is_payer = brain != null && brain.IsPayer();
		if (string.IsNullOrEmpty(e.playerFbId) && DataPersister.instance != null)
		{
			e.playerFbId = DataPersister.instance._FacebookUserId;
		}
		Post("/track/event", e, null, null);
	}

	/// <summary>
	/// POST /track/user: the player's profile (UserTrackingData), once the player has a guid.
	/// </summary>
	public void UploadUserTrackingData()
	{
		if (DataPersister.instance == null || DataPersister.instance._data == null || string.IsNullOrEmpty(DataPersister.instance._data.guid))
		{
			return;
		}
		UserTrackingData._instance.UpdateData();
		Post("/track/user", UserTrackingData._instance, null, null);
	}

	// ------------------------------------------------------------------ purchases

	/// <summary>
	/// POST /iap/verify {receipt, txId, sku, quantity, json, signature, userId, rid}: a
	/// ReceiptVerificationResponse. Only a signed answer for this player that says valid counts as
	/// verified; anything else, a failed request included, is an error.
	/// </summary>
	public void VerifyReceipt(IapSignatureCheck check)
	{
		int rid = NewRid();
		string guid = DataPersister.instance._data.guid;
		Dictionary<string, object> body = Body("rid", rid, "receipt", check.token, "txId", check.orderId, "sku", check.sku,
			"quantity", 1, "json", check.json, "signature", check.signature, "userId", guid);
		PostFor<ReceiptVerificationResponse>("/iap/verify", body, resp =>
		{
			if (resp.ValidateMessage(rid) && resp.valid && resp.guid == guid)
			{
				check.Success();
			}
			else
			{
				check.Error("receipt not verified");
			}
		}, error => check.Error("receipt verification failed: " + error));
	}

	// ------------------------------------------------------------------ gifts

	/// <summary>
	/// POST /gifts/get {rid}: a FreeGiftResponse (gifts, and in json the player's tournament
	/// results by key). Without forceCheck, asks at most once a minute. Failures are only logged.
	/// </summary>
	public void GetFreeGifts(Action<FreeGiftResponse> cb, bool forceCheck)
	{
		if (!forceCheck && Time.realtimeSinceStartup - _lastFreeGiftCheck < FREE_GIFT_CHECK_INTERVAL)
		{
			return;
		}
		_lastFreeGiftCheck = Time.realtimeSinceStartup;
		int rid = NewRid();
		PostFor<FreeGiftResponse>("/gifts/get", Body("rid", rid), resp =>
		{
			if (!resp.ValidateMessage(rid))
			{
				return;
			}
			if (resp.freeGifts == null)
			{
				resp.freeGifts = new List<FreeGifts>();
			}
			cb(resp);
		}, null);
	}

	/// <summary>
	/// POST /gifts/claim {giftGuid, quantity}; the answer is not read.
	/// </summary>
	public void ClaimFreeGift(string giftGuid, double quantity)
	{
		Post("/gifts/claim", Body("giftGuid", giftGuid, "quantity", quantity), null, null);
	}

	// ------------------------------------------------------------------ tournaments

	/// <summary>
	/// POST /tournaments/list {first}: Tournament[]; null on failure.
	/// </summary>
	public void GetTournaments(Action<Tournament[]> cb, bool firstLoad)
	{
		PostFor<Tournament[]>("/tournaments/list", Body("first", firstLoad), cb, error => cb(null));
	}

	/// <summary>
	/// POST /tournaments/score {key, score, bet, fbId, name}: a LeaderboardResponse; null on
	/// failure.
	/// </summary>
	public void PostTournamentScore(Action<LeaderboardResponse> cb, string key, double score, double bet)
	{
		PostFor<LeaderboardResponse>("/tournaments/score", ScoreBody(key, score, bet), cb, error => cb(null));
	}

	/// <summary>
	/// POST /tournaments/score/final {key, score, bet, fbId, name}: the TournamentUserScore;
	/// tried FINAL_SCORE_TRIES times.
	/// </summary>
	public void PostTournamentScoreFinal(Action<TournamentUserScore> cb, string key, double score, double bet)
	{
		PostFinal(cb, key, score, bet, 1);
	}

	private void PostFinal(Action<TournamentUserScore> cb, string key, double score, double bet, int attempt)
	{
		PostFor<TournamentUserScore>("/tournaments/score/final", ScoreBody(key, score, bet), cb, error =>
		{
			if (attempt < FINAL_SCORE_TRIES)
			{
				RetryLater(() => PostFinal(cb, key, score, bet, attempt + 1));
			}
		});
	}

	private static Dictionary<string, object> ScoreBody(string key, double score, double bet)
	{
		return Body("key", key, "score", score, "bet", bet,
			"fbId", DataPersister.instance._FacebookUserId, "name", DataPersister.instance._FirstName);
	}

	/// <summary>
	/// POST /tournaments/myscores {}: TournamentUserScore[]; null on failure.
	/// </summary>
	public void GetMyScores(Action<TournamentUserScore[]> cb)
	{
		PostFor<TournamentUserScore[]>("/tournaments/myscores", Body(), cb, error => cb(null));
	}

	/// <summary>
	/// POST /tournaments/results {key, above, below}: LeaderboardRank[] around the player; empty
	/// on failure.
	/// </summary>
	public void GetResultsForTournament(Action<LeaderboardRank[]> cb, string key, int above, int below)
	{
		PostFor<LeaderboardRank[]>("/tournaments/results", Body("key", key, "above", above, "below", below), cb,
			error => cb(new LeaderboardRank[0]));
	}

	/// <summary>
	/// POST /tournaments/payouts {key}: TournamentPayoutLevel[]; null on failure.
	/// </summary>
	public void GetPayoutWithKeyForTournament(Action<TournamentPayoutLevel[]> cb, string key)
	{
		PostFor<TournamentPayoutLevel[]>("/tournaments/payouts", Body("key", key), cb, error => cb(null));
	}

	// ------------------------------------------------------------------ social

	/// <summary>
	/// POST /social/users {ids}: {"snId": {"x": level}, ...} for the friends the server knows;
	/// empty on failure.
	/// </summary>
	public void GetDataForUsersSocialNetworkIds(List<string> ids, Action<Dictionary<string, SocialNetworkFacebook.SocialUserData>> cb)
	{
		PostFor<Dictionary<string, SocialNetworkFacebook.SocialUserData>>("/social/users", Body("ids", ids), cb,
			error => cb(new Dictionary<string, SocialNetworkFacebook.SocialUserData>()));
	}

	/// <summary>
	/// POST /social/feedclick {postGuid, fromRequest, accessToken}: the answer is a message for the
	/// player.
	/// </summary>
	public void FacebookClickFeed(string postGuid, bool fromRequest, string accessToken, Action<string> cb)
	{
		Post("/social/feedclick", Body("postGuid", postGuid, "fromRequest", fromRequest, "accessToken", accessToken), cb,
			error => cb("Sorry, this gift can't be claimed right now. Please try again later."));
	}

	/// <summary>
	/// Link a friend opens to join: /invite?guid=...&amp;channel=... on the server (2 email, 3 SMS).
	/// </summary>
	public string GetFriendInviteUrl(int channel)
	{
		return string.Format("{0}/invite?guid={1}&channel={2}", ServerUrl, Uri.EscapeDataString(DataPersister.instance._data.guid ?? string.Empty), channel);
	}
}
