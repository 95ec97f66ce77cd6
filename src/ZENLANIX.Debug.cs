using System;

namespace ZENLANIX
{
	/// <summary>
	/// Second name for the game's logger, used by the promo, tracking and Facebook files; every
	/// call goes to FC.Debug.
	/// </summary>
	public static class Debug
	{
		public static void Log(object message)
		{
			FC.Debug.Log(message);
		}

		public static void LogFormat(string format, params object[] args)
		{
			FC.Debug.LogFormat(format, args);
		}

		public static void LogWarning(object message)
		{
			FC.Debug.LogWarning(message);
		}

		public static void LogError(object message)
		{
			FC.Debug.LogError(message);
		}

		public static void LogErrorFormat(string format, params object[] args)
		{
			FC.Debug.LogErrorFormat(format, args);
		}

		public static void LogException(Exception exception)
		{
			FC.Debug.LogException(exception);
		}
	}
}
