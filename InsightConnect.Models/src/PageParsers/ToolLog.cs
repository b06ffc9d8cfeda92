using System;

namespace InsightConnect.Models.PageParsers;

/// <summary>
/// This class holds the details of a tool fault log entry.
/// </summary>
public class ToolLog
{
    /// <summary>
    /// One fault log entry: the time it was recorded, plus the fault type and code as raw bytes.
    /// </summary>
    public DateTime DateTime { get; set; }
    public byte FaultType { get; set; }
    public byte FaultCode { get; set; }
}
