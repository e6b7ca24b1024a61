namespace SystemUtilities
{
	/// <summary>
	/// The level written with each log line.
	/// </summary>
	public enum LogLevel
	{
		LOW,
		NORMAL,
		HIGH,
		MAX,
		DEBUG,
		INFO,
		WARNING,
		ERROR,
		LL_INFO,
		LL_FATAL
	}
}
