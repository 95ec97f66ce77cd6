/*
 * Holds one cached file's state: its paths, flags, callback groups per source, and the texture or
 * asset bundle loaded from it. Loading and release are reference-counted. LoadAssetBundle and
 * DoneWithAssetBundle toggle per-source usage flags, while TextureUseStart and TextureUseEnd
 * adjust a counter. Each release schedules a coroutine on DownloadManager.instance that frees the
 * resource two seconds later, and only if it is still unused. _isUnloading and _loadingAssetBundle
 * are shared, so a bundle load waits for a pending release to finish and a starting load cancels a
 * pending unload.
 */
using UnityEngine;
using System.Collections;

using System;
using System.Collections.Generic;

public class DownloadRequest
{
	/// <summary>
	/// When set, _filename is used as the full URL rather than a path under the version host.
	/// </summary>
	public bool _externalHosted = false;
	public bool _isLocal = false;
	public string _filename = null;
	public string _debug = null;
	public string _path = null;
	public string _error = null;
	public DownloadFlags _flags = (DownloadFlags)0;
	public bool _complete = false;
	public bool _isDownloading = false;
    /// <summary>
    /// True while a texture destroy or bundle unload is pending. LoadAssetBundle and
    /// LoadAssetBundleCor wait for it to clear before reusing _assetBundle.
    /// </summary>
    public bool _isUnloading = false;
    /// <summary>
    /// Time.time after which a pending release may proceed. Each new release pushes it to two
    /// seconds from now.
    /// </summary>
    public float _unloadTime = 0f;
	/// <summary>
	/// Prevents overlapping bundle loads and cancels a pending unload.
	/// </summary>
	private bool _loadingAssetBundle = false;
    public AssetBundle _assetBundle = null;
    public int _retryCount = 0;
	public bool _old = false;
    public Texture2D _texture = null;
    /// <summary>
    /// Count of active texture users. TextureUseEnd schedules destruction when it reaches zero or
    /// below.
    /// </summary>
    private int _textureUsageCount = 0;
	public string _theme = string.Empty;
    public Dictionary<DownloadRequestSource, DownloadRequestCallbackGroup> _callbacks = new Dictionary<DownloadRequestSource, DownloadRequestCallbackGroup>();
    /// <summary>
    /// Per-source flag for whether that source uses the bundle. The bundle is unloaded only when
    /// every flag is false.
    /// </summary>
    public Dictionary<DownloadRequestSource, bool> _assetBundleUsage = new Dictionary<DownloadRequestSource, bool>();

	public DownloadRequest()
	{
        // Presets a no-op callback group and an unused flag for source values 0 to 14. Indexing by
        // those sources never misses, and every loop over _callbacks invokes at least these 15
        // groups.
        for(int i = 0; i < 15; ++i)
        {
            DownloadRequestSource source = (DownloadRequestSource)i;
            this._callbacks.Add(source, new DownloadRequestCallbackGroup());
            this._assetBundleUsage.Add(source, false);
        }
		this._texture = null;
	}

	/// <summary>
	/// Field initializers still run, so both dictionaries exist but are empty, and lookups by
	/// source fail until entries are added.
	/// </summary>
	public DownloadRequest(string url, DownloadFlags flags, Func<DownloadRequest, bool> cbLoaded, Action<DownloadRequest> cbUnloaded = null)
	{
		this._filename = url;
		this._flags = flags;
		this._cbLoaded = cbLoaded;
		this._cbUnloaded = cbUnloaded;
		this._complete = false;
	}

	public event Func<DownloadRequest, bool> _cbLoaded;
	public event Action<DownloadRequest> _cbUnloaded;
    
	public void RunCbUnloaded()
	{
		if (this._cbUnloaded != null)
		{
			this._cbUnloaded(this);
		}
	}

	public void RunCbLoaded()
	{
		// Cleared after invoking, so loaded subscribers run at most once.
		this._cbLoaded(this);
		this._cbLoaded = null;
	}

#region AssetBundles
    /// <summary>
    /// If the bundle is resident and no release is pending, only this source's loaded callback
    /// runs, and it runs at once. Otherwise the coroutine loads the bundle and notifies every
    /// source.
    /// </summary>
    public void LoadAssetBundle(DownloadRequestSource source) 
    {
        this._assetBundleUsage[source] = true;

        if (!this._isUnloading && this._assetBundle != null) // if the user requests a load before our yield return has finished and removed _assetBundle, we need the yield return to finish first.
        {
            this._callbacks[source]._assetBundleLoadedCb(this);
        } 
        else 
        {
            DownloadManager.instance.StartCoroutine(this.LoadAssetBundleCor(source));
        }
    }

	private IEnumerator LoadAssetBundleCor(DownloadRequestSource source)
	{
		// A second caller during a load returns early. The first load's notification loop still
		// reaches it, because that loop invokes every source's callback.
		if (this._loadingAssetBundle)
		{
			yield break;
		}
		this._loadingAssetBundle = true;
		while (this._isUnloading)
		{
			yield return 1;
		}
		if (this._assetBundle == null)
		{
            string filePrefix = DownloadManager.GetFilePrefix();
            WWW www;
            // Only Global goes through Unity's versioned cache, keyed by GetVersionForAssetBundle.
            // Other themes read the file straight from the disk cache.
            if(this._theme == "Global")
            {
                FC.Debug.Log("loading asset bundle from cache or download: " + filePrefix + this._path);
                // "if the asset bundle can't be sucessfully loaded or downloaded, the error property wiil contain the corresponding error string. Otherwise it will be empty." - from the Unity help
                www = WWW.LoadFromCacheOrDownload(filePrefix + this._path, DownloadManager.GetVersionForAssetBundle(this._theme)); 
                yield return www;
            }
            else
            {
                FC.Debug.Log("loading asset bundle: " + filePrefix + this._path);
                www = new WWW(filePrefix + this._path);
                yield return www;
            }
            this._loadingAssetBundle = false;
            if(!string.IsNullOrEmpty(www.error) || www.assetBundle == null)
            {
                if(!string.IsNullOrEmpty(www.error))
                {
                    FC.Debug.Log(www.error);
                }

                FC.Debug.Log("could not load asset bundle. we should delete it and redownload.");
                // The dialog appears only from the second attempt on.
                if(this._retryCount >= 1)
                {
                    Brain.instance.ShowGenericErrorMessage("Error: asset bundle download failed. Please ensure you have a working internet connection, or try clearing the app data cache / local storage."
                        , null, "Retry");
                }

				if(this._theme == "Global") 
				{
					Caching.CleanCache();
				}
               

                // The retry discards the cached file and re-requests every source with the retry
                // count raised by one.
                DownloadManager.instance.StartCoroutine(DownloadManager.instance.RetryDownloadCor(this._filename, this._theme, DownloadRequestSource.Retry, this._callbacks, this._flags, this._retryCount + 1));
                yield break;
            }
            this._assetBundle = www.assetBundle;
		}
		this._loadingAssetBundle = false;
		FC.Debug.Log("loaded asset bundle: " + this._path);
        // The HashSet makes a delegate shared by several sources run only once.
        HashSet<Action<DownloadRequest>> callbacks = new HashSet<Action<DownloadRequest>>();
        foreach(DownloadRequestCallbackGroup cb in this._callbacks.Values)
        {
            callbacks.Add(cb._assetBundleLoadedCb);
        }

        foreach(Action<DownloadRequest> cb in callbacks)
        {
            cb(this);
        }

	}
#endregion

#region Texture
    public void TextureUseStart(DownloadRequestSource source)
    {
        this._textureUsageCount++;
    }

    /// <summary>
    /// Each call that leaves the count at zero resets the two-second delay. For example, an End at
    /// t=10 schedules destruction at t=12, unless TextureUseStart raises the count first.
    /// </summary>
    public void TextureUseEnd(DownloadRequestSource source)
    {
        this._textureUsageCount--;
        if(this._textureUsageCount <= 0 && this._texture != null)
        {                       
            this._unloadTime = Time.time + 2f;
            if(!this._isUnloading)
            {
                this._isUnloading = true;
				if(this == null || BrainForPausing._appIsQuitting)
				{
					return;
				}
                DownloadManager.instance.StartCoroutine(DestroyTex());
            }
		}
	}

	private IEnumerator DestroyTex()
	{
		if(this == null || BrainForPausing._appIsQuitting)
		{
			yield break;
		}
		// Polls every quarter second, so destruction can happen up to 0.25 s after _unloadTime.
		while (Time.time < this._unloadTime)
		{
			yield return new WaitForSeconds(0.25f);
			if(this == null || BrainForPausing._appIsQuitting)
			{
				yield break;
			}
		}
		if(this == null || BrainForPausing._appIsQuitting)
		{
			yield break;
		}
		// Rechecked after the wait, so a TextureUseStart during the delay keeps the texture.
		if (this._textureUsageCount <= 0 && this._texture != null)
		{
			if(this == null || BrainForPausing._appIsQuitting || this._texture == null)
			{
				yield break;
			}
			FC.Debug.Log("DlMgr: Destroying texture! " + this._filename);
            GameObject.Destroy(this._texture);
			this._texture = null;
			this._complete = false;
		}
		if(this == null || BrainForPausing._appIsQuitting)
		{
			yield break;
		}
		this._isUnloading = false;
		yield break;
	}
#endregion

    /// <summary>
    /// Marks this source done and schedules an unload two seconds out. Calling again restarts the
    /// delay.
    /// </summary>
    public void DoneWithAssetBundle(DownloadRequestSource source)
    {
		if(this._assetBundle == null)
		{
			return;
		}
    
        FC.Debug.Log("Done with asset bundle: " + this._theme + ", " + source.ToString());
        this._assetBundleUsage[source] = false;

        this._unloadTime = Time.time + 2f;
        if(!this._isUnloading)
        {
            this._isUnloading = true;
            DownloadManager.instance.StartCoroutine(UnloadAssetBundle());
        }
    }

    private IEnumerator UnloadAssetBundle()
    {
		while(Time.time < this._unloadTime)
		{
			// A load starting during the delay cancels this unload.
			if(this._loadingAssetBundle)
			{
				this._isUnloading = false;
				yield break;
			}
			yield return new WaitForSeconds(1);
		}
		if (this._assetBundle == null || this._loadingAssetBundle)
		{
			this._isUnloading = false;
			yield break;
		}

        // only unload if all users are done.
        bool unused = true;
        foreach(KeyValuePair<DownloadRequestSource, bool> kvp in this._assetBundleUsage)
        {
            bool usage = kvp.Value;
            if(usage)
            {
                unused = false;
                FC.Debug.Log("UnloadAssetBundle: NO : not unloading asset bundle: " + this._theme + ", " + kvp.Key.ToString());
                break;
            }
        }

        if(unused)
        {
            FC.Debug.Log("UnloadAssetBundle: YES: unloading asset bundle: " + this._theme);
            AssetBundle assetBundle = this._assetBundle;
            // Cleared before the yields below, so LoadAssetBundle cannot hand out a bundle that is
            // being unloaded.
            this._assetBundle = null;
            AssetBundleManager.removeBundle(assetBundle);
            yield return Resources.UnloadUnusedAssets();
            yield return 1;
            // Unload(true) also destroys objects loaded from the bundle, so any still referenced
            // become invalid.
            assetBundle.Unload(true);

            yield return new WaitForSeconds(1);

            UiManager.instance.UnloadAssets(0f, true);

            yield return 1;
        }
        this._isUnloading = false;
        
        yield break;
    }

    /// <summary>
    /// For example, packages/hw/5/x.unity3d becomes VERSION_HOST followed by
    /// "/packages/hw/5/x.unity3d".
    /// </summary>
    internal string GetDownloadUrl()
	{
		string url;

		if (this._externalHosted)
		{
			url = this._filename;
		}
		else
		{
			url = string.Format("{0}/{1}", RemoteSaves.VERSION_HOST, this._filename);
		}
		return url;
	}
}
