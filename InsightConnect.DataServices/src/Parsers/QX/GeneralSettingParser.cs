using InsightConnect.DataServices.Parsers.Base;
using InsightConnect.Models.PageParsers.QX;

namespace InsightConnect.DataServices.Parsers.QX;

/// <summary>
/// The general setting page, at the flash memory's GeneralSettingStartPage.
/// </summary>
public class GeneralSettingParser : QxPageParser<GeneralSetting>;
