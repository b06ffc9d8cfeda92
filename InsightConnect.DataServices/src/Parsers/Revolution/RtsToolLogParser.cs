using InsightConnect.Common.Enums;
using InsightConnect.Common.Extensions;
using InsightConnect.Models.PageParsers.Revolution;

namespace InsightConnect.DataServices.Parsers.Revolution;

/// <summary>
/// One entry of the RTS fault log; the get carries the log number.
/// </summary>
public class RtsToolLogParser() : BaseRtsParser<RtsToolLog>(MessageId.GetToolLog)
{
    protected override byte[] GetSelector(RtsToolLog page) => page.LogNumber.GetBytes();
}
