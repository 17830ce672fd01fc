using System;

/// <summary>
/// The server's clock: the local UTC clock plus the offset taken from the last GetServerTime reply.
/// </summary>
public class ServerTime
{
	private static ServerTime _instance;
	public static ServerTime Instance
	{
		get { return _instance = _instance ?? new ServerTime(); }
	}

	/// <summary>Server time minus local time.</summary>
	public TimeSpan offset = TimeSpan.Zero;

	public DateTime Now()
	{
		return DateTime.UtcNow.Add(offset);
	}

	/// <summary>Takes the server's time, in milliseconds since 1970 UTC, as now.</summary>
	public void Sync(double serverTimestampMs)
	{
		offset = GameHelper.ParseDateTime(serverTimestampMs).Subtract(DateTime.UtcNow);
	}
}
