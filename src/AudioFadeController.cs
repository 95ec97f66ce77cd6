/// <summary>
/// Holds a single public fading flag and has no behaviour.
/// </summary>
public class AudioFadeController {
    public bool fading;
}
