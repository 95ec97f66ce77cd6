/*
 * Relays a click to the OnClick subscribers, passing this button; with none, nothing happens.
 */
using UnityEngine;

public class MiniGameSelectorButton : MonoBehaviour
{
    public System.Action<MiniGameSelectorButton> OnClick;

    public string _gameName;

	public void OnClickEvent()
    {
        if(OnClick != null)
        {
            OnClick(this);
        }
    }
}
