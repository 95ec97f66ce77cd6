/// <summary>
/// How an FCScriptedAnim step repeats: once, over and over, or there and back forever.
/// </summary>
public enum FCScriptAnimLoopType
{
    OneTime,
    Loop,
    BackAndForth
}
