/*
 * Downloads an image and, once it arrives, puts this quad sprite where a placeholder tk2d sprite
 * sits, loads the texture into it and hides the placeholder. DownloadAndReplace stores the file,
 * flags and source. It then sends non-external memory-cached requests to DownloadManager and all
 * other requests to FCDownloadManagerSimple, with IconDoneDownloading as the success callback.
 * When the Track flag is set, texture use is started on the request and ended when the file
 * changes or this object is destroyed.
 */
using UnityEngine;

public class FCQuadSpriteDownload : FCQuadSprite
{
	public tk2dSprite _picHolder;

	/// <summary>
	/// Describe the latest request; DownloadAndReplace reads their old values before overwriting
	/// them.
	/// </summary>
	string _filename;
	DownloadFlags _flags;
	DownloadRequest _req;
	DownloadRequestSource _source;

	public string _debug;

	/// <summary>
	/// Tells the simple manager's cache that the current file is still in use; returns false when
	/// no file is set.
	/// </summary>
	public bool MarkAsStillUsedForCache()
	{
		if (!string.IsNullOrEmpty(_filename))
		{
			return FCDownloadManagerSimple.instance.CacheAccess (_filename);
		}

		return false;
	}

	public void DownloadAndReplaceExternalTextureCacheToMemory(tk2dSprite picHolder, string filename, System.Action onUnload = null, string debug = null)
	{
		_debug = debug;
		DownloadAndReplace (picHolder, filename, DownloadRequestSource.Dummy, DownloadFlags.External | DownloadFlags.Texture | DownloadFlags.CacheToMemory, onUnload);
	}

	public void DownloadAndReplaceInternalTextureCacheToDisk(tk2dSprite picHolder, string filename, DownloadRequestSource source, System.Action onUnload = null)
	{
		DownloadAndReplace (picHolder, filename, source, DownloadFlags.Texture | DownloadFlags.CacheToDisk, onUnload);
	}

	void DownloadAndReplace(tk2dSprite picHolder, string filename, DownloadRequestSource source, DownloadFlags flags, System.Action onUnload = null)
	{
		// mark the old download as done
		bool alreadyDoing = false;

		// Checks the previous request's flags. Asking for the same file again skips both
		// TextureUseEnd and a second TextureUseStart.
		if ((_flags & DownloadFlags.Track) == DownloadFlags.Track && _req != null)
		{
			if (filename == _filename)
			{
				alreadyDoing = true;
			}
			else
			{
				_req.TextureUseEnd (_source);	
			}
		}

		// A previous request for a different file is marked old before it is replaced.
		if (_req != null && filename != _filename)
		{
			_req._old = true;
		}

		_picHolder = picHolder;

		DownloadRequestCallbackGroup cbs = new DownloadRequestCallbackGroup();
		cbs._successCb = IconDoneDownloading;
		cbs._errorCb = IconDownloadingError;

		_filename = filename;
		_flags = flags;
		_source = source;

		// The DownloadManager path also gets the error callback. The simple manager only gets the
		// success callback, plus an unload callback for external files.
		if ((_flags & DownloadFlags.External) != DownloadFlags.External)
		{
			if ((_flags & DownloadFlags.CacheToMemory) == DownloadFlags.CacheToMemory)
			{
				_req = DownloadManager.instance.DownloadFile (filename, source, cbs, flags);
			}
			else
			{
				_req = FCDownloadManagerSimple.instance.Download (filename, flags, IconDoneDownloading);
			}
		}
		else
		{
			// Wraps onUnload so the manager can call it with the request; the object cast compares
			// the delegate reference with null.
			System.Action<DownloadRequest> _cb = (req) =>
			{
				if ((object)onUnload != null) { onUnload(); }
			};

			_req = FCDownloadManagerSimple.instance.Download (filename, flags, IconDoneDownloading, _cb, _debug);
		}

		// Clears the old mark on whichever request the manager returned.
		_req._old = false;

		if ((_flags & DownloadFlags.Track) == DownloadFlags.Track && alreadyDoing == false)
		{
			_req.TextureUseStart (source);
		}
	}

	bool IconDoneDownloading(DownloadRequest req)
	{
		// this == null uses Unity's check for a destroyed object, because the callback can arrive
		// after this sprite or the placeholder has been destroyed.
		if (this == null || _go == null || _picHolder == null || _picHolder.gameObject == null)
		{
			ZENLANIX.Debug.LogWarning ("IconDoneDownloading: ERROR! something is null: " + _filename);
			return false;
		}

		// Ignores results for any file but the latest one, for example an earlier download that
		// finishes after the sprite has switched to another file.
		if (req._filename != _filename)
		{
			ZENLANIX.Debug.LogWarning (string.Format ("IconDoneDownloading: ERROR! filename doesn't match. got({0}) expected({1})", req._filename, _filename));
			return false;
		}

		if (req._texture == null)
		{
			ZENLANIX.Debug.LogWarning (string.Format ("IconDoneDownloading: ERROR! texture is null. filename({0})", _filename));
			return false;
		}

		// Copies the layer, parent and local transform from the placeholder so the quad appears
		// exactly in its place.
		_go.layer = _picHolder.gameObject.layer;

		_t.parent = _picHolder.transform.parent;
		_t.localPosition = _picHolder.transform.localPosition;
		_t.localScale = _picHolder.transform.localScale;
		_t.localRotation = _picHolder.transform.localRotation;

		Create (false);
		// The placeholder's bounds width and height set the size the texture is loaded at.
		LoadTexture (req._texture, _picHolder.GetBounds().size.x, _picHolder.GetBounds().size.y);

		_picHolder.gameObject.SetActive (false);
		gameObject.SetActive (true);

		return true;
	}

	void IconDownloadingError(DownloadRequest obj)
	{
		ZENLANIX.Debug.LogError ("Error downloading FCQuadSpriteDownload icon: " + obj._error + ": " + obj._filename);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy ();

		// Ends the texture use that DownloadAndReplace started for a tracked request.
		if ((_flags & DownloadFlags.Track) == DownloadFlags.Track && _req != null)
		{
			_req.TextureUseEnd (_source);
		}
	}
}
