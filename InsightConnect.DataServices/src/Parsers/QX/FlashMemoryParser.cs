using InsightConnect.DataServices.Parsers.Base;
using InsightConnect.Models.PageParsers.QX;

namespace InsightConnect.DataServices.Parsers.QX;

/// <summary>
/// The flash memory map (page 10), which gives the other page numbers.
/// </summary>
public class FlashMemoryParser : QxPageParser<FlashMemory>;
