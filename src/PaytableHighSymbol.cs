/*
 * Shows one symbol: copies its sprite style onto _symbol, its upper-cased name into _title and its
 * description into _desc.
 */
using UnityEngine;

public class PaytableHighSymbol : MonoBehaviour {

    public tk2dSprite _symbol;
    public TextBoxProxy _title;
    public TextBoxProxy _desc;

	public void LoadSymbol(Symbol symbol)
    {
        Utils.CopyStyleSprite(symbol._sprite, _symbol, false);
        _title.text = symbol._name.ToUpper();
        _desc.text = symbol._desc;        
    }
}
