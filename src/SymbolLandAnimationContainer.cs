/*
 * Hands its inspector-set list of land animation entries to the SymbolLandAnimation instance in
 * Awake, which requires that instance to exist already.
 */
using UnityEngine;
using System.Collections.Generic;

using FC;

public class SymbolLandAnimationContainer: MonoBehaviour
{
	public List<SymbolLandAnimation.AnimationEntry> _animations = new List<SymbolLandAnimation.AnimationEntry>();

	void Awake()
	{
		if (SymbolLandAnimation.instance != null)
		{
			// Called from Awake so the entries are in place before SymbolLandAnimation's OnLoad,
			// which would otherwise add its defaults.
			SymbolLandAnimation.instance.NewDataLoaded(_animations);
		}
		else
		{
			UnityEngine.Debug.LogError("SymbolLandAnimation not created.");
		}
    }
}
