using UnityEngine;

/// <summary>
/// Mask settings for the default symbol animations of the payline highlights (a serialized slot
/// of PaylineController).
/// </summary>
public class SpriteMaskHelper : MonoBehaviour
{
}
