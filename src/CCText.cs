using TMPro;
using UnityEngine;

/// <summary>
/// A label whose Text is shown by the TextMesh Pro text on the same object, when there is one.
/// </summary>
public class CCText : MonoBehaviour
{
    private string _text = string.Empty;

    public string Text
    {
        get { return _text; }
        set
        {
            _text = value;
            TMP_Text label = GetComponent<TMP_Text>();
            if (label != null)
                label.text = value;
        }
    }
}
