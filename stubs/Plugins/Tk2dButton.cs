// Stand-in for 2D Toolkit's tk2dButton, headless: there is no touch input, so the host presses a
// button with SimulateClick(), which raises the events the game subscribes to and sends the
// button's message to its target object, as a tap released over the button does.
using UnityEngine;

public class tk2dButton : MonoBehaviour
{
	public delegate void ButtonHandlerDelegate(tk2dButton source);

	public event ButtonHandlerDelegate ButtonDownEvent;
	public event ButtonHandlerDelegate ButtonUpEvent;
	/// <summary>Raised each frame a press is held (reel drags); a simulated click holds no press, so never here.</summary>
	public event ButtonHandlerDelegate ButtonAutoFireEvent;

	/// <summary>The camera the button is seen through.</summary>
	public Camera viewCamera;
	/// <summary>The object that gets messageName when the button is clicked.</summary>
	public GameObject targetObject;
	public string messageName = string.Empty;
	/// <summary>The touch driving the current press (its deltaPosition is the drag of the last frame).</summary>
	public Touch _touch;

	/// <summary>The sprite shown in every state (up, down, pressed).</summary>
	public int _shownSpriteId;
	public string _shownSpriteName;

	public void UpdateSpriteIds(int spriteId, string spriteName)
	{
		_shownSpriteId = spriteId;
		_shownSpriteName = spriteName;
	}

	/// <summary>
	/// Presses and releases the button, as a tap does: ButtonDownEvent, ButtonUpEvent, then
	/// messageName sent to targetObject. A disabled button or inactive object ignores it.
	/// </summary>
	public void SimulateClick()
	{
		if (!enabled || !gameObject.activeInHierarchy)
			return;
		if (ButtonDownEvent != null)
			ButtonDownEvent(this);
		if (ButtonUpEvent != null)
			ButtonUpEvent(this);
		if (targetObject != null && !string.IsNullOrEmpty(messageName))
			targetObject.SendMessage(messageName);
	}
}
