using InsightConnect.Common.Enums;
using InsightConnect.Models.Interfaces.ToolPage;
using InsightConnect.Models.PageParsers.Revolution;

namespace InsightConnect.DataServices.Parsers.Revolution;

/// <summary>
/// A command to the MC of the tool family given, with its 32-bit argument.
/// </summary>
public class McCommandParser(ToolFamily toolFamily) : BaseRtsCommandParser<McCommand>(MessageId.McCommand)
{
    public override object GetMessageIdentifier(IToolPage page, bool isSetPack) => $"{toolFamily} {base.GetMessageIdentifier(page, isSetPack)}";
}
