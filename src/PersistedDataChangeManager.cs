/*
 * Batches game-state changes into numbered change sets, queues them, and posts them one at a time
 * to a server that checks them against its copy of the persisted data. AddChange holds changes
 * back until the game, the tuning data and the save guid are ready, then fills the open set.
 * CommitAndVerifyChanges seals that set with a checksum and queues it. A per-frame timer coroutine
 * starts ProcessQueueCor, which merges small queued sets, sends the head set, and then advances
 * the queue, retries after a short wait, or hands off to out-of-sync recovery. OnDataLoaded must
 * run after each load to reset the queue, restore saved sets and start the timer.
 */
using UnityEngine;
using System;
using JsonFx.Json;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

//----------------------------------------------
//PersistedDataChangeManager is a MonoBehaviour created by its own static constructor.
//It's there so we can start coroutines and use Time.time to control the flow of the code without forcing "Update".
//
//1) SubscribeToVerificationSuccess: by subscribing to this you can get callbacks every time we verify a change sent to the server.
//Each game system should have code to handle verifications since code flow is not in a single path anymore 
//---------------------------------------------
#pragma warning disable 0649
public class PersistedDataChangeManager : MonoBehaviour
{
	/// <summary>
	/// Set in Awake. The static constructor adds the component, and Unity runs Awake inside
	/// AddComponent for an active object, so the first use of this type already leaves this
	/// assigned.
	/// </summary>
	public static PersistedDataChangeManager instance;
	
	/// <summary>
	/// Caps both the queue capacity and the total number of changes one request may carry after
	/// merging. It matches MAX_CHANGES_PER_CHANGE_SET.
	/// </summary>
	private const int CHANGE_QUEUE_MAX_SIZE = 50;
	private const float QUEUE_TIMER = 5f;
	/// <summary>
	/// Fallback delay before the timer tries again. CommitAndVerifyChanges sets the due time to
	/// zero so that a fresh set is sent on the next frame.
	/// </summary>
	private const float QUEUE_TIMER_LONG = 60f;

	/// <summary>
	/// Codes compared against PersistedDataVerifyResponse._result in ProcessQueueCor.
	/// </summary>
	private const int RESULT_SUCCESS = 0;
	private const int RESULT_RETRY = -3;
	private const int RESULT_OOS = -4;
	private const int RESULT_NOT_SET = -5;
		
	//------------------------------------
	//CHANGE QUEUE
	//------------------------------------
	private FCArrayQueue<PersistedDataChangeSet> _changeQueue = new FCArrayQueue<PersistedDataChangeSet>(CHANGE_QUEUE_MAX_SIZE);
	//------------------------------------
	//all our change are associated with this.
	private PersistedDataChangeSet _currentChange = null;
	/// <summary>
	/// Sets handed in through Restore wait here until OnDataLoaded moves them into the queue.
	/// </summary>
	private PersistedDataChangeSet[] _fromDisk = null;
	//------------------------------------
	private PersistedDataChangeSet _currentChangeBeingVerified = null;
	private float _processQueueTime = 99f;
	
	//------------------------------------
	private event Action<PersistedDataChangeInfoBase, PersistedDataVerifyResponse> _onVerificationSuccess;
	
	//this will only be set the first time around, we don't need it anymore after we've verified fully.
	private string _snapshotPd = null;
	/// <summary>
	/// Static counter for the id the next new change set receives. Each set takes one id, so a set
	/// holding many changes still uses a single number.
	/// </summary>
	private static ulong _nextChangeId = 0;
	/// <summary>
	/// Changes added before ReadyForChanges holds. AfterLoaded replays them in their original
	/// order.
	/// </summary>
	private List<PersistedDataChangeInfoBase> _preloadedChanges = null;
	
	/// <summary>
	/// Re-added on every OnDataLoaded and dropped once a set is committed.
	/// </summary>
	private List<PersistedDataChangeInfoBase> _specialChanges = null;
	
	/// <summary>
	/// Runs on first use of the type and creates the hosting GameObject, so no scene object is
	/// needed.
	/// </summary>
	static PersistedDataChangeManager()
	{
		var go = new GameObject("Persisted Data Change Manager");
		go.AddComponent<PersistedDataChangeManager>();
	}

	private void Awake()
	{
		instance = this;
	}
	
	/// <summary>
	/// AfterLoaded runs each time tuning data arrives, because readiness depends on that data.
	/// </summary>
	private void Start()
	{
		TuningDataManager.instance.AddOnGotTuningDataCallback(td =>
		{
			AfterLoaded();
		});
	}

	/// <summary>
	/// Clears the queue and any in-flight state, then restores saved sets. It takes the next id
	/// from the head set's highest id when sets are queued, otherwise from pd.numChanges. Clearing
	/// _currentChangeBeingVerified also makes an in-flight ProcessQueueCor notice the reload and
	/// retry.
	/// </summary>
	public void OnDataLoaded(PersistedData pd)
	{
		FC.Debug.Log("PersistedDataChangeManager.OnDataLoaded: cleaning queue");
		//cleanup stuff
        _changeQueue.Reset(CHANGE_QUEUE_MAX_SIZE);
        _currentChange = null;
		_currentChangeBeingVerified = null;
        _preloadedChanges = null;
        //moving stuff over from disk, if any.
		if (_fromDisk != null)
		{
			_changeQueue.Restore(_fromDisk);
			_fromDisk = null;
		}

		var peeked = _changeQueue.Peek();

		if (peeked != null)
		{
			// Max covers unmerged sets, whose _maxChangeId stays 0.
			_nextChangeId = Math.Max(peeked._maxChangeId, peeked._minChangeId);
		}
		else
		{
			_nextChangeId = pd.numChanges;
		}

		FC.Debug.LogFormat("PersistedDataChangeManager.OnDataLoaded: setting _nextChangeId to {0}, pd.numChanges = {1}", _nextChangeId, pd.numChanges);

		// With at most one change applied and a guid present, the full serialized data is kept as
		// a snapshot. It is attached to each send until a verification succeeds.
		if (_nextChangeId <= 1 && pd.guid.IsNotEmpty())
		{
			pd.SetHash();
			FC.Debug.Log("PersistedDataChangeManager.OnDataLoaded: _nextChangeId is <= 1, so serializing our PD to send with 1st change.");
            _snapshotPd = JsonWriter.Serialize(pd);
		}
		else
		{
			_snapshotPd = null;
		}

		if (_specialChanges != null)
		{
			// Special changes are re-added after every load until a commit clears them.
			_specialChanges.Map(x =>
			{
				AddChange(x);
			});
		}

        //now start things off and assume the worst.
		_processQueueTime = Time.time + QUEUE_TIMER_LONG;
		StopCoroutine(ProcessQueueCor());
		StopCoroutine(ProcessQueueTimerCor());
		// The timer only fires once _processQueueTime, just set 60 s ahead, has passed or a commit
		// zeroes it.
		StartCoroutine(ProcessQueueTimerCor());
	}

	public static void GenerateRng()
	{
		// Rebuilds the shared random generator from the tuning seed and the current change id. The
		// same id and tuning value give the same seed.
		Brain.instance._secureRnd = GenerateSecureRNG(_nextChangeId, TuningDataManager._data.rng);
	}

	public static UnityRandom GenerateSecureRNG(ulong nextChangeId, int tuningDataRandom)
	{
		// The seed text is the two numbers concatenated. For example, tuning value 7 and change id
		// 12 give "712".
		var rndSeedRaw = string.Format("{0}{1}", tuningDataRandom.ToString(), nextChangeId.ToString());
		var hashCode = SimpleHash.GetHashCode(rndSeedRaw.GetBytes());
		// In C#'s default unchecked arithmetic this wraps around, shifting the value by 2^31. For
		// example, 0 becomes int.MinValue and 5 becomes -2147483643.
		var rndSeed = (int)hashCode - int.MaxValue - 1;
		FC.Debug.LogFormat("generating new random with seed from value({0}), hash({1}), nextChangeId({2}), tuningDataRandom({3}): {4}", rndSeedRaw, hashCode.ToString(), nextChangeId.ToString(), tuningDataRandom.ToString(), rndSeed.ToString());
		var newRnd = new UnityRandom(rndSeed);
		return newRnd;
	}
	
	/// <summary>
	/// Replays buffered changes through AddChange, then commits them. It does nothing until
	/// ReadyForChanges holds, so buffered changes wait for a later call.
	/// </summary>
	public void AfterLoaded()
	{
		if (ReadyForChanges)
		{
			if (_preloadedChanges != null)
			{
                FC.Debug.Log("PersistedDataChangeManager.AfterLoaded: found preloaded changes.");
				var c = _preloadedChanges.Count;

				if (c > 0)
				{
					for (var i = 0; i < c; i++)
					{
						AddChange(_preloadedChanges[i]);
					}
				}

				_preloadedChanges = null;
			}

			CommitAndVerifyChanges();
		}
	}
	
	/// <summary>
	/// All four conditions must hold before AddChange fills a set. Until then, changes are
	/// buffered.
	/// </summary>
	public bool ReadyForChanges
	{
		get
		{
			return Brain.FullyLoaded
				&& DataPersister.instance._data.guid.IsNotEmpty()
			 	&& TuningDataManager.instance != null
				&& TuningDataManager.instance._tuningDataDownloaded;
		}
	}
	
	//--------------------------------------------------------------
	//PUBLIC METHODS
	//--------------------------------------------------------------
	
	public void AddSpecialChange(PersistedDataChangeInfoBase change)
	{	
		if (_specialChanges == null)
		{
			_specialChanges = new List<PersistedDataChangeInfoBase>();
		}
		
		FC.Debug.Log("PersistedDataChangeManager.AddSpecialChange: adding special change of type " + change.GetType());
		
		// Only stored here. OnDataLoaded later puts these into a set through AddChange.
		_specialChanges.Add(change);
	}
	
	public void AddChange(PersistedDataChangeInfoBase change)
	{
		// Before readiness, changes are buffered, and the list is created on first use.
		if (!ReadyForChanges)
		{
			(_preloadedChanges = _preloadedChanges ?? new List<PersistedDataChangeInfoBase>()).Add(change);
			return;
		}

		//this should really NEVER happen. in cases where we're really confused it could, but.
		if (Brain.instance._secureRnd == null)
		{
			GenerateRng();
		}

		// Opens a set lazily. The post-increment gives the new set the current id and advances the
		// counter.
		_currentChange = _currentChange ?? new PersistedDataChangeSet(_nextChangeId++);

		// A full set is sealed and queued, then the recursion places the change in a new set with
		// the next id. An empty set always accepts a change, so this recurses at most once.
		if (!_currentChange.AddChange(change))
		{
			CommitAndVerifyChanges();
			AddChange(change);
		}
	}

	public void CommitAndVerifyChanges()
	{
        // There is nothing to seal when no set is open or it is empty, so empty sets are never
        // queued.
        if (_currentChange == null || _currentChange._numChanges == 0)
		{
			return;
		}
		
		// EndChanges appends the checksum, which may take the last slot reserved for it.
		_currentChange.EndChanges(Brain.instance);
		_changeQueue.Enqueue(_currentChange);
		FC.Debug.Log("PersistedDataChangeManager.CommitAndVerifyChanges: added change group to queue for verification: " + _currentChange.ToString());
		_currentChange = null;
        _specialChanges = null;

		// Zero makes the timer coroutine start processing on its next frame.
		_processQueueTime = 0f;
	}

	public void SubscribeToVerificationSuccess(Action<PersistedDataChangeInfoBase, PersistedDataVerifyResponse> action)
	{
		// Removing first keeps the same delegate from being subscribed twice.
		_onVerificationSuccess -= action;
		_onVerificationSuccess += action;
	}

	/// <summary>
	/// Used when the local count is behind the set's first id. There is no server data to apply, so
	/// the existing save is downloaded again.
	/// </summary>
	private void OOS()
	{
		FC.Debug.LogError("OOS! OOS! OOS! OOS! OOS!");
		UiManager.instance.GotExistingGuidSoShowDialogAndDownloadExistingSave(DataPersister.instance._data.guid, false);
	}

	/// <summary>
	/// Used for an OOS or unrecognised result. It logs details, then reloads from the server's
	/// verified data together with the response's rid.
	/// </summary>
	private void OOS(PersistedDataChangeSet changeSet, PersistedDataVerifyResponse response)
	{
		FireOOSLog(changeSet, response);
		UiManager.instance.ResetDataAndLoadSave(response._verifedPd, DataPersister.instance._data.guid, response.rid);
	}

	/// <summary>
	/// Builds and logs one OOSException report. It only does so when the server asks for a dump and
	/// at least one error text is set.
	/// </summary>
	private void FireOOSLog(PersistedDataChangeSet changeSet, PersistedDataVerifyResponse response)
	{
		//only on real oos!
		if (!response._doDumpException)
		{
			FC.Debug.Log("PersistedDataChangeManager.FireOOSLog: do dump exception is false");
			return;
		}

		//fire off an exception with everything in it.
		var clientError = response._clientError;
		var nonStrictError = response._nonStrictError;

		if (string.IsNullOrEmpty(clientError) && string.IsNullOrEmpty(nonStrictError))
		{
			FC.Debug.Log("PersistedDataChangeManager.FireOOSLog: all errors are empty");
			return;
		}

		//these errors might be non-empty when response._doDumpException is set to true by server for no reason.
		//this bool helps to detect if we truly have an OOS
		var strictOOS = true;
		var sb = new System.Text.StringBuilder();
		const string SEP = "--------------------------------------------------------------------------------";
		sb.AppendLine("PersistedDataChangeManager.FireOOSLog: got OOS response");
		sb.AppendLine(SEP);

		if (clientError.IsNotEmpty())
		{
			sb.AppendFormat("clientErrorMsg: {0}\n", clientError);
			sb.AppendLine(SEP);
		}

		if (nonStrictError.IsNotEmpty())
		{
			// A non-strict error marks the mismatch as not strict in the report.
			strictOOS = false;
			sb.AppendFormat("nonStrictErrorMsg: {0}\n", nonStrictError);
			sb.AppendLine(SEP);
		}
	
		sb.AppendLine("Got strinct OOS? " + strictOOS);
		sb.AppendLine(SEP);

		//print out parsed diff of pds.
		if (response._serverPd.IsNotEmpty()) //you should always have this in the response, but just in case.
		{
			var myPd = Brain.instance._pd;
			var serverPd = JsonReader.Deserialize<PersistedData>(response._serverPd);
			// Lists each field where the server's copy and the local data differ.
			var diffList = serverPd.ReflectiveCompare(myPd);
			sb.AppendLine("Difference (serverPd | clientPd):");
			sb.Append("\t");
			sb.Append(diffList.ToFancyString("\n\t", string.Empty, string.Empty));
			sb.AppendLine();
			sb.AppendLine(SEP);
			sb.AppendLine("ServerPd: " + response._serverPd);
			sb.AppendLine("ClientPd: " + myPd.ToFancyString());
			sb.AppendLine(SEP);
		}

		//print out change types
		var changeTypes = changeSet._changeTypes.ToList().Filter(x => x != null).ToArray();
		sb.AppendLine("Changes that lead to OOS:");
		sb.AppendLine(JsonWriter.Serialize(changeTypes));
		sb.AppendLine(SEP);

		//print out raw changes
		sb.AppendLine("Serialized changes that lead to OOS:");
		sb.AppendLine(JsonWriter.Serialize(changeSet._changes));
		sb.AppendLine(SEP);

		//fire off an exception.
		FC.Debug.LogException(new OOSException(sb.ToString()));
	}
	//since we will roll points without a callback to us, I think this is the best way to do this.
	IEnumerator ProcessQueueTimerCor()
	{
		// Checks every frame. It starts a processing pass only when nothing is being verified and
		// the due time has passed.
		while (true)
		{
			if (_currentChangeBeingVerified != null)
			{
				yield return 1;
			}
			else
			{
				yield return 1;
				
				if (Time.time >= _processQueueTime)
				{
					StartCoroutine(ProcessQueueCor());
				}
			}
		}
	}
	
	/// <summary>
	/// One processing pass. With retry, it clears the in-flight set and waits 1 to 3 s before
	/// sending again. With advance, it drops the queue head first. Each outcome either starts a new
	/// pass directly or pushes _processQueueTime 60 s ahead for the timer.
	/// </summary>
	IEnumerator ProcessQueueCor(bool retry = false, bool advance = false)
	{
		// While the remote API is locked nothing is sent, and the timer tries again in 60 s.
		if (RemoteSaves.instance._ApiLocked)
		{
			_processQueueTime = Time.time + QUEUE_TIMER_LONG;
			yield break;
		}

		if (retry)
		{
			_currentChangeBeingVerified = null;
			yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 3f));
		}
		else if (advance)
		{
			if (_changeQueue.Count > 0)
			{
                _changeQueue.Dequeue();
			}

			_currentChangeBeingVerified = null;
		}

		// Only one set is verified at a time.
		if (_currentChangeBeingVerified != null)
		{
			_processQueueTime = Time.time + QUEUE_TIMER_LONG;
			yield break;
		}
		
		if (_changeQueue.Count == 0)
		{
			// With an empty queue, an open set is committed here so it can be sent in this same
			// pass.
			if (_currentChange != null && _currentChange._numChanges > 0)
			{
				CommitAndVerifyChanges();
				_processQueueTime = Time.time + QUEUE_TIMER_LONG;
			}
			else
			{
				_processQueueTime = Time.time + QUEUE_TIMER_LONG;
				yield break;
			}
		}

		_currentChangeBeingVerified = _changeQueue.Peek();
        FC.Debug.LogFormat("PersistedDataChangeManager.ProcessQueueCor: _currentChangeBeingVerified is set, _minChangeId({0}) _maxChangeId({1})", _currentChangeBeingVerified._minChangeId, _currentChangeBeingVerified._maxChangeId);

        // Merges following sets into the head while the combined count stays below 50, so fewer
        // requests are sent. For example, a head with 10 changes and a next set with 5 become one
        // set of 15.
        while (_currentChangeBeingVerified._numChanges < CHANGE_QUEUE_MAX_SIZE && _changeQueue.Count >= 2)
		{
			var nextChange = _changeQueue.PeekN(1);


			if (nextChange != null)
			{
				if (_currentChangeBeingVerified._numChanges + nextChange._numChanges >= CHANGE_QUEUE_MAX_SIZE)
				{
					break;
				}

				// MoveChanges returns false when the next set has a null raw slot, and merging
				// then stops.
				if (nextChange.MoveChanges(_currentChangeBeingVerified))
				{
                    _changeQueue.Dequeue2();
				}
				else
				{
					break;
				}
			}
		}
		
		FC.Debug.LogFormat("PersistedDataChangeManager.ProcessQueue: processing! queueSize({0}) thisChangeCount({1}) thisChangeId({2})", _changeQueue.Count, _currentChangeBeingVerified._numChanges, _currentChangeBeingVerified._minChangeId);

		// The head's first id must equal the local numChanges. A lower id means the data already
		// counts this set, so it is dropped. A higher id means changes were skipped, which is
		// treated as OOS.
		if (_currentChangeBeingVerified._minChangeId < DataPersister.instance._data.numChanges)
		{
			FC.Debug.LogFormat("PersistedDataChangeManager.ProcessQueue: PD already has more changes than this change. moving on. pdNumChanges({0}) thisChange({1})", DataPersister.instance._data.numChanges, _currentChangeBeingVerified._minChangeId);
			StartCoroutine(ProcessQueueCor(false, true));
			yield break;
		}
		
		//OOS ITERATION 2.0
		if (_currentChangeBeingVerified._minChangeId > DataPersister.instance._data.numChanges) //somehow our PD is behind the changes we got, OOSED!
		{
			FC.Debug.LogFormat("PersistedDataChangeManager.ProcessQueue: PD is behind on the changes. OOS!. pdNumChanges({0}) thisChange({1})", DataPersister.instance._data.numChanges, _currentChangeBeingVerified._minChangeId);
			OOS();
			yield break;
		}


		if (!string.IsNullOrEmpty(_snapshotPd))
		{
			_currentChangeBeingVerified._pdSnapshot = _snapshotPd;
		}

		_currentChangeBeingVerified._guid = DataPersister.instance._data.guid;
		_currentChangeBeingVerified._deviceId = HelperMethods.DeviceId;
		// Random request id for this send, handed to ValidateMessage when the reply arrives.
		_currentChangeBeingVerified.rid = UnityEngine.Random.Range(int.MinValue, int.MaxValue); //random id each package.

		var bytes = _currentChangeBeingVerified.GetEncryptedMessageBytes();

		var www = new FCWWW();
		var r = new FCWWW.FCWWWResult();
		// The pass waits for the post to finish before reading r.
		yield return StartCoroutine(www.Post(r, RemoteSaves.PD_VERIFY_URL, null, bytes, 10f, QUEUE_TIMER_LONG));
		
		if (!string.IsNullOrEmpty(r.error))
		{
			FC.Debug.Log("PersistedDataChangeManager.ProcessQueue: error in WWW response. retrying. error: " + r.error);
			StartCoroutine(ProcessQueueCor(true));
			yield break;
		}
		
		if (string.IsNullOrEmpty(r.www.text))
		{
			FC.Debug.Log("PersistedDataChangeManager.ProcessQueue: response text is null. retrying.");
			StartCoroutine(ProcessQueueCor(true));
			yield break;
		}
		
		var response = HelperMethods.ParseJson<PersistedDataVerifyResponse>(r.www.text);
		
		if (response == null)
		{
			FC.Debug.Log("PersistedDataChangeManager.ProcessQueue: couldn't parse response. retrying. response: " + r.www.text);
			StartCoroutine(ProcessQueueCor(true));
			yield break;
		}

		// OnDataLoaded may have cleared the in-flight set during the post, so the reply is
		// discarded.
		if (_currentChangeBeingVerified == null)
		{
			FC.Debug.Log("PersistedDataChangeManager.ProcessQueue: _currentChangeBeingVerified is null, looks like data was reloaded.");
			StartCoroutine(ProcessQueueCor(true));
			yield break;
		}
		
		if (!response.ValidateMessage(_currentChangeBeingVerified.rid))
		{
			FC.Debug.Log("PersistedDataChangeManager.ProcessQueue: failed response validation. retrying. expectedRid(" + _currentChangeBeingVerified.rid + ") response: " + r.www.text);
			StartCoroutine(ProcessQueueCor(true)); //couldnt validate this message means something has gone wrong somewhere so just retry.
			yield break;
		}
		
		// The reply must name the highest id in the set. A set covering 12 to 14 expects 14, while
		// an unmerged set with _maxChangeId 0 expects its _minChangeId.
		ulong currentMaxChangeId = Math.Max(_currentChangeBeingVerified._minChangeId, _currentChangeBeingVerified._maxChangeId);

		// On a mismatched id, the head is dropped and the next set is tried.
		if (response._changeId != currentMaxChangeId)
		{
			FC.Debug.LogFormat("PersistedDataChangeManager.ProcessQueue: response change id is not what we were expecting. moving on. responseChangeId({0}) currentChangeId({1}) pdChangeId({2})", response._changeId, currentMaxChangeId, DataPersister.instance._data.numChanges);
			StartCoroutine(ProcessQueueCor(false, true));
			yield break;
		}
		
		if (response._result == RESULT_RETRY)
		{
			FC.Debug.LogErrorFormat("PersistedDataChangeManager.ProcessQueue: got RETRY result. retrying. responseChangeId({0}) error({1})", response._changeId, response._clientError);
			StartCoroutine(ProcessQueueCor(true));
			yield break;
		}
		
		if (response._result == RESULT_NOT_SET)
		{
			FC.Debug.LogErrorFormat("PersistedDataChangeManager.ProcessQueue: got UNSET result. retrying. responseChangeId({0}) error({1})", response._changeId, response._clientError);
			StartCoroutine(ProcessQueueCor(true));
			yield break;
		}
		
		if (response._result == RESULT_OOS)
		{
			FC.Debug.LogErrorFormat("PersistedDataChangeManager.ProcessQueue: got OOS result. OOS. responseChangeId({0}) error({1})", response._changeId, response._clientError);
			OOS(_currentChangeBeingVerified, response);
			yield break;
		}
		
		if (response._result == RemoteSaves.DEVICEID_GUID_MISMATCH_ERROR_INT)
		{
			FC.Debug.LogFormat("PersistedDataChangeManager.ProcessQueue: got DEVICEID_GUID_MISMATCH_ERROR_INT result. responseChangeId({0}) error({1})", response._changeId, response._clientError);
            FC.Debug.LogError("todo: DEVICEID_GUID_MISMATCH_ERROR_INT but we dont handle it here! please fix!");
			RemoteSaves.instance.ShowDeviceGuidConflictScreen();
			yield break;
		}

		// Any other nonzero code is handled the same way as OOS.
		if (response._result != RESULT_SUCCESS)
		{
			FC.Debug.LogErrorFormat("PersistedDataChangeManager.ProcessQueue: got UNKNOWN result. OOS. responseChangeId({0}) error({1}) response({2})", response._changeId, response._clientError, response._result);
			OOS(_currentChangeBeingVerified, response);
			yield break;
		}
		
		//OK! now show what the OOS isn't by firing an exception that contains everything we need.
		FireOOSLog(_currentChangeBeingVerified, response);

		//type specific verification.
		//each system will implement a delegate
		if (_onVerificationSuccess != null)
		{
			// Runs every subscriber once for each non-null raw change across all 50 slots. A set
			// whose raw slots are empty triggers no callbacks.
			var n = CHANGE_QUEUE_MAX_SIZE;
			for (var i = 0; i < n; i++)
			{
				var change = _currentChangeBeingVerified._rawChanges[i];

				if (change != null)
				{
					_onVerificationSuccess(change, response);
				}
			}
		}

		FC.Debug.LogFormat("PersistedDataChangeManager.ProcessQueueCor: numChanges({0}), response._changeId({1}), setting numChanges to {2}", DataPersister.instance._data.numChanges, response._changeId, response._changeId + 1);
		
		// The next expected id is one past the confirmed one. For example, a confirmed 14 gives
		// numChanges 15, which the next set's first id must match.
		DataPersister.instance._data.numChanges = response._changeId + 1; //this is new numchanges. so what we expect next. (response.numchanges is what we sent too.)
        _snapshotPd = null;

		//maybe replaced by a new change.
		_currentChangeBeingVerified = null;
		//next round.
		_processQueueTime = Time.time + QUEUE_TIMER_LONG;

		// The head is removed only when its highest id matches the confirmed id.
		var peekedChange = _changeQueue.Peek();
		var peekedChangeMaxId = Math.Max(peekedChange._minChangeId, peekedChange._maxChangeId);

		if (_changeQueue.Count > 0 && peekedChangeMaxId == response._changeId)
		{
            _changeQueue.Dequeue();
		}

		FC.Debug.LogFormat("PersistedDataChangeManager.ProcessQueue: done! Everything is OK! queue({0})", _changeQueue.ToString());
		
		// The next pass starts at once to send any remaining sets.
		StartCoroutine(ProcessQueueCor());
	}
	
	/// <summary>
	/// Seals the open set first so it is saved too. Returns null when nothing is queued.
	/// </summary>
	public string Serialize()
	{
		CommitAndVerifyChanges();

		if (_changeQueue.Count == 0)
		{
			return null;
		}
		
		var str = _changeQueue.Serialize();
		return str;
	}
	
	public void Restore(PersistedDataChangeSet[] changes)
	{
		// Only stored here. OnDataLoaded applies it, so it must be called before loading.
		_fromDisk = changes;
	}
}

//-----------------------------------------------------------
//PersistedDataChange package dumb collection class
//-----------------------------------------------------------

public class PersistedDataChangeSet : EncryptedMessage
{
	/// <summary>
	/// Slot count for each set's parallel arrays. AddChange keeps the last slot for the checksum.
	/// </summary>
	public const int MAX_CHANGES_PER_CHANGE_SET = 50;

	public string _guid;
	public string _pdSnapshot;
    /// <summary>
    /// First id this set owns. After merging, _maxChangeId holds the last merged set's id;
    /// otherwise it stays 0.
    /// </summary>
    public ulong _minChangeId;
    public ulong _maxChangeId;
	public string[] _changeTypes;
	public string[] _changes;
	/// <summary>
	/// Raw change objects are kept out of JSON, so a set rebuilt by JsonFx has no raw entries. Only
	/// the strings in _changes and _changeTypes are written.
	/// </summary>
	[JsonIgnore]
	public PersistedDataChangeInfoBase[] _rawChanges;
	/// <summary>
	/// Count of filled slots. The arrays are filled from index 0 up to this count.
	/// </summary>
	public int _numChanges;
    public int _gameVersion;
    public TuningData _tuningData;
    public string _deviceId { get; set; }
    
	/// <summary>
	/// Only _rawChanges is allocated here. _changes and _changeTypes stay null until assigned from
	/// outside.
	/// </summary>
	public PersistedDataChangeSet()
	{
		_rawChanges = new PersistedDataChangeInfoBase[MAX_CHANGES_PER_CHANGE_SET];
	}
	
	/// <summary>
	/// Allocates all three parallel arrays, which AddChange fills at the same index.
	/// </summary>
	public PersistedDataChangeSet(ulong changeId)
	{
		_minChangeId = changeId;

		_changes = new string[MAX_CHANGES_PER_CHANGE_SET];
		_rawChanges = new PersistedDataChangeInfoBase[MAX_CHANGES_PER_CHANGE_SET];
		_changeTypes = new string[MAX_CHANGES_PER_CHANGE_SET];
        _gameVersion = 51;
	}

    /// <summary>
    /// Shared by every set and cleared at the start of each GetHashMessage call.
    /// </summary>
    public static System.Text.StringBuilder sb = new System.Text.StringBuilder();

	private void VerifyChangeSetState()
	{
	}

	/// <summary>
	/// Appends this set's raw changes to the target through the target's AddChange, shifts any
	/// remainder to the front, and records this set's id as the target's _maxChangeId. For example,
	/// with a target of 10 and this set of 5, amountToMove = min(5, 40) = 5, all five move, and
	/// this set's count drops to 0.
	/// </summary>
	public bool MoveChanges(PersistedDataChangeSet targetChangeSet)
	{
		var amountToMove = MAX_CHANGES_PER_CHANGE_SET - targetChangeSet._numChanges;

        FC.Debug.Log(string.Format("PersistedDataChangeSet: moving changes to another set. myChangeId({0}) targetChangeId({1}) amountToMove({2}) myCount({3}) targetCount({4})", _minChangeId, targetChangeSet._minChangeId, amountToMove, _numChanges, targetChangeSet._numChanges));

		//sanity
		amountToMove = Math.Min(_numChanges, amountToMove);

		for (int i = 0; i < _numChanges; i++)
		{
			if (i < amountToMove)
			{
				if (_rawChanges[i] == null)
				{
					return false;
				}
				
				//copy changes to there.
				targetChangeSet.AddChange(_rawChanges[i]);

				//null out the to-move index so we dont get confused.
				_changes[i] = null;
			}
			else
			{
				var copyIndex = i - amountToMove;

				//copy changes
				_changeTypes[copyIndex] = _changeTypes[i];
				_changes[copyIndex] = _changes[i];
				_rawChanges[copyIndex] = _rawChanges[i];

				//null out the to-move index so we dont get confused.
				_changeTypes[i] = typeof(PersistedDataChangeInfoBase).ToString();
				_changes[i] = null;
				_rawChanges[i] = null;
			}
		}

		//fix change set state
		_numChanges = _numChanges - amountToMove;
        // The target now spans up to this set's id.
        targetChangeSet._maxChangeId = _minChangeId;

		//ValidateChangeset state.
		targetChangeSet.VerifyChangeSetState();

		return true;
	}
	
	public bool AddChange(PersistedDataChangeInfoBase change)
	{
		// The first change in a set carries the set's id in _cid.
		if (_numChanges == 0)
		{
            change._cid = _minChangeId;
		}

		var type = change.GetType();
		var isChecksum = type == typeof (PersistedDataChangeInfoChecksum);
		// Ordinary changes may use 49 slots; only a checksum may take the 50th. At 49 entries, a
		// normal change is refused while a checksum lands at index 49.
		var validSpace = MAX_CHANGES_PER_CHANGE_SET - (isChecksum ? 0 : 1);

		if (_numChanges >= validSpace)
		{
			return false;
		}

		_rawChanges[_numChanges] = change;
		_changeTypes[_numChanges] = type.ToString();
		// Serialized when added, so the queued text is fixed at this point.
		_changes[_numChanges] = JsonWriter.Serialize(change);
		_numChanges++;
		
		VerifyChangeSetState();
		
		return true;
	}

	/// <summary>
	/// Seals the set by appending a checksum of the current data. It then attaches a snapshot when
	/// none is set and strictPdcv is off.
	/// </summary>
	public void EndChanges(Brain brain)
	{
		VerifyChangeSetState();
		
		var pd = brain._pd;
		
		//add hash
		var checksum = pd.GetHash();
		
		PersistedDataChangeInfoChecksum pdcic = new PersistedDataChangeInfoChecksum() { _checksum = checksum };
		
		AddChange(pdcic);
		
		//if no change snapshot use, log snapshot
		//this is the only place we should have to do this.
		if (_pdSnapshot == null && !brain._tuningData.strictPdcv)
		{
			pd.SetHash();
			
			_pdSnapshot = JsonWriter.Serialize(pd);
		}
	}

	/// <summary>
	/// Joins guid, device id, snapshot, first id, types, changes and game version with commas, in
	/// this fixed order. _maxChangeId and _tuningData are not included.
	/// </summary>
	public override string GetHashMessage()
	{
		sb.Length = 0;
		sb.Append(_guid);
		sb.Append(",");
		sb.Append(_deviceId);
		sb.Append(",");
		sb.Append(_pdSnapshot);
		sb.Append(",");
		sb.Append(_minChangeId);
		sb.Append(",");
		sb.AppendSpecial(_changeTypes);
		sb.Append(",");
		sb.AppendSpecial(_changes);
		sb.Append(",");
		sb.Append(_gameVersion);

		return sb.ToString();
	}

	public override string ToString()
	{
		return string.Format("changeId({0}-{1}) numChanges({2})", _minChangeId, _maxChangeId, _numChanges);
	}
}

//--------------------------------------------------------------------------
//PersistedDataVerifyResponse package
//--------------------------------------------------------------------------

[Serializable]
public class PersistedDataVerifyResponse : ValidatingMessage
{
	public string _guid;
	public string _deviceId;
	public string _verifedPd; //response from firebase, usually null on OOS. For DEBUG ONLY.
	public string _serverPd; //only for OOS, PD straight from db.
	public ulong _changeId; //response from firebase
	public int _result;
	public string _clientError;
	public string _nonStrictError;
	public bool _doDumpException; //send back an exception
	public GenericKeyValueCollection _additionalInfo;

	public PersistedDataVerifyResponse()
	{
		// This default equals RESULT_NOT_SET, so a reply that leaves the result unset is retried
		// by ProcessQueueCor.
		_result = -5; //not set
	}
    
    /// <summary>
    /// Shared by every response and cleared at the start of each GetHashMessage call.
    /// </summary>
    public static System.Text.StringBuilder sb = new System.Text.StringBuilder();
	public override string ToString()
	{
		return string.Format("result({0}) error({1})", _result, _clientError);
	}

	/// <summary>
	/// Joins the response fields with commas in this fixed order, ending with the additional info
	/// collection.
	/// </summary>
	public override string GetHashMessage()
	{
		sb.Length = 0;
		sb.Append(_guid);
		sb.Append(",");
		sb.Append(_deviceId);
		sb.Append(",");
		sb.Append(_verifedPd);
		sb.Append(",");
		sb.Append(_serverPd);
		sb.Append(",");
		sb.Append(_changeId);
		sb.Append(",");
		sb.Append(_result);
		sb.Append(",");
		sb.Append(_clientError);
		sb.Append(",");
		sb.Append(_nonStrictError);
		sb.Append(",");
		sb.AppendSpecial(_additionalInfo);

		return sb.ToString();
	}
}
