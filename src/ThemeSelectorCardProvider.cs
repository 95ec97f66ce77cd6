using UnityEngine;

/// <summary>
/// Finds the card art prefab of a theme, stored as the resource "ThemeSelectorCards/&lt;theme&gt;".
/// </summary>
public static class ThemeSelectorCardProvider
{
    private const string PATH = "ThemeSelectorCards/";

    /// <summary>
    /// The theme's card prefab, or null when the theme has none (the tile then uses its sprites).
    /// </summary>
    public static ThemeSelectorCard GetThemeSelectorArt(string theme)
    {
        GameObject prefab = Resources.Load<GameObject>(PATH + theme);
        return prefab != null ? prefab.GetComponent<ThemeSelectorCard>() : null;
    }
}
