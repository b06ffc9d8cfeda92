using InsightConnect.Common.Enums;
using InsightConnect.DataServices.Parsers.Revolution;
using InsightConnect.Models.PageParsers.ClutchTool;

namespace InsightConnect.DataServices.Parsers.ClutchTool;

/// <summary>
/// The pset of a clutch tool; the get carries no selector.
/// </summary>
public class ClutchPsetParser() : BaseRtsParser<ClutchPset>(MessageId.GetPset, MessageId.SetPset);
