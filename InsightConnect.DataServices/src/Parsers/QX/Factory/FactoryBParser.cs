using InsightConnect.DataServices.Parsers.Base;
using InsightConnect.Models.PageParsers.QX.Factory;

namespace InsightConnect.DataServices.Parsers.QX.Factory;

/// <summary>
/// Factory page B, the page after factory page A.
/// </summary>
public class FactoryBParser : QxPageParser<FactoryB>;
