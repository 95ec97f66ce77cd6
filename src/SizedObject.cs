using UnityEngine;

/// <summary>
/// The size of a UI element laid out for the 1024x768 screen; _customModifiers adds that share of
/// the screen's extra width and height beyond 1024x768, so a bar can stretch with the screen.
/// </summary>
public class SizedObject : MonoBehaviour
{
    public Vector2 _size;
    public Vector2 _customModifiers;

    /// <summary>The size on this screen.</summary>
    public Vector2 _dimensions
    {
        get { return _size + Vector2.Scale(RelativePosition.ScreenDelta, _customModifiers); }
    }
}
