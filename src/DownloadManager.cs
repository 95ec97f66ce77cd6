/*
 * Fetches files into a disk cache one at a time and hands them to per-source callback groups.
 * DownloadFile is the single entry point. It serves cached files directly and merges repeat
 * requests for the same filename into the queued or running DownloadRequest. Otherwise it starts
 * DownloadFileCor or queues the request. DownloadFileCor owns _currentDownload while it runs,
 * stores validated bytes on disk, re-queues failures for retry, and on exit calls ProcessQueue,
 * which replays the next queued request's callbacks through DownloadFile. _downloads maps each
 * filename to its request once cached or downloading, and DeleteFile removes both the entry and
 * the disk copy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class DownloadManager : MonoBehaviour
{
	public const int THEME_PACKAGE_VERSION = 5;
    /// <summary>
    /// Numbers of package folders that Awake deletes, packages/1 through packages/4. None of them
    /// is the packages/hw/ tree that current theme paths use.
    /// </summary>
    public static readonly int[] DELETE_PACKAGES = new int[]
                                                {
                                                    1,
                                                    2,
                                                    3,
                                                    4,
                                                };
	/// <summary>
	/// Per-theme overrides of THEME_PACKAGE_VERSION. The table is empty, so every theme resolves to
	/// the default.
	/// </summary>
	public static readonly Dictionary<string, int> THEME_PACKAGE_VERSIONS = new Dictionary<string, int>()
	{
	};

	public bool _dummy = false;
	/// <summary>
	/// Disk cache keyed by relative filenames such as packages/... or bundles/...; existence
	/// checks, full-path lookup, writes and deletes in this class all go through it.
	/// </summary>
	private FCDiskUtility _disk = null;
	/// <summary>
	/// Set in Awake. DownloadRequest reaches the manager through it to start its load and unload
	/// coroutines, so those only work after this component has woken.
	/// </summary>
	public static DownloadManager instance;
	/// <summary>
	/// Request that DownloadFileCor is running, or null when idle. While it is non-null, new
	/// downloads go to _queue instead of starting.
	/// </summary>
	public DownloadRequest _currentDownload = null;
	/// <summary>
	/// Requests waiting for _currentDownload to finish, taken one at a time by ProcessQueue in
	/// arrival order.
	/// </summary>
	public Queue<DownloadRequest> _queue = new Queue<DownloadRequest>();
	/// <summary>
	/// Every request whose file is cached or has begun downloading, keyed by relative filename. A
	/// key here makes DownloadFileCor refuse to start that file again.
	/// </summary>
	public Dictionary<string, DownloadRequest> _downloads = new Dictionary<string, DownloadRequest>();

	/// <summary>
	/// Observer told of the running download's progress, in addition to the request's own status
	/// callbacks.
	/// </summary>
	private event Action<DownloadRequest, int> _globalDownloadStatus;

	public void AddGlobalDownloadStatusCb(Action<DownloadRequest, int> cb)
	{
		this._globalDownloadStatus = (Action<DownloadRequest, int>)Delegate.Combine(this._globalDownloadStatus, cb);
	}

	public void RemoveGlobalDownloadStatusCb(Action<DownloadRequest, int> cb)
	{
		// Delegate.Remove takes out the last matching registration, so a callback added twice
		// needs two removals.
		this._globalDownloadStatus = (Action<DownloadRequest, int>)Delegate.Remove(this._globalDownloadStatus, cb);
	}

	private void Awake()
	{
		this._disk = new FCDiskUtility(true);
		new AssetBundleManager();
		DownloadManager.instance = this;
		// Runs on every launch, so the old package folders are cleared each time the manager
		// wakes.
		this.DeleteOldCacheFolders();
	}

	/// <summary>
	/// Returns the per-theme override if present, otherwise THEME_PACKAGE_VERSION. With the empty
	/// table, "Forest" yields 5.
	/// </summary>
	public static int GetVersionForAssetBundle(string theme)
	{
		if (THEME_PACKAGE_VERSIONS.ContainsKey(theme))
		{
			return THEME_PACKAGE_VERSIONS[theme];
		}
		return THEME_PACKAGE_VERSION;
	}

	private void DeleteOldCacheFolders()
	{
		foreach(int package in DELETE_PACKAGES)
		{
			DeleteDirectory("packages/" + package.ToString());
		}
	}



	/// <summary>
	/// Deletes the promo cache folder and forgets the matching requests, so a later DownloadPromo
	/// downloads afresh instead of reusing a request whose file is gone.
	/// </summary>
	public void DeletePromoFolder()
	{
		DeleteDirectory("bundles/");
		// Keys are copied into a list first, because removing from a Dictionary while enumerating
		// its Keys throws.
		foreach (string key in new List<string>(this._downloads.Keys))
		{
			if (key.StartsWith("bundles/", StringComparison.Ordinal))
			{
				this._downloads.Remove(key);
			}
		}
	}

	/// <summary>
	/// Builds the cache-relative path of a theme bundle from its version, the theme lowercased with
	/// spaces removed, and the platforms. For example "Dark Forest" becomes
	/// packages/hw/5/darkforest.P.android.unity3d, where P is tk2dSystem.CurrentPlatform; the empty
	/// globalModifier adds nothing.
	/// </summary>
	public static string GetThemePackageFilename(string theme)
	{
		string platform = "android";
		string globalModifier = string.Empty;

		return String.Format("packages/{0}/{1}/{2}{3}.{4}.{5}.unity3d", new object[]
			{
				"hw",
				DownloadManager.GetVersionForAssetBundle(theme).ToString(),
				theme.ToLower().Replace(" ", string.Empty),
				globalModifier,
				tk2dSystem.CurrentPlatform,
				platform
			});
	}

	/// <summary>
	/// Promo bundles live under bundles/, the prefix DeletePromoFolder clears. For example "sale"
	/// maps to bundles/sale.android.prefab.
	/// </summary>
	public static string GetPromoPackageFilename(string promo)
	{
		string platform = "android";
		return "bundles/" + promo + "." + platform + ".prefab";
	}

	public bool IsThemeDownloaded(string theme)
	{
		return this.IsFileDownloaded(GetThemePackageFilename(theme));
	}

	/// <summary>
	/// Checks only that the disk cache holds the file, not that its contents load. Unloadable files
	/// surface later in LoadTextureFromCache or LoadAssetBundleCor, whose retries delete them.
	/// </summary>
	public bool IsFileDownloaded(string path)
	{
		return this._disk.GetFullPathIfExists(path) != null;
	}

	/// <summary>
	/// Discards the cached copy, waits three seconds, then re-requests the file once per callback
	/// source. The first call starts a new download and later ones attach to it through
	/// DownloadFile's duplicate checks. Theme requests go through DownloadTheme, so the path is
	/// rebuilt from the theme name.
	/// </summary>
	public IEnumerator RetryDownloadCor(string filename, string theme, DownloadRequestSource source, Dictionary<DownloadRequestSource, DownloadRequestCallbackGroup> callbacks, DownloadFlags downloadType, int retryCount)
	{
		FC.Debug.Log("RetryDownloadCor: " + theme + ", " + filename);

		// DeleteFile also drops the _downloads entry. Without that, DownloadFileCor would find the
		// old key and refuse to start the new download.
		this.DeleteFile(filename);

		yield return new WaitForSeconds(3f);

		foreach (KeyValuePair<DownloadRequestSource, DownloadRequestCallbackGroup> kvp in callbacks)
		{
			if ((downloadType & DownloadFlags.Theme) == DownloadFlags.Theme)
			{
				this.DownloadTheme(theme, kvp.Key, kvp.Value, retryCount);
			}
			else
			{
				this.DownloadFile(filename, kvp.Key, kvp.Value, downloadType, theme, false, retryCount);
			}
		}

		yield break;
	}

	/// <summary>
	/// Finds a queued or running request by theme name, searching the queue before the current
	/// download. Requests that are only cached in _downloads are not considered.
	/// </summary>
	public DownloadRequest IsThemeDownloading(string theme)
	{
		foreach (DownloadRequest request in this._queue)
		{
			if (request._theme == theme)
			{
				return request;
			}
		}
		if (this._currentDownload != null && this._currentDownload._theme == theme)
		{
			return this._currentDownload;
		}
		return null;
	}

	/// <summary>
	/// Theme bundles carry the Theme flag as well as AssetBundle. While a Theme request is running
	/// or queued, DownloadFile does not queue other new requests.
	/// </summary>
	public DownloadRequest DownloadTheme(string theme, DownloadRequestSource source, DownloadRequestCallbackGroup callbacks, int retryCount = 0)
	{
        
		string url = GetThemePackageFilename(theme);
        DownloadRequest request = this.DownloadFile(url, source, callbacks, DownloadFlags.AssetBundle | DownloadFlags.Theme, theme, false, retryCount);
        return request;
	}

	public DownloadRequest DownloadPromo(string promo, DownloadRequestSource source, DownloadRequestCallbackGroup callbacks, int retryCount = 0)
	{
		string url = GetPromoPackageFilename(promo);
        DownloadRequest request = this.DownloadFile(url, source, callbacks, DownloadFlags.AssetBundle | DownloadFlags.Promo, string.Empty, false, retryCount);
        return request;
	}

	private IEnumerator LoadTextureFromCache(DownloadRequest req, DownloadRequestSource source)
	{
		WWW dl = new WWW(GetFilePrefix() + req._path);

		yield return dl;

		bool success = true;

		if (!string.IsNullOrEmpty(dl.error))
		{
			success = false;
			FC.Debug.LogError("LoadTextureFromCache: error: " + dl.error);
		}

		if(success)
		{
			if (((req._flags & DownloadFlags.Image) != (DownloadFlags)0))
			{
				req._texture = dl.texture;
			}
			else
			{
				req._texture = new Texture2D(0, 0, TextureFormat.ARGB32, false);
				dl.LoadImageIntoTexture(req._texture);
			}
			
			// A texture of at most 8 by 8 pixels counts as a failed load and is destroyed. For
			// example 8x8 is rejected, while 8x9 passes because both sizes must be at most 8.
			if (req._texture.width <= 8 && req._texture.height <= 8)
			{
				success = false;
				GameObject.Destroy(req._texture);
				req._texture = null;
			}
		}

		if (!success)
		{
			base.StartCoroutine(this.RetryDownloadCor(req._filename, req._theme, DownloadRequestSource.Retry, req._callbacks, req._flags, req._retryCount + 1));
			yield break;
		}

		
		// if success
		DownloadRequestCallbackGroup callbacks = req._callbacks[source];
		callbacks._startedDownloadCb.Invoke(req);
		callbacks._statusCb.Invoke(100);
		success = callbacks._successCb.Invoke(req);
								
		if(!success)
		{
			FC.Debug.Log("LoadTextureFromCache: success cb failed. " + req._filename);
			base.StartCoroutine(this.RetryDownloadCor(req._filename, req._theme, DownloadRequestSource.Retry, req._callbacks, req._flags, req._retryCount + 1));
			yield break;
		}

		
		yield break;
	}

    // source should be defined in DownloadRequestSource and specify the source of the request for the downloads
    // isLocal avoids the download of a file which already exists locally.
	public DownloadRequest DownloadFile(string filename, DownloadRequestSource source, DownloadRequestCallbackGroup callbacks, DownloadFlags downloadType, string theme = null, bool isLocal = false, int retryCount = 0)
	{
		FC.Debug.Log("DownloadFile: new download request. source(" + source.ToString() + ") file(" + filename + ")");

		DownloadRequest req;

		// Resolved now, so the request carries its on-disk location even before the file exists.
		string path = this._disk.GetFullPath(filename);

		if (isLocal || this.IsFileDownloaded(filename))
		{
			bool success = true;
			FC.Debug.Log(string.Format("DownloadFile: already downloaded. source({0}) file({1})", source, filename));

            // If there already is a request for this file, use it instead.
			if (this._downloads.ContainsKey(filename))
			{
				req = this._downloads[filename];
			}
			else
			{
				req = new DownloadRequest();
				req._texture = null;
				req._isLocal = isLocal;
				req._filename = filename;
				req._path = path;
				req._flags = downloadType;
				req._complete = true;
                req._isDownloading = false;
				FC.Debug.Log(string.Format("DownloadFile: _downloads.add source({0}) file({1})", source, filename));
				this._downloads.Add(req._filename, req);
			}

			if(!string.IsNullOrEmpty(theme))
				req._theme = theme;

			req._callbacks[source] = callbacks;
			req._retryCount = retryCount;

			// Textures must be loaded into memory before callbacks can use them. A request that
			// still holds its texture skips this, and its callbacks run immediately.
			if ((req._flags & DownloadFlags.Texture) == DownloadFlags.Texture && req._texture == null)
			{
				if (isLocal)
				{
					// Local files come from Resources under download/ and bypass the disk cache.
					// The bytes are decoded here and the text asset is released. HideAndDontSave
					// keeps Resources.UnloadUnusedAssets from freeing the texture, so it goes only
					// through an explicit Destroy such as DestroyTex.
					TextAsset textAsset = Resources.Load("download/" + req._filename, typeof(TextAsset)) as TextAsset;
					req._texture = new Texture2D(0, 0, TextureFormat.ARGB32, false);
					success = req._texture.LoadImage(textAsset.bytes);
					req._texture.hideFlags = HideFlags.HideAndDontSave;
					Resources.UnloadAsset(textAsset);
				}
				else
				{
					
					
					// Cached textures load asynchronously, so the callbacks run inside
					// LoadTextureFromCache and the request is returned before they fire.
					base.StartCoroutine(this.LoadTextureFromCache(req, source));
					return req;
				}
			}

			if (success)
			{
				callbacks._startedDownloadCb.Invoke(req);
				callbacks._statusCb.Invoke(100);
				success = callbacks._successCb.Invoke(req);
			}


			// A rejected cached file is deleted and req is cleared, so the code below treats this
			// as a fresh download.
			if (!success)
			{
				FC.Debug.Log(string.Format("DownloadFile: found in cache but success cb failed. source({0}) file({1})", source, filename));
				DeleteFile(req._filename);
				req = null;
			}
			else
			{
				return req;
			}
		}
		// The same filename is already waiting, so this source's callbacks are attached to that
		// request instead of downloading the file twice.
		foreach (DownloadRequest other in this._queue)
		{
			if (other._filename == filename)
			{
				FC.Debug.Log(string.Format("DownloadFile: already in queue. source({0}) file({1})", source, filename));
				other._callbacks[source] = callbacks;

				if(!string.IsNullOrEmpty(theme))
					other._theme = theme;
				other._retryCount = retryCount;
				return other;
			}
		}
		if (this._currentDownload != null && this._currentDownload._filename == filename)
		{
			FC.Debug.Log(string.Format("DownloadFile: currently downloading this file. source({0}) file({1})", source, filename));
			this._currentDownload._callbacks[source] = callbacks;
			if(!string.IsNullOrEmpty(theme))
				this._currentDownload._theme = theme;
			this._currentDownload._retryCount = retryCount;
			return this._currentDownload;
		}
		 // New download: it inherits the caller's flags, retry count and, if given, the theme.
		 req = new DownloadRequest();
		req._filename = filename;
			req._path = path;

		req._flags = downloadType;
		req._isLocal = isLocal;
		req._callbacks[source] = callbacks;
		req._retryCount = retryCount;

		if(!string.IsNullOrEmpty(theme))
			req._theme = theme;
		
		// StartCoroutine runs DownloadFileCor up to its first yield at once. _currentDownload is
		// therefore already set when this call returns, and the next DownloadFile call will queue
		// or merge.
		if (this._currentDownload == null)
		{
			FC.Debug.Log(string.Format("DownloadFile: starting new DL immediately. source({0}) file({1}) retries({2})", source, filename, req._retryCount));
			base.StartCoroutine(this.DownloadFileCor(req));
		}
		else
		{
			bool addToQueue = true;

				// A running Theme download, or a queued one, blocks queuing. The new request is
				// then returned without being queued or started.
				if ((this._currentDownload._flags & DownloadFlags.Theme) == DownloadFlags.Theme)
				{
					addToQueue = false;
				}
			else
			{
				foreach (DownloadRequest other3 in this._queue)
				{
						if ((other3._flags & DownloadFlags.Theme) == DownloadFlags.Theme)
					{
						addToQueue = false;
						break;
					}
				}
			}

			if (addToQueue)
			{
				FC.Debug.Log(string.Format("DownloadFile: queued DL. source({0}) file({1}) retries({2})", source, filename, req._retryCount));

				// Queued requests report 0% progress at once.
				if(callbacks._statusCb != null)
				{
					callbacks._statusCb.Invoke(0);
				}

				this._queue.Enqueue(req);
			}
			else
			{
				FC.Debug.Log(string.Format("DownloadFile: NOT QUEING! source({0}) file({1}) retries({2})", source, filename, req._retryCount));
			}
		}

		return req;
	}

	/// <summary>
	/// Starts the next queued request by replaying each of its callback groups through
	/// DownloadTheme or DownloadFile, rather than running the dequeued object itself. For sources A
	/// and B, the A call finds nothing running and starts a fresh request, which sets
	/// _currentDownload synchronously; the B call then matches that download's filename and merges
	/// into it. The retry count travels with every call.
	/// </summary>
	private void ProcessQueue()
	{
		if (this._currentDownload != null)
		{
			return;
		}
		if (this._queue.Count > 0)
		{
			DownloadRequest req = this._queue.Dequeue();
			FC.Debug.Log(string.Format("DownloadFile: got next item off queue. file({0}) retries({1})", req._filename, req._retryCount));

			foreach(KeyValuePair<DownloadRequestSource, DownloadRequestCallbackGroup> kvp in req._callbacks)
			{
                if((req._flags & DownloadFlags.Theme) == DownloadFlags.Theme)
				{
					this.DownloadTheme(req._theme, kvp.Key, kvp.Value, req._retryCount);
				}
				else
				{
					this.DownloadFile(req._filename, kvp.Key, kvp.Value, req._flags, req._theme, req._isLocal, req._retryCount);
				}
			}
		}
		else
		{
			FC.Debug.Log("DownloadFile: queue is empty.");
		}
		
	}

	/// <summary>
	/// Runs one download from start to finish. It claims _currentDownload, reports progress,
	/// validates and caches the bytes, runs the success callbacks, then retries or fails, and
	/// finally releases _currentDownload and calls ProcessQueue. A filename already in _downloads
	/// is refused without touching _currentDownload.
	/// </summary>
	private IEnumerator DownloadFileCor(DownloadRequest req)
	{
		if (this._downloads.ContainsKey(req._filename))
		{
			FC.Debug.LogError("BIG PROBLEM! Download manager already has this file in the queue: " + req._filename);
			yield break;
		}

		this._currentDownload = req;
		req._isDownloading = true;
        
		this._downloads.Add(req._filename, req);

		foreach(DownloadRequestCallbackGroup cb in req._callbacks.Values)
			cb._startedDownloadCb.Invoke(req);
		
		

		if (req._theme == "Global")
		{
			FC.Debug.Log("clearing cache because downloading global file");
			// The Global theme is later read through Unity's versioned cache in
			// LoadAssetBundleCor, so that cache is emptied before a new copy is fetched.
			Caching.CleanCache();

		}

        float startTime = Time.time;
		string url = req.GetDownloadUrl();
		WWW dl = new WWW(url);
		FC.Debug.Log("DownloadFile: started download. " + url);
		// Progress is polled every third frame through the three single-frame yields below. For
		// example, WWW progress 0.456 is reported as 46. An error ends the loop early.
		while (!dl.isDone)
		{
			if (!string.IsNullOrEmpty(dl.error))
			{
				break;
			}

			int progress = Mathf.RoundToInt(dl.progress * 100f);
			foreach(DownloadRequestCallbackGroup cb in req._callbacks.Values)
			{
				if (cb == null || cb._statusCb == null)
				{
					FC.Debug.LogError("req status cb was null");
				}
				else
				{
					try
					{
						cb._statusCb.Invoke(progress);
					}
					catch(Exception ex)
					{
						FC.Debug.LogError("DownloadManager: exception in status cb: " + ex.GetType().ToString() + ": " + ex.Message);
					}
				}
			}

			if (this._globalDownloadStatus != null)
			{
				this._globalDownloadStatus.Invoke(req, progress);
			}
			yield return 1;
			yield return 1;
			yield return 1;
		}
		// Status 100 is sent even when the transfer failed, before error or retry handling.
		foreach(DownloadRequestCallbackGroup cb in req._callbacks.Values)
		{
			if (cb == null || cb._statusCb == null)
			{
				FC.Debug.LogError("req status cb was null");
			}
			else
			{
				try
				{
					cb._statusCb.Invoke(100);
				}
				catch(Exception ex)
				{
					FC.Debug.LogError("DownloadManager: exception in status cb: " + ex.GetType().ToString() + ": " + ex.Message);
				}
			}
		}


		req._isDownloading = false;
		string error = null;
		bool success = true;
		bool internetProblem = false;
		// Transfer errors of local requests are ignored; only the empty-bytes check can fail them.
		if (!req._isLocal && !string.IsNullOrEmpty(dl.error))
		{
			error = dl.error;
		}
		if (!string.IsNullOrEmpty(error))
		{
			success = false;

			//check internet activity
			if(RemoteSaves.instance != null)
			{
				RemoteSaves.instance.CheckConnection(null);
			}

			req._error = error;
		}
		else if (dl.bytes == null || dl.bytes.Length <= 0)
		{
			success = false;
			req._error = "download bytes is null or 0 length";
		}

		if (!success)
		{
			FC.Debug.Log("DownloadFile: error! file(" + url + ") error(" + req._error + ")");
			// internetProblem is set only for transfer failures. A later failure, from a bad
			// texture or a rejecting callback, leaves it false, and that is the case that shows
			// the user-facing error message on retries.
			internetProblem = true;
		}
		else
		{
			PersistedDataLog dataLog = PersistedDataLog.GetLog();

			if (!req._isLocal && RemoteSaves.instance != null) 
			{
				// Timing is uploaded for about 2% of successful remote downloads, or whenever
				// three or more days have passed since the log's lastSendFeedback. For example,
				// 2.5 days without the random hit sends nothing.
				bool sendData = UnityEngine.Random.value <= 0.02f; // 2% of samples

				if(!sendData && dataLog != null)
				{
					// send based on timestamps
					DateTime currentDateTime = DateTime.UtcNow;
					TimeSpan timespan = currentDateTime.Subtract(dataLog.lastSendFeedback.ToUniversalTime());

					sendData = timespan.TotalDays >= 3;
				}

				if(sendData)
				{
	                float dlTime = Time.time - startTime;

	                TrackingEngine.UploadEvent(
	                  new TrackingEvent(TrackingEventCategory.debug)
	                  {
	                      sub1 = TrackingEventSub1.download_time
	                    , sub4 = RemoteSaves._s3Server.ToString()
	                    , sub5 = Application.internetReachability.ToString()
	                    , sub6 = req._filename
	                    , val = dlTime
	                    , cnt = 1
	                  }, true);
				}
			}
		}
		if (success)
		{
			// Same texture decoding and 8x8 size rejection as LoadTextureFromCache.
			if (((req._flags & DownloadFlags.Texture) != (DownloadFlags)0) || ((req._flags & DownloadFlags.Image) != (DownloadFlags)0))
			{
				if (((req._flags & DownloadFlags.Image) != (DownloadFlags)0))
				{
					req._texture = dl.texture;
				}
				else
				{
					req._texture = new Texture2D(0, 0, TextureFormat.ARGB32, false);
					dl.LoadImageIntoTexture(req._texture);
				}
				if (req._texture == null)
				{
					success = false;
					FC.Debug.LogError("DownloadFile: texture is null. " + req._filename + ", " + req._flags);
				}
				else if (req._texture.width <= 8 && req._texture.height <= 8)
				{
					success = false;
					GameObject.Destroy(req._texture);
					req._texture = null;
					FC.Debug.LogError("DownloadFile: texture is invalid. " + req._filename + ", " + req._flags);
				}
			}
            else if ((req._flags & DownloadFlags.AssetBundle) == DownloadFlags.AssetBundle)
            {
                // Load the asset bundle from memory rather than reading from disk
                req._assetBundle = dl.assetBundle;
            }
			else
			{
				FC.Debug.LogError("Download request: no flag for texture or asset bundle! " + req._flags);
			}

		}
		if (success)
		{
			req._complete = true;
			// Only validated downloads are written to the cache. If a success callback then
			// rejects the file, the retry or final-failure path deletes it again.
			this._disk.Add(req._filename, dl.bytes);
		}
		else
		{
			FC.Debug.Log("DownloadFile: fail! file(" + req._filename + ")");
			success = false;
		}

		yield return 1;

		if (success)
		{
			// COPYING IT TO A NEW DIC
			Dictionary<DownloadRequestSource, DownloadRequestCallbackGroup> clonedCallbacks = new Dictionary<DownloadRequestSource, DownloadRequestCallbackGroup>();
			foreach(KeyValuePair<DownloadRequestSource, DownloadRequestCallbackGroup> kvp in req._callbacks)
			{
				clonedCallbacks.Add(kvp.Key, kvp.Value);
			}


			// success callback
			foreach(KeyValuePair<DownloadRequestSource, DownloadRequestCallbackGroup> kvp in clonedCallbacks)
			{
				DownloadRequestSource source = kvp.Key;
				DownloadRequestCallbackGroup cb = kvp.Value;

				try
				{
					success = cb._successCb.Invoke(req);
					cb = new DownloadRequestCallbackGroup();
				}
				catch(Exception ex)
				{
					success = false;
					FC.Debug.LogError("DownloadManager: exception in success cb: " + ex.GetType().ToString() + ": " + ex.Message);
				}
				
				
				// The first rejecting callback stops the loop, so later sources get no success
				// call and the whole request is retried.
				if (!success)
				{
					req._error = "couldn't load downloaded image. " + source.ToString();
					break;
				}
			}
		}

		if (!success)
		{
            // Retry counts 0 to 4 re-queue the request. A request starting at 0 is therefore
            // attempted six times before the error callbacks fire.
            if (req._retryCount < 5)
            {
                if(!internetProblem)
                {
                    FC.Debug.LogError("DownloadManager: success cb failed or file was zero bytes. retrying. " + req._filename);

                    // An error dialog appears only from the second attempt on, and only for
                    // failures other than transfer failures.
                    if(req._retryCount >= 1)
                    {
                        Brain.instance.ShowGenericErrorMessage("Error: Could not load a downloaded file. Please ensure you have a working internet connection and have free space on your device."
                            , null, "Retry");
                    }
                }


				// Random 3 to 6 second back-off before re-queuing.
				yield return new WaitForSeconds(UnityEngine.Random.Range(3f, 6f));

				req._retryCount++;
				// Clears the _downloads entry, so the re-queued file passes DownloadFileCor's
				// duplicate check.
				this.DeleteFile(req._filename);
				// Queued before _currentDownload is cleared below, so ProcessQueue picks it up at
				// once unless other requests are ahead of it.
				this._queue.Enqueue(req);
				
            } 
			else 
			{
                FC.Debug.LogError("DownloadManager: failed dl and no more retries. " + req._filename);
                this.DeleteFile(req._filename);
                foreach(DownloadRequestCallbackGroup cb in req._callbacks.Values)
                {
                    try
					{
						cb._errorCb.Invoke(req);
					}
					catch(Exception ex)
					{
						FC.Debug.LogError("DownloadManager: exception in error cb: " + ex.GetType().ToString() + ": " + ex.Message);
					}
                }
            }
        }

        

		// Must be cleared before ProcessQueue, which does nothing while a download is current.
		this._currentDownload = null;
		this.ProcessQueue();

		yield break;
	}

	/// <summary>
	/// Forgets the request and deletes its cached file. The request object itself is not touched,
	/// so holders keep any texture or bundle already loaded.
	/// </summary>
	public void DeleteFile(string filename)
	{
		this._downloads.Remove(filename);
		this._disk.Delete(filename);
	}

	public void DeleteDirectory(string filename)
	{
		this._disk.DeleteDirectory(filename);
	}

	/// <summary>
	/// Prefix that turns absolute cache paths into WWW URLs.
	/// </summary>
	public static string GetFilePrefix()
	{
        return "file://";
	}

	/// <summary>
	/// Stops pending downloads, retries and load coroutines, including those DownloadRequest
	/// started on this component.
	/// </summary>
	private void OnApplicationQuit()
	{
		base.StopAllCoroutines();
	}
}
