using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using JsonFx.Json;
using UnityEngine;

/// <summary>
/// Downloads the tuning (TuningData) from the game server (POST SAVE_HOST/tuning/get with the
/// player's guid and device id, answered with the TuningData JSON), retrying until it comes, and
/// hands it to every callback added with AddOnGotTuningDataCallback: at once for data already
/// here, and again on each later download. Text tables the server leaves empty (xp levels, forced
/// results, dynamic tunings) come from the copies shipped with the game (GameLoadingManager).
/// </summary>
public class TuningDataManager : MonoBehaviour
{
	private const float TIMEOUT = 20f;
	private const float RETRY_DELAY = 10f;
	// a download that is not forced is skipped when the data is younger than this (seconds)
	private const float REFRESH_TIME = 600f;

	public static TuningDataManager instance;
	public static TuningData _data;

	public bool _tuningDataDownloaded { get; private set; }

	private Action<TuningData> _onGotTuningData;
	private bool _downloading;
	private float _downloadedTime;

	private void Awake()
	{
		instance = this;
	}

	private void Start()
	{
		DownloadTuningData(false);
	}

	public void AddOnGotTuningDataCallback(Action<TuningData> callback)
	{
		_onGotTuningData += callback;
		if (_tuningDataDownloaded)
		{
			callback(_data);
		}
	}

	/// <summary>
	/// Fetches the tuning unless a download is running or the data is recent; force fetches it
	/// anyway (e.g. after the server was switched).
	/// </summary>
	public void DownloadTuningData(bool force)
	{
		if (!force && (_downloading || (_tuningDataDownloaded && Time.time - _downloadedTime < REFRESH_TIME)))
		{
			return;
		}
		StopAllCoroutines();
		_downloading = true;
		StartCoroutine(DownloadCor());
	}

	private IEnumerator DownloadCor()
	{
		while (true)
		{
			PersistedData pd = DataPersister.instance == null ? null : DataPersister.instance._data;
			Dictionary<string, object> body = new Dictionary<string, object>();
			body["guid"] = pd == null ? null : pd.guid;
			body["deviceId"] = HelperMethods.DeviceId;
			FCWWW www = new FCWWW();
			FCWWW.FCWWWResult result = new FCWWW.FCWWWResult();
			yield return StartCoroutine(www.Post(result, RemoteSaves.SAVE_HOST + "/tuning/get", null, Encoding.UTF8.GetBytes(JsonWriter.Serialize(body)), TIMEOUT, TIMEOUT));

			TuningData data = result.error == null ? HelperMethods.ParseJson<TuningData>(result.www.text) : null;
			if (data != null)
			{
				GotTuningData(data);
				yield break;
			}
			FC.Debug.LogWarning("TuningDataManager: tuning download failed, retrying: " + (result.error ?? "unreadable answer"));
			yield return new WaitForSeconds(RETRY_DELAY);
		}
	}

	private void GotTuningData(TuningData data)
	{
		GameLoadingManager loading = GameLoadingManager.instance;
		if (loading != null)
		{
			if (string.IsNullOrEmpty(data.xpLevels) && loading._expTextData != null)
			{
				data.xpLevels = loading._expTextData.text;
			}
			if (string.IsNullOrEmpty(data.forceResults) && loading._forceResultsData != null)
			{
				data.forceResults = loading._forceResultsData.text;
			}
			if (string.IsNullOrEmpty(data.dynamicTuning) && loading._dynamicTuningFile != null)
			{
				data.dynamicTuning = loading._dynamicTuningFile.text;
			}
		}
		_data = data;
		Brain.instance._tuningData = data;
		_tuningDataDownloaded = true;
		_downloading = false;
		_downloadedTime = Time.time;
		FC.Debug.Log("TuningDataManager: got tuning data");
		if (_onGotTuningData != null)
		{
			_onGotTuningData(data);
		}
	}
}
