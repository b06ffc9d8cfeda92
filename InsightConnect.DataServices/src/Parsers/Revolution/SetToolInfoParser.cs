using InsightConnect.Common.Enums;
using InsightConnect.Models.PageParsers.Revolution;

namespace InsightConnect.DataServices.Parsers.Revolution;

/// <summary>
/// Writes one tool information field (<c>SetToolInfo</c>); the reply is a set response.
/// </summary>
public class SetToolInfoParser() : BaseRtsCommandParser<BaseRtsSetResponse>(MessageId.SetToolInfo);
