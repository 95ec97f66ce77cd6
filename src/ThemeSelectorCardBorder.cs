using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The frame around a lobby card: Fade dims it while its page is off centre, Restore brings it
/// back.
/// </summary>
public class ThemeSelectorCardBorder : MonoBehaviour
{
    public float _fadedAlpha = 0.5f;

    public void Fade()
    {
        SetAlpha(_fadedAlpha);
    }

    public void Restore()
    {
        SetAlpha(1f);
    }

    void SetAlpha(float alpha)
    {
        Image[] images = GetComponentsInChildren<Image>(true);
        for (int i = 0; i < images.Length; i++)
        {
            Color c = images[i].color;
            c.a = alpha;
            images[i].color = c;
        }
    }
}
