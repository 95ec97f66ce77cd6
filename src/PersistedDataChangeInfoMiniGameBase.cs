/*
 * Shared base for mini-game change records: last bet, tournament state and theme. It is marked
 * async, and subclasses inherit that.
 */
using Com.JalteRio.DataPersistence;
using JsonFx.Json;

public class PersistedDataChangeInfoMiniGameBase : PersistedDataChangeInfoBase
{
	public double _lastBetAmount;
	public bool _inTournament;
	public Tournament _tournamentData;
	public string _theme;

	public PersistedDataChangeInfoMiniGameBase()
	{
		_isAsync = true;
	}
}
