using InsightConnect.DataServices.Parsers.Base;
using InsightConnect.Models.PageParsers.QX;

namespace InsightConnect.DataServices.Parsers.QX;

/// <summary>
/// The current status page (page 0).
/// </summary>
public class CurrentStatusParser : QxPageParser<CurrentStatus>;
