using UnityEngine;

/// <summary>
/// One text drawn in three layers (the text boxes among its children, e.g. shadow, outline and
/// face): setting Text writes every layer.
/// </summary>
public class TripleTextBox : MonoBehaviour
{
    private string _text = string.Empty;

    public string Text
    {
        get { return _text; }
        set
        {
            _text = value;
            TextBoxProxy[] layers = GetComponentsInChildren<TextBoxProxy>(true);
            for (int i = 0; i < layers.Length; i++)
                layers[i].text = value;
        }
    }
}
