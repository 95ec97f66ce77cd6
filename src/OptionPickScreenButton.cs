using UnityEngine;

/// <summary>
/// One choice on an OptionPickScreen: its id (the wild skin it selects) and the free spins
/// multiplier option it stands for. Tapping it (its tk2dButton) picks it.
/// </summary>
public class OptionPickScreenButton : MonoBehaviour
{
	public string _pickOptionId;
	public FreeSpinsWithMultipliers.Multipliers _multiplier;
}
