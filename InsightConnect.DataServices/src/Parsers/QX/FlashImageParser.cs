using System.Reflection;
using InsightConnect.DataServices.Parsers.Base;
using InsightConnect.Models.PageParsers.QX;

namespace InsightConnect.DataServices.Parsers.QX;

/// <summary>
/// The flash image header page: image id at 0, 16 version bytes, page count at 20 and checksum at 22,
/// as the firmware upload writes it.
/// </summary>
public class FlashImageParser : QxPageParser<FlashImage>
{
    protected override int GetWidth(PropertyInfo property) =>
        property.Name == nameof(FlashImage.FirmwareVersion) ? 16 : base.GetWidth(property);
}
