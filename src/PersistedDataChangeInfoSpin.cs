/*
 * Carries an async spin change: bet index, theme, dynamic tuning, tournament data, spending,
 * session time and the free-spin payout. AddSymbols turns each Symbol into a LightSymbol holding
 * only its name and value. It then stores the JsonFx-serialized array in _lightSymbolsStr and
 * replaces any earlier value.
 */
using Com.JalteRio.DataPersistence;
using Com.JalteRio.Economy;

using JsonFx.Json;




public class PersistedDataChangeInfoSpin : PersistedDataChangeInfoBase
{
	public int _betAmountIdx;
	public int _dynamicTuningIndex;
	public string _theme;
	public string _lightSymbolsStr;
	public System.DateTime _updateTime;
	public PromoResponse _bonusExperiencePromo;
	public string _forcedWinsJson;
	public bool _inTournament;
	public Tournament _tournamentData;
	public float _usdSpentToday;
	public float _usdSpentTotal;
	public float _timeSinceSessionStart;
	public bool _isDynamicTuningPromoActive;
	public double _freeSpinPayout = 0;
	public string _spinLog;

	public PersistedDataChangeInfoSpin()
	{
		_isAsync = true;
	}
	
	/// <summary>
	/// Keeps the input order, and an empty array serializes to an empty JSON array.
	/// </summary>
	public void AddSymbols(Symbol[] symbols)
	{
		int symbolCount = symbols.Length;
		LightSymbol[] lightSymbols = new LightSymbol[symbolCount];
		for (int i = 0; i < symbolCount; i++)
		{
			lightSymbols[i] = new LightSymbol(symbols[i]);
		}

		string serialized = JsonWriter.Serialize(lightSymbols);

		_lightSymbolsStr = serialized;
	}

	/// <summary>
	/// Serializable reduction of a Symbol to its name and value.
	/// </summary>
	public class LightSymbol
	{
		public string _name;
		public SymbolValue _value;

		public LightSymbol(Symbol s)
		{
			_name = s._name;
			_value = s._value;
		}
	}
}
