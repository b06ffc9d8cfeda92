namespace InsightConnect.DataServices.Converters;

public static class StringConverter
{
	/// <summary>
	/// Two upper-case hex digits per byte, joined by the separator: { 0x0A, 0xFF } with ":" gives
	/// "0A:FF". Null bytes give null.
	/// </summary>
	public static string? GetHexString(this byte[] bytes, string separator)
	{
		return bytes is null ? null : string.Join(separator, bytes.Select(b => b.ToString("X2")));
	}

	/// <summary>
	/// Reads hex text without separators, e.g. "0AFF" gives { 0x0A, 0xFF }; null gives no bytes.
	/// Odd-length or non-hex text throws a FormatException.
	/// </summary>
	public static byte[] GetBytesFromHexString(string hex)
	{
		return Convert.FromHexString(hex ?? string.Empty);
	}

	/// <summary>
	/// The title followed by the share of current in max, e.g. ("Saving", 1, 3) gives "Saving 33%"
	/// and with 2 decimals "Saving 33.33%". A max of 0 or less gives 0%.
	/// </summary>
	public static string GetTitleWithPercentage(this string title, int current, int max, int decimals = 0)
	{
		var percentage = max > 0 ? NormaliseValue.RoundOff(current * 100d / max, decimals) : 0;
		return $"{title} {percentage}%";
	}

	/// <summary>
	/// "0x" and the upper-case hex digits, e.g. 262144 gives "0x40000".
	/// </summary>
	public static string GetHexStringFromValue(ulong value)
	{
		return $"0x{value:X}";
	}
}
