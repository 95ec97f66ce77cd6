using System.Collections;
using UnityEngine;

/// <summary>
/// Wraps a tk2d button of the lobby bars and slot machine UI: Enabled turns its input on and off,
/// Interactable also greys it out, and Show brings the button in or takes it away.
/// </summary>
public class tk2dFcButtonWrapper : MonoBehaviour
{
    private static readonly Color DisabledColor = new Color(0.5f, 0.5f, 0.5f, 1f);

    private bool _enabled = true;
    private bool _interactable = true;

    /// <summary>Whether the button takes input (also this component's enabled flag).</summary>
    public bool Enabled
    {
        get { return _enabled; }
        set
        {
            _enabled = value;
            enabled = value;
            tk2dButton button = GetComponent<tk2dButton>();
            if (button != null)
                button.enabled = value && _interactable;
        }
    }

    /// <summary>Whether the button can be used; a button that cannot is shown greyed out.</summary>
    public bool Interactable
    {
        get { return _interactable; }
        set
        {
            _interactable = value;
            Enabled = _enabled;
            tk2dBaseSprite[] sprites = GetComponentsInChildren<tk2dBaseSprite>(true);
            for (int i = 0; i < sprites.Length; i++)
                sprites[i].color = value ? Color.white : DisabledColor;
        }
    }

    /// <summary>
    /// Shows or hides the button; a hide with a time keeps it up for that long first.
    /// </summary>
    public void Show(bool status, float time)
    {
        StopAllCoroutines();
        if (status || time <= 0f || !gameObject.activeInHierarchy)
            gameObject.SetActive(status);
        else
            StartCoroutine(HideAfter(time));
    }

    IEnumerator HideAfter(float time)
    {
        yield return new WaitForSeconds(time);
        gameObject.SetActive(false);
    }
}
