using System.Reflection;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Extensions;
using InsightConnect.Models.Interfaces.ToolPage;
using InsightConnect.Models.PageParsers.Revolution;
using InsightConnect.Models.PageParsers.Wifi;

namespace InsightConnect.DataServices.Parsers.Revolution;

/// <summary>
/// One of the two Wi-Fi pages of an RTS tool; the get carries the page number. Page 2 holds the region,
/// the EAP identity and key and direct pairing; page 1 the rest of the setting, except the MAC address
/// (read from the tool information) and the channel and licence lists, which RTS tools do not keep.
/// </summary>
public class RtsWifiParser() : BaseRtsParser<RtsWifi>(MessageId.GetWifi, MessageId.SetWifi)
{
    private static readonly string[] SecondPageFields =
        [nameof(WiFiSetting.Region), nameof(WiFiSetting.UserIdentity), nameof(WiFiSetting.UserKey), nameof(WiFiSetting.DirectPairing)];

    private static readonly string[] UnsentFields =
        [nameof(WiFiSetting.MacAddress), nameof(WiFiSetting.Channels), nameof(WiFiSetting.ToolProtocolLicenses)];

    protected override byte[] GetSelector(RtsWifi page) => page.PageNumber.GetBytes();

    protected override bool IsField(PropertyInfo property, IToolPage model) =>
        property.DeclaringType != typeof(WiFiSetting)
        || !UnsentFields.Contains(property.Name) && SecondPageFields.Contains(property.Name) == (((RtsWifi)model).PageNumber == 2);
}
