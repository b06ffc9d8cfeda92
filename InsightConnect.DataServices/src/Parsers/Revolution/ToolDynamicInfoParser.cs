using InsightConnect.Common.Enums;
using InsightConnect.Models.PageParsers.Revolution;

namespace InsightConnect.DataServices.Parsers.Revolution;

/// <summary>
/// The live state of an RTS tool (firmware version, cycle counts, active pset, cycle log reference).
/// </summary>
public class ToolDynamicInfoParser() : BaseRtsParser<ToolDynamicInfo>(MessageId.ToolDynamicInfo);
