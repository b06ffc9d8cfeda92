namespace InsightConnect.Common.Enums;

/// <summary>
/// Represets the trigger mode options for controlling tool operation. 
/// Note: Hard-coding no longer necessary as of 7/30/2025
/// </summary>
public enum TriggerMode : ushort
{
    /// <summary>
    /// Default mode. Operates forward& reverse with momentary operation of a switch.
    /// </summary>
    MomentaryReverse,

    /// <summary>
    /// Forward runs only when both Forward switch and trigger lever are active.
    /// Reverse runs only when the Reverse switch is active.
    /// </summary>
    HandedReverse,

    /// <summary>
    /// [EU/Korea] Same as US Momentary ignoring Forward/Reverse switch setup of the tool
    /// </summary>    
    TriggerOnly,


    /// <summary>
    /// Same as Momentary Forward/Reverse except the direction is toggled with each trigger pull.
    /// </summary>
    MomentaryToggleDirection,

    /// <summary>
    /// Requires the Forward switch and trigger to be active for forward direction,
    /// and the Reverse switch and trigger to be active for reverse direction.
    /// </summary>
    Full2HandedOperation
}
