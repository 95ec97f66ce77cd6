/// <summary>
/// Shared UI-loading helpers; BonusModel imports it under the alias UILoad and uses none of it.
/// </summary>
public static class FCUILoadCommon
{
}
