namespace InsightConnect.DataServices.Converters;

public static class TimeConverter
{
	private const double MillisecondsPerSecond = 1000;

	public static double ConvertMillisecondToSeconds(double milliseconds)
	{
		return milliseconds / MillisecondsPerSecond;
	}

	/// <summary>
	/// Rounded to whole milliseconds, so the callers' cast to uint or ushort does not truncate
	/// 4.35 s (4349.999… in double) to 4349 ms.
	/// </summary>
	public static double ConvertSecondsToMillisecond(double seconds)
	{
		return Math.Round(seconds * MillisecondsPerSecond);
	}
}
