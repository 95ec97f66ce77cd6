using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the most recent log lines for the in-game console (the options screen replays them);
/// fed by FC.Debug while this component lives.
/// </summary>
public class ConsoleLog : MonoBehaviour
{
	private const int MAX_LINES = 200;

	public static ConsoleLog instance;

	public List<string> _logs = new List<string>();

	void Awake()
	{
		instance = this;
		FC.Debug._handleLogCallback += OnLog;
	}

	void OnDestroy()
	{
		FC.Debug._handleLogCallback -= OnLog;
		if (instance == this)
		{
			instance = null;
		}
	}

	private void OnLog(string message, string stackTrace, LogType type)
	{
		_logs.Add(type == LogType.Log ? message : string.Format("[{0}] {1}", type, message));
		if (_logs.Count > MAX_LINES)
		{
			_logs.RemoveRange(0, _logs.Count - MAX_LINES);
		}
	}

	public void Clear()
	{
		_logs.Clear();
	}
}
