using Com.Ixreria.Wheelhouse.ClientData;

using JsonFx.Json;




/// <summary>
/// Server outcome for a single change id.
/// </summary>
public class PersistedDataChangeResult
{
   public bool _success;
	public string _clientError;
	public string _internalError;

	public ulong _changeId;

    // The total number of changes in the request that the change id
    // in this result correlates to.
    public int _numChanges; 
}
