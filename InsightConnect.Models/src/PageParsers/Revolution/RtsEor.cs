/*
 * Holds one RTS end-of-run result: raw result bytes, tool status, lifetime and cycle counters,
 * pset and batch data, job, timestamp, direction, pass state and motor fault codes.
 */
using System;
using System.Collections.Generic;
using InsightConnect.Common.Enums;

namespace InsightConnect.Models.PageParsers.Revolution;

public class RtsEor : BaseRtsMessage
{
    public RtsEor()
    {
        // Starting with an empty list lets callers enumerate FaultCodes without a null check when
        // no fault was added, unless the setter replaces it.
        FaultCodes = new List<MotorFaultCode>();
    }

    public byte Result0 { get; set; }

    public byte Result1 { get; set; }

    public ushort ToolStatus { get; set; }

    public uint ToolLifeCycle { get; set; }

    public uint CycleCounter { get; set; }

    public byte PsetNumber { get; set; }

    public byte FlushLevel { get; set; }

    public byte TorqueLevel { get; set; }

    public byte TotalBatchCount { get; set; }

    public byte CurrentBatchCount { get; set; }

    public ushort FeatureFlag { get; set; }

    public ushort Location { get; set; }

    public DateTime DateTime { get; set; }

    public ushort JobId { get; set; }

    public uint JobCycle { get; set; }

    public ushort CycleLocationNumber { get; set; }

    public Direction Direction { get; set; }

    public bool IsFullPower { get; set; }

    public bool IsPassCycle { get; set; }

    public IList<MotorFaultCode> FaultCodes { get; set; }
}
