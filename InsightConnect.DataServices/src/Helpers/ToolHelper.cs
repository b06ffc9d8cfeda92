using InsightConnect.Common.Enums;
using InsightConnect.Models.UiModels;

namespace InsightConnect.DataServices.Helpers;

public static class ToolHelper
{
	/// <summary>
	/// An RTS model number is the type, the rated torque in tenths of Nm and a variant, as in
	/// "RHTC0240CR5A0"; its first six characters name the tool type. The four types, in order,
	/// are the torque classes the torque estimator knows as tools 1 to 4 (up to 25, 60, 140 and
	/// 225 Nm).
	/// </summary>
	private static readonly string[] RtsToolModels = ["RHTC0240CR5A0", "RHTC0600CR5A0", "RHTC1400CR5A0", "RHTC2250CR5A0"];

	private const int ToolTypeLength = 6;

	/// <summary>
	/// Full model numbers, ids from 1; only RTS tools are assembled in the app.
	/// </summary>
	public static IEnumerable<TitleId> GetToolModels(ToolFamily toolFamily)
	{
		return GetTitleIds(toolFamily, model => model);
	}

	/// <summary>
	/// Six-character model types, ids 1 to 4.
	/// </summary>
	public static IEnumerable<TitleId> GetToolTypes(ToolFamily toolFamily)
	{
		return GetTitleIds(toolFamily, model => model[..ToolTypeLength]);
	}

	private static IEnumerable<TitleId> GetTitleIds(ToolFamily toolFamily, Func<string, string> getTitle)
	{
		return toolFamily == ToolFamily.Revolution
			? RtsToolModels.Select((model, index) => new TitleId { Id = index + 1, Title = getTitle(model) }).ToList()
			: [];
	}
}
