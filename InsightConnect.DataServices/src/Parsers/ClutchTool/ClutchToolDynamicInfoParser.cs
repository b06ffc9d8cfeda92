using InsightConnect.Common.Enums;
using InsightConnect.DataServices.Parsers.Revolution;
using InsightConnect.Models.PageParsers.ClutchTool;

namespace InsightConnect.DataServices.Parsers.ClutchTool;

/// <summary>
/// The live state of a clutch tool (firmware version, cycle counts).
/// </summary>
public class ClutchToolDynamicInfoParser() : BaseRtsParser<ClutchToolDynamicInfo>(MessageId.ToolDynamicInfo);
