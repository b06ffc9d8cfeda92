using InsightConnect.Common.Enums;
using InsightConnect.Models.PageParsers.Revolution;

namespace InsightConnect.DataServices.Parsers.Revolution;

/// <summary>
/// The fixed identity of an RTS tool. Read-only: the set packet of a model is the reply the tool sends.
/// </summary>
public class ToolInfoParser() : BaseRtsParser<ToolInformation>(MessageId.ToolInfo);
