/*
 * Bundles the five callbacks a caller attaches to a download for one source.
 */
using System;
using UnityEngine;

public class DownloadRequestCallbackGroup
{
	public Action<DownloadRequest> _startedDownloadCb;
	public Func<DownloadRequest, bool> _successCb;
    public Action<DownloadRequest> _assetBundleLoadedCb;
	public Action<DownloadRequest> _errorCb;
	public Action<int> _statusCb;

	/// <summary>
	/// Every slot starts as a no-op, with success returning true. Callers set only what they need,
	/// and the manager can invoke any slot without a null check.
	/// </summary>
	public DownloadRequestCallbackGroup()
	{
		this._startedDownloadCb = new Action<DownloadRequest>(this.DummyCallback);
		this._successCb = new Func<DownloadRequest, bool>(this.DummyCallbackSuccess);
        this._assetBundleLoadedCb = new Action<DownloadRequest>(this.DummyCallback);
		this._errorCb = new Action<DownloadRequest>(this.DummyCallback);
		this._statusCb = new Action<int>(this.DummyCallback);
	}

	private void DummyCallback(DownloadRequest req)
	{
	}

	private void DummyCallback(int i)
	{
	}

	private bool DummyCallbackSuccess(DownloadRequest req)
	{
		return true;
	}

}
