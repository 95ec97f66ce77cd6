/*
 * Parses text assets of bet amount ranges at startup, one payline count per asset. It then hands
 * all the resulting entries, asset by asset, to BetAmountManager, which replaces its table with
 * them.
 */
using UnityEngine;
using CommonFramework;
using System.Collections.Generic;

public class BetAmountsDataProvider : MonoBehaviour {

	[System.Serializable]
	public class BetAmountsConfig
	{
		public TextAsset _data;
		public float _numPaylines;
		public List<BetAmount> _betAmounts;
	}

	public BetAmountsConfig[] _configs;

	void Awake()
	{
		ParseConfigs();
		var list = new List<BetAmount>();
		foreach(var config in _configs)
		{
			list.AddRange(config._betAmounts);
		}
		// The list keeps the config order, and lookups take the first covering range, so an
		// earlier asset wins where ranges overlap.
		BetAmountManager.UpdateData(list.ToArray());
	}

	void ParseConfigs()
	{
		float startTime = Time.realtimeSinceStartup;
		foreach(var config in _configs)
		{
			config._betAmounts = new List<BetAmount>();
			
			var configLines = config._data.text.Split(new string[]{"\r\n","\n"},System.StringSplitOptions.RemoveEmptyEntries);
			foreach(var line in configLines)
			{
				// Blank lines were already dropped by the split; lines starting with # or / are
				// skipped here.
				if (line[0]=='#' || line[0]=='/')
					continue;
				
				// The expected form is "min-max:v1,v2,..." or "level:v1,...". For example,
				// "21-40:1000,1500" gives levels 21 to 40 with amounts 1000 and 1500.
				var splitLine = line.Split(new string[]{":"},System.StringSplitOptions.RemoveEmptyEntries);
				if (splitLine.Length!=2)
				{
					Debug.LogError("Bad bet amounts input: "+line);
					continue;
				}
				var betAmountValueList = splitLine[1].Split(new string[]{","},System.StringSplitOptions.RemoveEmptyEntries);
				int min;
				int max;
				if (splitLine[0].Contains("-"))
				{
					var minMaxSplit = splitLine[0].Split(new string[]{"-"},System.StringSplitOptions.RemoveEmptyEntries);
					min = int.Parse(minMaxSplit[0]);
					max = int.Parse(minMaxSplit[1]);
				}else
				{
					min = int.Parse(splitLine[0]);
					max = min;
				}
				
				var betAmountArray = new double[betAmountValueList.Length];
				for(int i=0; i<betAmountValueList.Length; i++)
				{
					string strVal = betAmountValueList[i];
					double dVal=double.Parse(strVal, System.Globalization.CultureInfo.InvariantCulture);
					betAmountArray[i]=dVal;
				}
				
				// A zero level or an empty amount list rejects the line. Non-numeric text throws
				// from the parse calls instead.
				if (max!=0 && min!=0 && betAmountArray.Length>0)
				{
					BetAmount betAmount = new BetAmount(min,max, betAmountArray, config._numPaylines);
					config._betAmounts.Add(betAmount);
				}else
				{
					Debug.LogError("Bad input: "+ line);
				}
			}
		}
		Debug.Log("processed bet amounts "+_configs.Length +" in "+ (Time.realtimeSinceStartup-startTime) +" seconds."); 
	}
}
