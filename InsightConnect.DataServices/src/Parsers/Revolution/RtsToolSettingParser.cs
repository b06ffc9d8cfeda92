using InsightConnect.Common.Enums;
using InsightConnect.Models.PageParsers.Revolution;

namespace InsightConnect.DataServices.Parsers.Revolution;

/// <summary>
/// The tool-wide settings of an RTS tool; the get carries no selector.
/// </summary>
public class RtsToolSettingParser() : BaseRtsParser<RtsToolSetting>(MessageId.GetToolSettings, MessageId.SetToolSettings);
