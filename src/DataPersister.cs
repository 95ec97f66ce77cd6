using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JsonFx.Json;
using UnityEngine;

/// <summary>
/// Owns the saved player (PersistedData) and the local log (PersistedDataLog): loads them from
/// Application.persistentDataPath at start or sets up a new player, tells every listener when data
/// is (re)loaded, and writes them back as JSON. Unverified change sets of the change manager are
/// saved beside them.
/// </summary>
public class DataPersister
{
	private const string DATA_FILE = "player-data.json";
	private const string LOG_FILE = "player-log.json";
	private const string CHANGES_FILE = "player-changes.json";

	public static DataPersister instance;

	/// <summary>
	/// Debug/admin gate for the options screen. Off unless something in the game's data turns it
	/// on; nothing on the client does.
	/// </summary>
	public static bool IsAdmin;

	public PersistedData _data;
	public PersistedDataLog _log;
	public bool _loadedData;
	/// <summary>
	/// Facebook id of the signed-in player, for this session only.
	/// </summary>
	public string _FacebookUserId;

	private readonly List<Action<PersistedData>> _onDataLoaded = new List<Action<PersistedData>>();

	public DataPersister()
	{
		instance = this;
	}

	public string _FirstName
	{
		get { return _log == null ? null : _log.firstName; }
	}

	public static int GetPlatform()
	{
		return (int)Application.platform;
	}

	/// <summary>
	/// Reads the saved log, player and pending changes (a new player when there is no save, an older
	/// save migrated) and runs the loaded callbacks.
	/// </summary>
	public void Start()
	{
		_log = ReadFile<PersistedDataLog>(LOG_FILE) ?? new PersistedDataLog();
		if (Enum.IsDefined(typeof(RemoteSaves.ServerType), _log.serverTypeOverride))
		{
			RemoteSaves._server = (RemoteSaves.ServerType)_log.serverTypeOverride;
		}

		_data = ReadFile<PersistedData>(DATA_FILE);
		if (_data == null)
		{
			SetupNewData();
		}
		else if (_data.unlockedMachines.Any(theme => int.TryParse(theme, out _)))
		{
			Migrations.UpdateLastPlayedAndUnlockedThemes(_data);
			Migrations.UpdateLastDayPlayed(_data);
		}

		PersistedDataChangeManager changeManager = PersistedDataChangeManager.instance;
		PersistedDataChangeSet[] changes = ReadFile<PersistedDataChangeSet[]>(CHANGES_FILE);
		if (changes != null && changeManager != null)
		{
			changeManager.Restore(changes);
		}
		AddOnDataLoadedCallback(ChangeManagerOnDataLoaded);

		OnDataLoaded();
	}

	/// <summary>
	/// A brand new player: starting coins and keys, the first machines, level 1, first timed bonus
	/// a little later. The guid comes from the server afterwards.
	/// </summary>
	public void SetupNewData()
	{
		GameConsts consts = GameConsts.instance ?? new GameConsts();
		DateTime now = DateTime.UtcNow;
		_data = new PersistedData();
		_data.deviceId = HelperMethods.DeviceId;
		_data.platform = GetPlatform();
		_data.createdDate = now;
		_data.updateDate = now;
		_data.numCoins = consts.START_COINS;
		_data.keyCount = consts.START_KEYS;
		_data.unlockedMachines = new HashSet<string>(consts.INITIAL_THEMES);
		_data.bct = now.AddSeconds(consts.FIRST_BONUS_TIME);
		FC.Debug.Log("DataPersister.SetupNewData: new player");
	}

	/// <summary>
	/// Marks the data loaded and runs every registered callback with it.
	/// </summary>
	public void OnDataLoaded()
	{
		_loadedData = true;
		if (Brain.instance != null)
		{
			Brain.instance._pd = _data;
		}
		foreach (Action<PersistedData> cb in _onDataLoaded.ToArray())
		{
			try
			{
				cb(_data);
			}
			catch (Exception e)
			{
				FC.Debug.LogException(e);
			}
		}
	}

	/// <summary>
	/// The callback runs on every load, and at once when data is already loaded.
	/// </summary>
	public void AddOnDataLoadedCallback(Action<PersistedData> cb)
	{
		_onDataLoaded.Add(cb);
		if (_loadedData && _data != null)
		{
			cb(_data);
		}
	}

	public void RemoveOnDataLoadedCallback(Action<PersistedData> cb)
	{
		_onDataLoaded.Remove(cb);
	}

	/// <summary>
	/// Writes the player and the log, and uploads the player to the server once it has a guid.
	/// Before loading has finished only a forced save writes.
	/// </summary>
	public void SaveData(bool force = false)
	{
		if (!_loadedData && !force)
		{
			return;
		}
		WriteData(true, true);
		if (_data != null && !string.IsNullOrEmpty(_data.guid))
		{
			RemoteSaves.instance.UploadSave(_data);
		}
	}

	public void WriteData(bool writeData, bool writeLog)
	{
		if (writeData && _data != null)
		{
			WriteFile(DATA_FILE, JsonWriter.Serialize(_data));
			string changes = PersistedDataChangeManager.instance == null ? null : PersistedDataChangeManager.instance.Serialize();
			if (changes != null)
			{
				WriteFile(CHANGES_FILE, changes);
			}
			else
			{
				File.Delete(PathOf(CHANGES_FILE));
			}
		}
		if (writeLog && _log != null)
		{
			WriteFile(LOG_FILE, JsonWriter.Serialize(_log));
		}
	}

	/// <summary>
	/// Takes a save downloaded from the server: it must carry the server's hash for the expected
	/// request id. It becomes the player's data, is reloaded everywhere and saved, then done runs.
	/// </summary>
	public void ReplaceDataWithDownloadedSave(string json, string guid, int expectedRandomId, Action done)
	{
		PersistedData data = HelperMethods.ParseJson<PersistedData>(json);
		if (data == null || !data.ValidateMessage(expectedRandomId))
		{
			FC.Debug.LogError("DataPersister.ReplaceDataWithDownloadedSave: save rejected for guid " + guid);
			Brain.instance.ShowGenericErrorMessage("The saved game could not be loaded. Please try again later.");
			return;
		}
		data.guid = guid;
		_data = data;
		OnDataLoaded();
		SaveData(true);
		if (done != null)
		{
			done();
		}
	}

	private static void ChangeManagerOnDataLoaded(PersistedData data)
	{
		if (PersistedDataChangeManager.instance != null)
		{
			PersistedDataChangeManager.instance.OnDataLoaded(data);
		}
	}

	private static string PathOf(string file)
	{
		return Path.Combine(Application.persistentDataPath, file);
	}

	private static T ReadFile<T>(string file) where T : class
	{
		string path = PathOf(file);
		if (!File.Exists(path))
		{
			return null;
		}
		T value = HelperMethods.ParseJson<T>(File.ReadAllText(path));
		if (value == null)
		{
			FC.Debug.LogError("DataPersister: could not read " + path);
		}
		return value;
	}

	private static void WriteFile(string file, string text)
	{
		string path = PathOf(file);
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		string tmp = path + ".tmp";
		File.WriteAllText(tmp, text);
		File.Move(tmp, path, true);
	}
}
