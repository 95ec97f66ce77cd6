using UnityEngine;

/// <summary>
/// The art of a theme on a lobby tile (kept by UITileBase._art).
/// </summary>
public class ThemeSelectorArt : MonoBehaviour
{
}
