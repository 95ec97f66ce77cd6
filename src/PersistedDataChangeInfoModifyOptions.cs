/*
 * Change record storing the music and sound toggles; it is marked not async.
 */
using JsonFx.Json;

public class PersistedDataChangeInfoModifyOptions : PersistedDataChangeInfoBase
{
	public bool _music;
	public bool _sounds;
	
	public PersistedDataChangeInfoModifyOptions()
	{
		_isAsync = false;
	}
}
