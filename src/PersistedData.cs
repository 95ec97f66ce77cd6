using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using JsonFx.Json;

/// <summary>
/// The saved player: identity, balance, experience, spins and wins, purchases, options, gifts,
/// VIP, objectives and generic key-values. Public fields are what is saved to disk and sent to the
/// server (JSON). The hash covers the balance-relevant values and is checked by the server.
/// </summary>
public class PersistedData : PersistedDataSaveFile
{
	// identity and versions
	public string guid;
	public string deviceId;
	public int platform;
	public int gameVersion;
	public int clientGameVersion;
	public int versionNumber;
	public DateTime createdDate;
	public DateTime updateDate;
	public ulong numChanges;
	public int numSessions;

	// economy and progress
	public double numCoins;
	public double numCoinsEver;
	public double maxCoinsToday;
	public double maxCoinsYesterday;
	public double totalCoinsBet;
	public double xpAmount;
	public int xpLevel = 1;
	public float keyCount;
	public HashSet<string> unlockedMachines = new HashSet<string>();

	// play counters
	public int numSpins;
	public int wins;
	public int bigWins;
	public int scatterMatches;
	public int bonusGamesPlayed;

	// timers and bonuses
	public DateTime bct;
	public DateTime lastDayPlayed;
	public int daysPlayedInARow;
	public int prizeWheelSpins;
	public int bonusWheelSpinResult;

	// options
	public bool sounds = true;
	public bool music = true;

	// purchases
	public Dictionary<string, int> purchasedSkus = new Dictionary<string, int>();
	public HashSet<string> owedSkus = new HashSet<string>();
	public List<string> iapReceipts = new List<string>();
	public int iapRIdx;
	public int numPurchases;
	public int numPurchasesVerified;
	public double lifetimeUsdSpendVerified;
	public bool shady;
	public UserPromo promo;

	// gifts
	public List<string> claimedGifts = new List<string>();
	public string pendingClientGifts;
	public List<string> sentGiftKeys = new List<string>();
	public IEnumerable<DateTime> sentGiftDates = new List<DateTime>();
	public List<string> claimedGiftKeys = new List<string>();
	public IEnumerable<DateTime> claimedGiftDates = new List<DateTime>();

	// VIP
	public int vipPoints;
	public DateTime vipLastActivity;

	// tracking and tuning
	public HashSet<int> completedObjectives;
	public Dictionary<string, int> dynamicTuningActivations = new Dictionary<string, int>();
	public Dictionary<string, DateTime> lastDynamicTuningActivationTime = new Dictionary<string, DateTime>();
	public GenericKeyValueCollection genericKeyValueCollection = new GenericKeyValueCollection();

	public PersistedData()
	{
	}

	public override string GetGuid()
	{
		return guid;
	}

	public override string GetSaveInfo()
	{
		return string.Format(CultureInfo.InvariantCulture, "guid({0}) level({1}) coins({2:N0}) updated({3:u})", guid, xpLevel, numCoins, updateDate);
	}

	/// <summary>
	/// "guid,numChanges,numCoins,xpLevel,xpAmount,keyCount,numSpins,vipPoints", numbers in
	/// invariant culture with round-trip precision ("R").
	/// </summary>
	public override string GetHashMessage()
	{
		return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2:R},{3},{4:R},{5:R},{6},{7}",
			guid, numChanges, numCoins, xpLevel, xpAmount, keyCount, numSpins, vipPoints);
	}

	/// <summary>
	/// One line per saved field whose JSON differs: "name: this | other".
	/// </summary>
	public List<string> ReflectiveCompare(PersistedData other)
	{
		var differences = new List<string>();
		foreach (FieldInfo field in SavedFields())
		{
			string mine = Json(field.GetValue(this));
			string theirs = other == null ? "null" : Json(field.GetValue(other));
			if (mine != theirs)
			{
				differences.Add(string.Format("{0}: {1} | {2}", field.Name, mine, theirs));
			}
		}
		return differences;
	}

	/// <summary>
	/// Every saved field as "name: json" on its own line.
	/// </summary>
	public string ToFancyString()
	{
		var sb = new StringBuilder();
		foreach (FieldInfo field in SavedFields())
		{
			sb.Append(field.Name).Append(": ").Append(Json(field.GetValue(this))).Append('\n');
		}
		return sb.ToString();
	}

	private static string Json(object value)
	{
		return value == null ? "null" : JsonWriter.Serialize(value);
	}

	private static FieldInfo[] SavedFields()
	{
		return typeof(PersistedData).GetFields(BindingFlags.Public | BindingFlags.Instance);
	}
}
