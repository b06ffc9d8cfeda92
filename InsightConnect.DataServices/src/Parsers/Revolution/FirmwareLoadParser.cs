using InsightConnect.Common.Enums;
using InsightConnect.Models.PageParsers.Revolution;

namespace InsightConnect.DataServices.Parsers.Revolution;

/// <summary>
/// One numbered page of a firmware or certificate image, sent as <paramref name="loadMessageId"/>.
/// </summary>
public class FirmwareLoadParser(MessageId loadMessageId) : BaseRtsCommandParser<FirmwareLoad>(loadMessageId);
