using InsightConnect.Common.Enums;
using InsightConnect.Common.Extensions;
using InsightConnect.Models.PageParsers.Revolution;

namespace InsightConnect.DataServices.Parsers.Revolution;

/// <summary>
/// An RTS pset; the get carries the pset number.
/// </summary>
public class RtsPsetParser() : BaseRtsParser<RtsPset>(MessageId.GetPset, MessageId.SetPset)
{
    protected override byte[] GetSelector(RtsPset page) => page.PsetNumber.GetBytes();
}
