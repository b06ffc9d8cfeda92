using System;
using System.Collections.ObjectModel;

namespace InsightConnect.Models.PageParsers.QX;

/// <summary>
/// Represents the current status information and configuration details for the tool, including location identifiers,
/// firmware versions, operational flags, and cycle metrics.
/// </summary>
/// <remarks>This class encapsulates a wide range of runtime and configuration data for the tool, supporting both
/// diagnostics and operational monitoring. All properties are settable except for the response collection, which is
/// read-only from outside the class. Use this class to query the tool's current state, capabilities, and history, or to monitor
/// version compatibility and cycle counts.</remarks>
public class CurrentStatus(ReadOnlyCollection<byte> response) : QXBasePage
{
    /// <summary>
    /// The raw bytes of the status page. Only this class can set it.
    /// </summary>
    public ReadOnlyCollection<byte> Response { get; private set; } = response;

    /// <summary>
    /// Gets or sets the location of the tool.
    /// </summary>
    public uint ToolLocation { get; set; }

    /// <summary>
    /// Gets or sets the reference number for the cycle log.
    /// </summary>
    public uint CycleLogReference { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the cycle log rollover flag is active.
    /// </summary>
    public byte CycleLogRolloverFlag { get; set; }

    /// <summary>
    /// Gets or sets the version of the QX tool in major.minor format.
    /// </summary>
    public Version DisplayVersion { get; set; }

    /// <summary>
    /// Gets or sets the version number of MCE3.
    /// </summary>
    public Version MCEVersion { get; set; }

    /// <summary>
    /// Radio firmware version.
    /// </summary>
    public Version RadioVersion { get; set; }

    /// <summary>
    /// ToolMaxTorque is a float. MotorMaxSpeed and LifetimeCycleCount are uint.
    /// </summary>
    public float ToolMaxTorque { get; set; }

    public uint MotorMaxSpeed { get; set; }

    public uint LifetimeCycleCount { get; set; }

    /// <summary>
    /// True when a wireless module is present.
    /// </summary>
    public bool WirelessPresentFlag { get; set; }

    public ushort ToolType { get; set; }

    /// <summary>
    /// CycleLogTxRef, FaultPage and FaultRef are raw references into the tool logs.
    /// </summary>
    public uint CycleLogTxRef { get; set; }

    public byte FaultPage { get; set; }

    public byte FaultRef { get; set; }

    /// <summary>
    /// IsToolLocked is a separate field from IsToolEnabled below, and the class does not tie one to
    /// the other.
    /// </summary>
    public bool IsToolLocked { get; set; }

    /// <summary>
    /// Gets or sets the version number of Wifi.
    /// </summary>
    public Version WifiVersion { get; set; }

    /// <summary>
    /// The cycle count, separate from LifetimeCycleCount.
    /// </summary>
    public uint CycleCount { get; set; }

    public byte ActivePset { get; set; }

    public bool IsToolEnabled { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether configuration is NFC Biocode Pset.
    /// For NFC Biocode Pset, This flag get enabled when valid NFC tag present.
    /// </summary>
    public bool IsValidConfigBitMap { get; set; }

    /// <summary>
    /// LastCycleState through QXFeature are raw values as reported by the tool.
    /// </summary>
    public byte LastCycleState { get; set; }

    public uint ETS_PulseCount { get; set; }

    public ushort LockCount { get; set; }

    public ushort ActiveJob { get; set; }

    public byte QXFeature { get; set; }

    /// <summary>
    /// True when the tool can run ETS.
    /// </summary>
    public bool IsEtsCapable { get; set; }

    /// <summary>
    /// It indicates that pair request trigger is completed.
    /// </summary>
    public bool IsTubenutTriggerComplete { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether a controller is paired with this tool.
    /// </summary>
    public bool IsControllerPaired { get; set; }
}
