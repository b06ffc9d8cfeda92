using InsightConnect.Common.Enums;

namespace InsightConnect.DataServices.Converters;

public static class ToolValueConverter
{
	public static float GetToolSpeedInRpm(uint toolMaxMotorSpeed, float ascValue, byte numberOfPoles)
	{
		// Formula provided by developer:
		// (Max speed in RPM supported by the Tool) * ASCvalue * (Number of poles)/(2*60)
		return toolMaxMotorSpeed * ascValue * numberOfPoles * (1f / (2 * 60));
	}

	public static uint SpeedPercentToRpm(int speedInPercent, float? maxMotorSpeed)
	{
		if (!maxMotorSpeed.HasValue)
		{
			return 0U;
		}

		// Casting to uint truncates the fraction, and a negative percent gives no meaningful
		// result.
		return (uint)(speedInPercent * maxMotorSpeed.Value / 100f);
	}

	public static uint SpeedInPercent(int value, uint? maxMotorSpeed)
	{
		if (maxMotorSpeed is null or 0U)
		{
			return 0U;
		}

		// The product is computed in int before dividing, so value must stay below about 21.4
		// million; a result above 100 is not clamped.
		return (uint)((value * 100) / maxMotorSpeed);
	}

	/// <summary>
	/// Convert the value to percentage value. Values are in float
	/// </summary>
	/// <param name="value">Raw decimal value to be expressed in %</param>
	/// <returns>Corresponding % value</returns>
	public static float ConvertToPercent(float value)
	{
		return value * 100;
	}

	/// <summary>
	/// Convert to raw value from percent value. Values are in float
	/// </summary>
	/// <param name="value">Value to be converted to 100% raw value</param>
	/// <returns>RAW value</returns>
	public static float ConvertFromPercent(float value)
	{
		return value / 100;
	}

	public static double GetValueInPercent(float value, int percent)
	{
		return NormaliseValue.RoundOff(value * percent / 100f, 2);
	}

	/// <summary>
	/// Returns the start page of toolset/pset for the given value in the axonControl device
	/// </summary>
	public static int GetPsetStartPage(int pset)
	{
		int startPage = 0;

		if (pset < 10)
		{
			startPage = ((pset) * 10) + 100;
		}
		else if (pset >= 10 && pset < 32)
		{
			// Psets 10 to 31 are moved up by 2000 pages: pset 10 starts at 2200.
			startPage = ((pset) * 10) + 100 + 2000;
		}
		else
		{
			// From pset 32 on, one extra slot of 10 pages is skipped: pset 32 starts at 2430, not
			// 2420.
			startPage = ((pset + 1) * 10) + 100 + 2000;
		}


		return startPage;
	}

	public static byte GetConfigIdFromStartPage(int startPage)
	{
		int pset = 0;

		if (startPage >= 2100 && startPage <= 2410)
		{
			pset = (startPage - 100 - 2000) / 10;
		}
		else if (startPage > 2410)
		{
			// Pages above 2410 belong to psets 32 and up, which skip one slot of 10 pages, so the
			// extra slot is taken back off: 2430 gives pset 32, returned as 33.
			pset = ((startPage - 100 - 2000) / 10) - 1;
			return (byte)(pset + 1);
		}
		else if (startPage < 200)
		{
			pset = (startPage - 100) / 10;
		}

		return (byte)(pset + 1);
	}
}
