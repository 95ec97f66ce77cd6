/// <summary>
/// Whether an FCScriptedAnim step moves its transform in local or world coordinates.
/// </summary>
public enum FCScriptAnimCoordinatesType
{
    Local,
    World
}
