using InsightConnect.Common.Enums;
using InsightConnect.Models.PageParsers.Revolution;

namespace InsightConnect.DataServices.Parsers.Revolution;

/// <summary>
/// The heartbeat of RTS and Clutch tools: an empty request and an empty reply.
/// </summary>
public class HeartBeatParser() : BaseRtsParser<BaseRtsMessage>(MessageId.HeartBeat);
