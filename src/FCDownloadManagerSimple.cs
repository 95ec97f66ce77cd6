/*
 * Downloads files by name or URL as textures, asset bundles or raw data, and callers of the same
 * URL share one request. Download checks, in order, the in-memory LRU cache, requests still in
 * flight and completed disk-backed requests before starting DownloadCor. DownloadCor limits
 * concurrent transfers, reads from the disk cache when the file is there, and retries failures. It
 * then stores the result according to its flags and runs the loaded callbacks. Entries evicted
 * from the memory cache run their unloaded callbacks and have their texture destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FCDownloadManagerSimple : MonoBehaviour
{
	public static FCDownloadManagerSimple instance;

	Dictionary<string, DownloadRequest> _currentDownloads = new Dictionary<string, DownloadRequest>();
	/// <summary>
	/// Holds 60 entries and evicts the 10 least recently used when full; CacheObjectRemoved runs on
	/// each eviction and on each FileIsBad delete.
	/// </summary>
	public FCCacheMemory<DownloadRequest> _cache = new FCCacheMemory<DownloadRequest>(60, 10, CacheObjectRemoved);
	Dictionary<string, DownloadRequest> _diskCache = new Dictionary<string, DownloadRequest>();

	void Awake()
    {
		instance = this;
	}
    static void CacheObjectRemoved(DownloadRequest obj)
    {
		obj.RunCbUnloaded();
		if(obj._texture != null)
			UnityEngine.Object.Destroy(obj._texture);
    }

    public void FileIsBad(string url)
    {
        _cache.Delete(url);
    }

    public bool CacheAccess(string url)
    {
        return _cache.Access(url);
    }

	public DownloadRequest Download(string url, DownloadFlags flags, Func<DownloadRequest, bool> cbLoaded, Action<DownloadRequest> cbUnloaded = null, string debug = null)
	{
		DownloadRequest dl = null;
		if((flags & DownloadFlags.STORE_AS_CACHED) == DownloadFlags.STORE_AS_CACHED)
		{
			dl = _cache.Get(url);
			if(dl != null)
			{
				// Removing before adding keeps a callback from being subscribed twice when the
				// same caller asks again.
				dl._cbUnloaded -= cbUnloaded;
				dl._cbUnloaded += cbUnloaded;
				// A memory hit calls cbLoaded at once and returns before any in-flight or disk
				// lookup.
				cbLoaded(dl);
				return dl;
			}
		}
		if(_currentDownloads.TryGetValue(url, out dl))
        {
			dl._cbUnloaded -= cbUnloaded;
			dl._cbUnloaded += cbUnloaded;
			dl._cbLoaded -= cbLoaded;
			dl._cbLoaded += cbLoaded;
			return dl;
		}
		if((flags & DownloadFlags.STORE_AS_DISK) == DownloadFlags.STORE_AS_DISK)
		{
			if(_diskCache.TryGetValue(url, out dl))
			{
				// A disk entry is reused only if it finished with a texture; otherwise a new
				// request is made.
				if(dl._complete && dl._texture != null)
				{
					cbLoaded(dl);
					return dl;
				}
				else
	            	dl = null;
			}
		}

		dl = new DownloadRequest(url, flags, cbLoaded, cbUnloaded);
		dl._debug = debug;
		_currentDownloads.Add(url, dl);
		StartCoroutine(DownloadCor(dl));
		return dl;
	}

	/// <summary>
	/// Shared by every instance and coroutine, this counts transfers in progress.
	/// </summary>
	static int _currentDownloadCount;
	IEnumerator DownloadCor(DownloadRequest dl, int retry = 0)
	{
		string url = null;
		bool cached = false;

		dl._retryCount = retry;
		dl._isDownloading = true;
		dl._complete = false;

		const int MAX_DOWNLOAD_COUNT = 10;
		// Waits in steps of five frames while ten transfers are running.
		while(_currentDownloadCount >= MAX_DOWNLOAD_COUNT)
		{
			yield return 1;yield return 1;yield return 1;yield return 1;yield return 1;
		}

		// A request marked old while waiting is dropped from the in-flight table without
		// downloading.
		if(dl._old)
		{
			_currentDownloads.Remove(dl._filename);
			yield break;
		}

		if((dl._flags & DownloadFlags.STORE_AS_DISK) == DownloadFlags.STORE_AS_DISK)
		{
			string existingPath = FCDiskUtility.instanceCache.GetFullPathIfExists(dl._filename);
			if(existingPath != null)
			{
				// A file already in the disk cache is read locally through the file prefix; cached
				// marks it for removal if the attempt fails.
				url = string.Format("{0}{1}", DownloadManager.GetFilePrefix(), existingPath);
                cached = true;
			}
		}

		if(url == null)
		{
			if((dl._flags & DownloadFlags.DIRECT) != DownloadFlags.DIRECT)
				url = string.Format("{0}/{1}", RemoteSaves.VERSION_HOST, dl._filename);
			else
				url = dl._filename;
        }

		FCWWW www = new FCWWW();
        FCWWW.FCWWWResult post = new FCWWW.FCWWWResult();
		float startTime = Time.time;

		_currentDownloadCount++;
		yield return StartCoroutine(www.Post(post, url, null, null, 10f, 60f));
		_currentDownloadCount--;

        float downloadTime = Time.time - startTime;
		
		dl._isDownloading = false;

		bool success = true;
		Texture2D tex = null;
		string errMsg = null;
		if(!string.IsNullOrEmpty(post.error))
		{
			errMsg = post.error;
			success = false;
		}
		else if((dl._flags & DownloadFlags.TEXTURE) == DownloadFlags.TEXTURE)
        {
            tex = new Texture2D(0, 0, TextureFormat.ARGB32, false);
            tex.hideFlags = HideFlags.HideAndDontSave;
            post.www.LoadImageIntoTexture(tex);
            // A decode that yields a texture of 8x8 or smaller is treated as a failed texture.
            if(tex.width <= 8 && tex.height <= 8)
			{
                errMsg = "bad texture";
				success = false;
                UnityEngine.Object.Destroy(tex);
                tex = null;
            }
		}

		if(!success)
		{
			dl._error = errMsg;
			// Allows up to five retries, six attempts in all, each after 3 to 5 whole seconds. The
			// request stays in _currentDownloads meanwhile, so new callers keep joining it.
			if(retry < 5)
			{
				FC.Debug.LogWarning("FCDownloadManagerSimple: retrying. error(" + errMsg + ") retries(" + retry + ") url(" +  dl._filename + ")");
                yield return new WaitForSeconds(UnityEngine.Random.Range(3, 6));
				StartCoroutine(DownloadCor(dl, retry + 1));
				yield break;
			}

			FC.Debug.LogError("FCDownloadManagerSimple: failed (no more retries). error(" + errMsg + ") retries(" + retry + ") url(" +  dl._filename + ")");
			_currentDownloads.Remove(dl._filename);
			// The local copy that failed is deleted so the next request fetches the file remotely.
			if (cached) {
                FCDiskUtility.instanceCache.Delete(dl._filename);
            }
			yield break;
		}
        // Samples about 2% of successful downloads for timing telemetry.
        if(UnityEngine.Random.value <= 0.02f)
        {
            TrackingEngine.UploadEvent(new TrackingEvent(TrackingEventCategory.debug){sub1 = TrackingEventSub1.download_time, sub4 = "external", sub5 = Application.internetReachability.ToString(), sub6 = dl._filename, val = downloadTime, cnt = 1}, true);
        }

		dl._complete = true;
		dl._error = null;

		if((dl._flags & DownloadFlags.STORE_AS_CACHED) == DownloadFlags.STORE_AS_CACHED)
		{
			_cache.Add(dl._filename, dl, dl._debug);
		}
		if((dl._flags & DownloadFlags.STORE_AS_DISK) == DownloadFlags.STORE_AS_DISK)
		{
			if(!cached)
				FCDiskUtility.instanceCache.Add(dl._filename, post.www.bytes);
			// An existing disk entry is replaced only when it never completed and has no texture.
			if(_diskCache.ContainsKey(dl._filename))
			{
				DownloadRequest oldReq = _diskCache[dl._filename];
				if(!oldReq._complete && oldReq._texture == null)
				{
					_diskCache.Remove(dl._filename);
					_diskCache.Add(dl._filename, dl);
				}
			}
			else
	        	_diskCache.Add(dl._filename, dl);
		}
		// The request is removed before the callbacks run, so a callback that calls Download again
		// for this URL does not join this request.
		_currentDownloads.Remove(dl._filename);

		if((dl._flags & DownloadFlags.ASSET_BUNDLE) == DownloadFlags.ASSET_BUNDLE)
			dl._assetBundle = post.www.assetBundle;
		else if((dl._flags & DownloadFlags.TEXTURE) == DownloadFlags.TEXTURE)
			dl._texture = tex;

		dl.RunCbLoaded();
	}

}
