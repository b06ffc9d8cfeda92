/*
 * Converts torque values between newton-metres and the other TorqueUnit values, and looks up a
 * localized label for each unit. GetConvertedValue scales from Nm and rounds, and GetRootValue
 * divides by the same factors to return to Nm.
 */
using InsightConnect.Common.Enums;
using InsightConnect.Interfaces.Services;

namespace InsightConnect.DataServices.Converters;

public static class TorqueUnitConverter
{
	public static double GetConvertedValue(float value, TorqueUnit selectedTorqueUnit)
	{
		// Any unit outside the four cases gives 0. Example: 2 Nm in Ft_lbs is 1.47512, returned as
		// 1.48 after rounding to two places.
		double convertedValue = selectedTorqueUnit switch
		{
			TorqueUnit.Nm => value,
			TorqueUnit.In_lbs => value * 8.85075f,
			TorqueUnit.Ft_lbs => value * 0.73756f,
			TorqueUnit.d_Nm => value * 10,
			_ => 0,
		};

		return NormaliseValue.RoundOff(convertedValue, 2);
	}

	/// <summary>
	/// This reverses GetConvertedValue back to Nm, but without rounding, so a round trip can drift
	/// by the two-decimal rounding.
	/// </summary>
	public static float GetRootValue(float value, TorqueUnit selectedTorqueUnit)
	{
		// As in GetConvertedValue, an unlisted unit gives 0 rather than the input.
		return selectedTorqueUnit switch
		{
			TorqueUnit.Nm => value,
			TorqueUnit.In_lbs => value / 8.85075f,
			TorqueUnit.Ft_lbs => value / 0.73756f,
			TorqueUnit.d_Nm => value / 10,
			_ => 0,
		};
	}

	public static string GetDisplayUnit(TorqueUnit unit, ILocalizationService localizationService)
	{
		// Unlisted units fall back to the "Common_Unkown" key, spelled as the resource expects.
		return unit switch
		{
			TorqueUnit.Nm => localizationService.GetValue("Common_TorqueUnit_Nm"),
			TorqueUnit.In_lbs => localizationService.GetValue("Common_TorqueUnit_In_lbs"),
			TorqueUnit.Ft_lbs => localizationService.GetValue("Common_TorqueUnit_Ft_lbs"),
			TorqueUnit.d_Nm => localizationService.GetValue("Common_TorqueUnit_d_Nm"),
			_ => localizationService.GetValue("Common_Unkown"),
		};
	}
}
