/*
 * Progressive pick mini-game record that adds a chest count and lives.
 */
using Com.JalteRio.DataPersistence;
using Com.JalteRio.Economy;
using JsonFx.Json;

public class PersistedDataChangeInfoMiniGameProgressivePick : PersistedDataChangeInfoMiniGameBase
{
	public int _chestsNumber;
	public int _lives;
}
