using System.Reflection;
using InsightConnect.DataServices.Parsers.Base;
using InsightConnect.Models.PageParsers.QX;

namespace InsightConnect.DataServices.Parsers.QX;

/// <summary>
/// The radio setting page: 8-byte radio MAC addresses and a 4-byte radio version.
/// </summary>
public class RadioSettingParser : QxPageParser<RadioSetting>
{
    protected override int GetWidth(PropertyInfo property) => property.Name switch
    {
        nameof(RadioSetting.MacAddress) or nameof(RadioSetting.RemoteMacAddress) => 8,
        nameof(RadioSetting.RadioVersion) => 4,
        _ => base.GetWidth(property)
    };
}
