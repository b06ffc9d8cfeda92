namespace InsightConnect.DataServices.Converters;

public static class NormaliseValue
{
	/// <summary>
	/// Rounds to the given number of decimals, halves away from zero: 2.345 gives 2.35, not the
	/// banker's 2.34. NaN and infinity come back unchanged.
	/// </summary>
	public static double RoundOff(this double value, int digits)
	{
		return Math.Round(value, digits, MidpointRounding.AwayFromZero);
	}
}
