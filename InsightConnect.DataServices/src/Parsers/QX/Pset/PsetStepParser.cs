using InsightConnect.DataServices.Parsers.Base;
using InsightConnect.Models.PageParsers.QX.Pset;

namespace InsightConnect.DataServices.Parsers.QX.Pset;

/// <summary>
/// A step page of a pset; the reverse step has the same layout.
/// </summary>
public class PsetStepParser : QxPageParser<PsetStep>;
