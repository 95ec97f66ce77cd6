/*
 * Passes each animation event name to whatever single delegate is assigned to OnEventReceived.
 */
using System;
using UnityEngine;

public class AnimationEventsListener : MonoBehaviour
{
	public Action<string> OnEventReceived;

	public void RegisterEvent(string name)
	{
		if (OnEventReceived != null) OnEventReceived(name);
	}
}
