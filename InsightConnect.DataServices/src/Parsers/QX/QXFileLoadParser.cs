using InsightConnect.Common.Constants;
using InsightConnect.Common.Enums;
using InsightConnect.Common.Extensions;
using InsightConnect.DataServices.Parsers.Base;
using InsightConnect.Models.Interfaces.ToolPage;
using InsightConnect.Models.PageParsers.QX;

namespace InsightConnect.DataServices.Parsers.QX;

/// <summary>
/// Writes one page of a file. Firmware images and certificates go to flash pages; Wi-Fi 6 raw chunks (1024 bytes)
/// and licence pages are numbered from 0 on their own, so they use the extended page ids.
/// </summary>
public class QXFileLoadParser(QxLoadFileType fileType) : QxPageParser<QXFileLoad>
{
    public override object Parse(byte[] response, bool isSetPack)
    {
        var fileLoad = (QXFileLoad)base.Parse(response, isSetPack);
        fileLoad.Data = response.Length > ToolConstants.ResponseParseStartIndex ? response[ToolConstants.ResponseParseStartIndex..^1] : [];
        return fileLoad;
    }

    protected override MessageId GetRequestId(bool isSetPack) =>
        fileType is not (QxLoadFileType.FirmwareUpdate_Wifi6 or QxLoadFileType.OpenProtocolLicense) ? base.GetRequestId(isSetPack)
        : isSetPack ? MessageId.SetExtendedPage : MessageId.GetExtendedPage;

    protected override byte[] GetRequestBody(IToolPage page, bool isSetPack)
    {
        var fileLoad = (QXFileLoad)page;
        if (!isSetPack)
            return base.GetRequestBody(page, isSetPack);

        var data = fileLoad.Data ?? [];
        var body = new byte[2 + Math.Max(data.Length, ToolConstants.PageDataSize)];
        body.SetValueToResponse(fileLoad.PageId, (0, 2), 0);
        data.CopyTo(body, 2);
        return body;
    }
}
