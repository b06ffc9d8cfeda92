using InsightConnect.DataServices.Parsers.Base;
using InsightConnect.Models.PageParsers.Accessory;

namespace InsightConnect.DataServices.Parsers.Accessory;

/// <summary>
/// The Ethernet page of an accessory (page 624).
/// </summary>
public class EthernetParser : QxPageParser<Ethernet>;
