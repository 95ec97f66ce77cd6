using TMPro;
using UnityEngine;

/// <summary>
/// The text box the game writes through: text and colour go to the TextMesh Pro text on the same
/// object (_tmpro, found on first use when not set), and are kept here when there is none.
/// </summary>
public class TextBoxProxy : MonoBehaviour
{
    public TMP_Text _tmpro;

    private string _text = string.Empty;
    private Color _color = Color.white;

    private TMP_Text Target
    {
        get
        {
            if (_tmpro == null)
                _tmpro = GetComponent<TMP_Text>();
            return _tmpro;
        }
    }

    public string text
    {
        get { return Target != null ? Target.text : _text; }
        set
        {
            _text = value;
            if (Target != null)
                Target.text = value;
        }
    }

    public Color color
    {
        get { return Target != null ? Target.color : _color; }
        set
        {
            _color = value;
            if (Target != null)
                Target.color = value;
        }
    }
}
