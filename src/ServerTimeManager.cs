using System;

/// <summary>
/// The time the game's timers use: the server's clock once a server answer has given it (kept as
/// an offset from the device clock), otherwise the device's own clock.
/// </summary>
public class ServerTimeManager
{
	public static ServerTimeManager instance;

	public bool _hasServerTime;

	private TimeSpan _offset = TimeSpan.Zero;

	public ServerTimeManager()
	{
		instance = this;
	}

	/// <summary>
	/// Records the server's current UTC time.
	/// </summary>
	public void SetServerTimeUtc(DateTime serverUtcNow)
	{
		_offset = serverUtcNow.ToUniversalTime() - DateTime.UtcNow;
		_hasServerTime = true;
	}

	public DateTime GetServerTimeUtcNow(bool warnIfUnknown = true)
	{
		if (!_hasServerTime && warnIfUnknown)
		{
			FC.Debug.LogWarning("ServerTimeManager: no server time yet, using the device clock.");
		}
		return DateTime.UtcNow + _offset;
	}

	public DateTime GetServerTimeLocal(bool warnIfUnknown = true)
	{
		return GetServerTimeUtcNow(warnIfUnknown).ToLocalTime();
	}
}
