using System;
using System.Collections.Generic;
using System.Text;
using JsonFx.Json;
using UnityEngine;
using URandom;

/// <summary>
/// Small shared helpers: text splitting and encoding, JSON parsing, layers, device facts and the
/// current or last machine.
/// </summary>
public static class HelperMethods
{
	public static readonly char[] SPLIT_COMMA = { ',' };
	public static readonly char[] SPLIT_COMMA_SPACE = { ',', ' ' };
	public static readonly char[] SPLIT_COLON = { ':' };
	public static readonly char[] SPLIT_STAR = { '*' };
	public static readonly char[] SPLIT_TAB = { '\t' };
	public static readonly string[] SPLIT_NEWLINES = { "\r\n", "\n", "\r" };

	private static bool _launchCounted;

	public static string DeviceId
	{
		get { return SystemInfo.deviceUniqueIdentifier; }
	}

	public static string OperatingSystem
	{
		get { return "android"; }
	}

	/// <summary>
	/// Id of the machine being played, or "lobby".
	/// </summary>
	public static string CurrentSlotMachineName
	{
		get
		{
			SlotMachine machine = SlotMachine.instance;
			if (machine != null && machine.enabled && machine._themeConfig != null)
			{
				return machine._themeConfig._id;
			}
			return "lobby";
		}
	}

	public static bool IsApplicationPlaying()
	{
		return Application.isPlaying;
	}

	public static bool IsSet(DateTime date)
	{
		return date != DateTime.MinValue && date != DateTime.MaxValue;
	}

	public static double ConvertToUnixTimestamp(DateTime date)
	{
		return (date.ToUniversalTime() - DateTime.UnixEpoch).TotalSeconds;
	}

	public static string MaxLength(string text, int maxLength)
	{
		if (text == null || text.Length <= maxLength)
		{
			return text;
		}
		return text.Substring(0, maxLength);
	}

	/// <summary>
	/// Null (or the type's default) when the text is not JSON of that shape.
	/// </summary>
	public static T ParseJson<T>(string json)
	{
		if (string.IsNullOrEmpty(json))
		{
			return default(T);
		}
		try
		{
			return JsonReader.Deserialize<T>(json);
		}
		catch (Exception e)
		{
			FC.Debug.LogWarning(string.Format("HelperMethods.ParseJson<{0}>: {1}", typeof(T).Name, e.Message));
			return default(T);
		}
	}

	public static string Base64Encode(string text)
	{
		return Convert.ToBase64String(Encoding.Latin1.GetBytes(text));
	}

	public static string Base64EncodeUtf8(string text)
	{
		return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
	}

	public static string Base64Decode(string base64)
	{
		byte[] bytes = FromBase64(base64);
		return bytes == null ? null : Encoding.Latin1.GetString(bytes);
	}

	public static string Base64DecodeUtf8(string base64)
	{
		byte[] bytes = FromBase64(base64);
		if (bytes == null)
		{
			return null;
		}
		try
		{
			return new UTF8Encoding(false, true).GetString(bytes);
		}
		catch (ArgumentException)
		{
			return null;
		}
	}

	private static byte[] FromBase64(string base64)
	{
		if (string.IsNullOrEmpty(base64))
		{
			return null;
		}
		try
		{
			return Convert.FromBase64String(base64);
		}
		catch (FormatException)
		{
			return null;
		}
	}

	public static string UrlDecode(string text)
	{
		return text == null ? null : Uri.UnescapeDataString(text.Replace('+', ' '));
	}

	/// <summary>
	/// Fisher-Yates shuffle in place, with the given generator or the engine's.
	/// </summary>
	public static void Shuffle<T>(IList<T> list, UnityRandom rnd = null)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = rnd != null ? rnd.Range(0, i + 1) : UnityEngine.Random.Range(0, i + 1);
			T tmp = list[i];
			list[i] = list[j];
			list[j] = tmp;
		}
	}

	public static void ChangeLayer(this GameObject go, string layerName, bool recursive = true)
	{
		ChangeLayer(go, LayerMask.NameToLayer(layerName), recursive);
	}

	public static void ChangeLayer(this GameObject go, int layer, bool recursive = true)
	{
		if (go == null || layer < 0)
		{
			return;
		}
		go.layer = layer;
		if (recursive)
		{
			Transform t = go.transform;
			for (int i = 0; i < t.childCount; i++)
			{
				ChangeLayer(t.GetChild(i).gameObject, layer, true);
			}
		}
	}

	/// <summary>
	/// The machine played last if it is still unlocked, else the last unlocked machine of the
	/// lobby's list, else the first machine.
	/// </summary>
	public static string GetLastMachineOrHighestPlayable()
	{
		PersistedData data = DataPersister.instance._data;
		string last = DataPersister.instance._log.lastSlotMachine;
		if (!string.IsNullOrEmpty(last) && data.unlockedMachines.Contains(last))
		{
			return last;
		}
		SlotMachineLobbyConfig[] themes = GameSettings.instance._themes;
		for (int i = themes.Length - 1; i >= 0; i--)
		{
			if (data.unlockedMachines.Contains(themes[i]._id))
			{
				return themes[i]._id;
			}
		}
		return UiManager.GetFirstTheme();
	}

	/// <summary>
	/// Runs once per launch, as soon as the player has a guid: counts the session in the saved
	/// data, saves, and sends the player's tracking profile to the server.
	/// </summary>
	public static void LaunchedGameAndGuidHasBeenSet(string guid)
	{
		if (_launchCounted || string.IsNullOrEmpty(guid))
		{
			return;
		}
		_launchCounted = true;
		PersistedDataChangeInfoSetAppVersion.Commit(DataPersister.instance._data);
		DataPersister.instance.SaveData(true);
		RemoteSaves.instance.UploadUserTrackingData();
	}
}
