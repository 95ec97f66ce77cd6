/*
 * Each call reaches the engine's console before any listener, so a listener that throws cannot
 * keep the line from the console; the format helpers build their text and go through Log or
 * LogError, and only LogException passes a real stack trace.
 */
using System;
using UnityEngine;

namespace FC
{
	/// <summary>
	/// The game's logger: writes through the engine's Debug and hands every line to
	/// _handleLogCallback (message, stack trace, type), which Brain and ConsoleLog listen to.
	/// </summary>
	public static class Debug
	{
		public static event Action<string, string, LogType> _handleLogCallback;

		public static void Log(object message)
		{
			UnityEngine.Debug.Log(message);
			Handle(message, LogType.Log);
		}

		public static void LogFormat(string format, params object[] args)
		{
			Log(string.Format(format, args));
		}

		public static void LogWarning(object message)
		{
			UnityEngine.Debug.LogWarning(message);
			Handle(message, LogType.Warning);
		}

		public static void LogError(object message)
		{
			UnityEngine.Debug.LogError(message);
			Handle(message, LogType.Error);
		}

		public static void LogErrorFormat(string format, params object[] args)
		{
			LogError(string.Format(format, args));
		}

		public static void LogException(Exception exception)
		{
			UnityEngine.Debug.LogException(exception);
			if (_handleLogCallback != null)
			{
				// StackTrace is null for an exception that was never thrown, so an empty string is
				// passed instead.
				_handleLogCallback(exception.ToString(), exception.StackTrace ?? string.Empty, LogType.Exception);
			}
		}

		private static void Handle(object message, LogType type)
		{
			if (_handleLogCallback != null)
			{
				// A null message reaches listeners as "Null", never as null.
				_handleLogCallback(message == null ? "Null" : message.ToString(), string.Empty, type);
			}
		}
	}
}
