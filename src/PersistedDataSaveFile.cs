/// <summary>
/// Base for persisted save data, requiring a GUID and a save-info string from each subclass.
/// </summary>
public abstract class PersistedDataSaveFile : ValidatingMessage
{
	protected PersistedDataSaveFile()
	{
	}

	public abstract string GetGuid();

	public abstract string GetSaveInfo();
}
