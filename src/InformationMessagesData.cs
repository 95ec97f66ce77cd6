/*
 * Scene component that carries authored message templates and, on waking, hands them to the
 * InformationMessages singleton, which rebuilds its buckets with these ahead of the built-ins.
 * InformationMessage describes one template: its text, the events it listens to, how it is stored
 * and the condition that gates it.
 */
using UnityEngine;
using System.Collections.Generic;
using SpinResolver;
using System;

public class InformationMessagesData : MonoBehaviour
{
	public List<InformationMessage> _messages = new List<InformationMessage>(); 

	private void Awake()
	{
		// Needs InformationMessages to have woken first; otherwise it only logs and these messages
		// are never used.
		if (InformationMessages.instance != null)
		{
			InformationMessages.instance.NewDataLoaded(this);
		}
		else
		{
			Debug.LogError ("InformationMessages not created.");
		}
	}
}

[System.Serializable]
public class InformationMessage
{
	public string _text;

	public enum Condition
	{
		None,
		NotBettingMax,
		BettingMax,
		FinalFreeSpin,
		NumberOfFreeSpinsRemainingEqualTo,
		NumberOfFreeSpinsRemainingGreaterThan,
		NumberOfSymbolsEqualTo,
		NumberOfSymbolsLessThan,
		NumberOfSymbolsGreaterThan,
		WinInARowNoMultipliers,
		WinInARowWithMultipliers,
		WinAny,
		EndFreeSpins,
		PayoutGreaterThan,
		FreeSpinsWonGreaterThan,
		BonusGamePlaysGreaterThan,
		LevelUpPercentGreaterThan,
		LevelUpPercentLessThan,
		LevelUpPercentInRange,
		NumberOfSymbolsPerReelsEqualTo,
		NumberOfSymbolsPerReelsLessThan,
		NumberOfSymbolsPerReelsGreaterThan,
		NumberOfSymbolsPerReelsInRange,
	}
	public Condition _condition;
	
	/// <summary>
	/// _arg1 is the count, percentage or amount a condition compares against, _arg2 the symbol it
	/// concerns (0 meaning any symbol for payline checks), and _arg3 the exclusive upper bound for
	/// range conditions.
	/// </summary>
	public float _arg1;
	public SymbolValue _arg2;
	public float _arg3;

	[Flags]
	public enum ShowEvent
	{
		/// <summary>
		/// Each event is its own bit so one template can listen to several.
		/// </summary>
		OnLoad 			= 1 << 0,
		OnSpin 			= 1 << 1,
		OnStopAndWin	= 1 << 2,
		OnNoWin			= 1 << 3,
		OnWin			= 1 << 4,
		OnStopAndWinFS	= 1 << 5,
		OnNoWinFS		= 1 << 6,
		OnWinFS			= 1 << 7,
	}
	[EnumFlags]
	[SerializeField]
	public ShowEvent _showEvent = ShowEvent.OnLoad;
    /// <summary>
    /// Left at OnLoad it means none; any other value is ORed into _showEvent when the template is
    /// loaded.
    /// </summary>
    public ShowEvent _secondaryShowEvent = ShowEvent.OnLoad;

	public enum Storage
	{
		OrderedList,
		ShuffleBag,
	}
	public Storage _storage;

	/// <summary>
	/// Used only for ShuffleBag storage, as the draw weight.
	/// </summary>
	public int _weight = 1;

	public string _tag;

	public delegate bool CheckConditionDelegate(object arg);
	/// <summary>
	/// When set, overrides _condition and receives the same argument: a PaylineResult for payline
	/// events, otherwise null.
	/// </summary>
	public CheckConditionDelegate CheckCondition = null;
}
