using System.Reflection;
using InsightConnect.Common.Enums;
using InsightConnect.Models.Interfaces.ToolPage;
using InsightConnect.Models.PageParsers.Revolution;

namespace InsightConnect.DataServices.Parsers.Revolution;

/// <summary>
/// A firmware or certificate image action (start, validate) sent as <paramref name="actionMessageId"/>;
/// <see cref="FirmwareAction.ImageBytesLength"/> is sent only when <paramref name="isBytesPassed"/>.
/// </summary>
public class FirmwareActionParser(MessageId actionMessageId, bool isBytesPassed) : BaseRtsCommandParser<FirmwareAction>(actionMessageId)
{
    protected override bool IsField(PropertyInfo property, IToolPage model) =>
        isBytesPassed || property.Name != nameof(FirmwareAction.ImageBytesLength);
}
