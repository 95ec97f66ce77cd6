/*
 * Keeps free-spin multiplier options in the Brain's generic key-value collection under two string
 * keys. SetMultipliers writes the same multipliers under both the starting key and the
 * between-spins key, and ResetMultipliers removes the starting key. Without a constructor,
 * _isAsync stays false.
 */
using Com.JalteRio.DataPersistence;
using JsonFx.Json;

public class PersistedDataChangeInfoCustomFreeSpinsMultiplier : PersistedDataChangeInfoBase
{
	public static string STARTING_OPTION_KEY = "free_spins_with_multiplier_starting_option";
	public static string BETWEEN_SPINS_OPTION_KEY = "free_spins_multiplier_between_spins_option";
	
	public FreeSpinsWithMultipliers.Multipliers _multipliers;

	public static void SetMultipliers(Brain brain, FreeSpinsWithMultipliers.Multipliers multipliers)
	{
		GenericKeyValueCollection kvs = brain.GetGenericKeyValueCollection();
		kvs.Set(STARTING_OPTION_KEY, multipliers);
		kvs.Set(BETWEEN_SPINS_OPTION_KEY, multipliers);
	}

	public static void ResetMultipliers(Brain brain)
	{
		GenericKeyValueCollection kvs = brain.GetGenericKeyValueCollection();
		kvs.Remove(STARTING_OPTION_KEY);
	}
}
