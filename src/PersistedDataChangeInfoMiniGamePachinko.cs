/*
 * Pachinko mini-game change record that adds a total win to the async base.
 */
using Com.JalteRio.DataPersistence;
using Com.JalteRio.Economy;
using JsonFx.Json;

public class PersistedDataChangeInfoMiniGamePachinko : PersistedDataChangeInfoMiniGameBase
{
	private const int countOfBalls = 10;

	// For Pachinko
	public double _totalWin;
}
