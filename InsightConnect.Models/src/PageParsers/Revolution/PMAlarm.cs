using System;
using InsightConnect.Common.Enums;

namespace InsightConnect.Models.PageParsers.Revolution;

/// <summary>
/// Represents an alarm configuration for PM events, including alarm timing and cycle disablement parameters.
/// </summary>
public class PMAlarm : BaseRtsMessage
{
    /// <summary>
    /// The raw alarm code byte, kept apart from the typed AlarmType.
    /// </summary>
    public byte AlarmCode { get; set; }

    /// <summary>
    /// Gets or sets the type of alarm to trigger when the period maintenance is due.
    /// </summary>
    public PmAlarmType AlarmType { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether a period maintenance alarm is enabled.
    /// </summary>
    public bool IsAlarmEnabled { get; set; }

    /// <summary>
    /// Gets or sets the date and time when the alarm is scheduled to
    /// trigger for period maintenance.
    /// </summary>
    public DateTime AlarmTime { get; set; }

    /// <summary>
    /// Gets or sets the cycle count at which the process transitions from the starting phase to the active phase.
    /// </summary>
    public uint StartCycle { get; set; }

    /// <summary>
    /// Gets or sets the cycle number at which the process or operation terminates.
    /// </summary>
    public uint EndCycle { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the tool is disabled based on hard cycle counts.
    /// </summary>
    public bool IsToolDisabled { get; set; }

    /// <summary>
    /// Creates a new PMAlarm instance that is a deep copy of the current instance.
    /// </summary>
    /// <returns>A new PMAlarm object containing copies of all property values from the current instance.
    /// The copy is independent of the original.</returns>
    public PMAlarm DeepCopy() => (PMAlarm)MemberwiseClone();
}
