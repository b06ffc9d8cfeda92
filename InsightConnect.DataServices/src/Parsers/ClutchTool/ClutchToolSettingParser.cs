using InsightConnect.Common.Enums;
using InsightConnect.DataServices.Parsers.Revolution;
using InsightConnect.Models.PageParsers.ClutchTool;

namespace InsightConnect.DataServices.Parsers.ClutchTool;

/// <summary>
/// The output settings of a clutch tool; the get carries no selector.
/// </summary>
public class ClutchToolSettingParser() : BaseRtsParser<ClutchToolSetting>(MessageId.GetToolSettings, MessageId.SetToolSettings);
