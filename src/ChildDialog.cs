/*
 * Base for panels hosted inside a FullScreenWindow, with a default height of 250 and button
 * toggling that subclasses can override.
 */
using UnityEngine;

public class ChildDialog : MonoBehaviour
{
	public FullScreenWindow _parent;
	public virtual float GetHeight()
	{
		return 250;
	}

	public virtual void SetButtonStatus(bool status)
	{
		foreach (tk2dButton child in GetComponentsInChildren<tk2dButton>(false))
		{
			child.enabled = status;
		}
	}
}
