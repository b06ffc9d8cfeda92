using InsightConnect.Common.Enums;
using InsightConnect.Common.Enums.Wifi;

namespace InsightConnect.DataServices.Helpers;

public class WifiHelper
{
	private static readonly int[] TwoFourGhzChannels = [1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13];

	private static readonly int[] FiveGhzChannels =
		[36, 40, 44, 48, 52, 56, 60, 64, 100, 104, 108, 112, 116, 120, 124, 128, 132, 136, 140, 144, 149, 153, 157, 161, 165];

	/// <summary>
	/// The channels a tool can be limited to in a band; dual band offers both lists. Only QX tools
	/// have a channel list, so other families get none.
	/// </summary>
	public IEnumerable<int> GetWifiChannels(ToolFamily family, BandType band = BandType.Two_Four_Ghz)
	{
		if (family != ToolFamily.QX)
			return [];

		return band switch
		{
			BandType.Two_Four_Ghz => TwoFourGhzChannels,
			BandType.Five_Ghz => FiveGhzChannels,
			BandType.Dual => TwoFourGhzChannels.Concat(FiveGhzChannels),
			_ => []
		};
	}
}
