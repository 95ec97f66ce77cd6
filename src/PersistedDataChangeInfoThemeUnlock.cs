/*
 * Theme unlock record; it has no constructor, so _isAsync stays false.
 */
using JsonFx.Json;

public class PersistedDataChangeInfoThemeUnlock : PersistedDataChangeInfoBase
{
	public string _themeType;
}
