/*
 * Strategies take their declaration order, 0 to 4; Torque is the default.
 */
namespace InsightConnect.Common.Enums;

/// <summary>
/// Delay: 4
/// </summary>
public enum Strategy
{
    Torque,
    Angle,
    TorqueWithTare,
    AngleWithTare,
    Delay
}
