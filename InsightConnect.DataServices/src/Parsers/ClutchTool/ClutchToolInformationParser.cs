using InsightConnect.Common.Enums;
using InsightConnect.DataServices.Parsers.Revolution;
using InsightConnect.Models.PageParsers.ClutchTool;

namespace InsightConnect.DataServices.Parsers.ClutchTool;

/// <summary>
/// The fixed identity and limits of a clutch tool. Read-only: the set packet of a model is the reply the tool sends.
/// </summary>
public class ClutchToolInformationParser() : BaseRtsParser<ClutchToolInformation>(MessageId.ToolInfo);
