/*
 * Swaps special symbols for weighted random picks. Each data line holds a source symbol, a target
 * symbol and a weight, separated by tabs. Targets are gathered into one shuffle bag per source.
 * Before each final board is generated, one target is drawn per source, and each
 * OnReelSpecialSymbol call rewrites its value to the current draw for that source.
 */
using System;
using System.Collections.Generic;
using FC;
using URandom;
using UnityEngine;

public class CustomSymbolReplacement : CustomMechanics
{
	public TextAsset _SymbolReplacementData;
	public SymbolValue _defaultReplacement;
	
	// Replacement Data
	Dictionary<SymbolValue, SymbolValue> _overrideSymbols;
	Dictionary<SymbolValue, URandom.ShuffleBagCollection<SymbolValue>> _shuffleBags;

	// Core
	protected override void Init()
	{
		this.InitData(this._SymbolReplacementData.text);
	
		this._model.OnBeforeFinalBoardGeneration	+= this.ModelOnBoardGeneration;
		this._model.OnReelSpecialSymbol				+= this.OnReelSpecialSymbol;
	}

    public override void Unload()
    {
        this._model.OnBeforeFinalBoardGeneration -= this.ModelOnBoardGeneration;
        this._model.OnReelSpecialSymbol -= this.OnReelSpecialSymbol;
    }

	private void OnReelSpecialSymbol(ref SymbolValue value)
	{
		value = this.GetReplacement(value);
	}

	private void ModelOnBoardGeneration()
	{
		this.GenerateNewMysts();
	}

	//	Public Functions
	public void InitData(string data)
	{
		this._overrideSymbols = new Dictionary<SymbolValue, SymbolValue>();
		this._shuffleBags = new Dictionary<SymbolValue, ShuffleBagCollection<SymbolValue>>();

		// Blank lines and lines with fewer than 3 fields are skipped. The weight goes through
		// int.Parse, which throws on non-numeric text.
		string[] lines = data.Split(HelperMethods.SPLIT_NEWLINES, StringSplitOptions.RemoveEmptyEntries);
		for (int i = 0; i < lines.Length; i += 1)
		{
			string[] splits = lines[i].Split(HelperMethods.SPLIT_TAB, StringSplitOptions.RemoveEmptyEntries);
			if (splits.Length < 3)
			{
				continue;
			}
			
			SymbolValue leftSymbol = SlotMachineSpinResolverModel.StringToSymbolValue(splits[0]);
			SymbolValue rightSymbol = SlotMachineSpinResolverModel.StringToSymbolValue(splits[1]);
			int weight = int.Parse(splits[2]);
			
			if (!this._shuffleBags.ContainsKey(leftSymbol))
			{
				this._shuffleBags.Add(leftSymbol, new ShuffleBagCollection<SymbolValue>(Brain.instance._rnd._rand));
				// Until the first draw, a source maps to SymbolValue.None.
				this._overrideSymbols.Add(leftSymbol, SymbolValue.None);
			}
			this._shuffleBags[leftSymbol].Add(rightSymbol, weight);	
		}
	}

	public void GenerateNewMysts()
	{
		foreach (KeyValuePair<SymbolValue, ShuffleBagCollection<SymbolValue>> entry in this._shuffleBags)
		{
			SymbolValue value = entry.Value.Next();
			
			this._overrideSymbols[entry.Key] = value;
		}

		foreach (KeyValuePair<SymbolValue, ShuffleBagCollection<SymbolValue>> entry in this._shuffleBags)
		{
			// One hop of chaining: if A drew B and B is itself a source, A takes B's current draw.
			// Entries rewritten earlier in this loop are read in their rewritten form, so results
			// can depend on dictionary enumeration order.
			if (this._overrideSymbols.ContainsKey(this._overrideSymbols[entry.Key]))
			{
				this._overrideSymbols[entry.Key] = this._overrideSymbols[this._overrideSymbols[entry.Key]];
			}
		}
	}

	private SymbolValue GetReplacement(SymbolValue old)
	{
		if (this._overrideSymbols.ContainsKey(old))
		{
			return this._overrideSymbols[old];
		}
		else
		{
			// Symbols with no data line are logged and returned unchanged.
			FC.Debug.LogError("CustomSymbolReplacement.GetReplacement: No Replacement found for " + old);
			return old;
		}
	}
}
