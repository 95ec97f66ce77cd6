/*
 * Holds an inspector-assigned array of slot machine lobby configs, with no behavior.
 */
using UnityEngine;


public class UnusedThemes : MonoBehaviour
{
	public SlotMachineLobbyConfig[] _themes;
}
