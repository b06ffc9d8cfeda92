using InsightConnect.DataServices.Parsers.Base;
using InsightConnect.Models.PageParsers.QX.Pset;

namespace InsightConnect.DataServices.Parsers.QX.Pset;

/// <summary>
/// The common setting page, the first page of a pset.
/// </summary>
public class CommonSettingParser : QxPageParser<CommonSetting>;
