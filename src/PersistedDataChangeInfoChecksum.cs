/*
 * Change record carrying only a checksum string; it is marked not async.
 */
using ICSharpCode.SharpZipLib.GZip;
using JsonFx.Json;
using UnityEngine;

public class PersistedDataChangeInfoChecksum : PersistedDataChangeInfoBase
{
	public string _checksum;

	public PersistedDataChangeInfoChecksum()
	{
		_isAsync = false;
	}
}
