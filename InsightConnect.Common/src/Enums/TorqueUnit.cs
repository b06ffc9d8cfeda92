/*
 * Byte-backed torque units numbered 0 to 3; Nm is the default value.
 */
namespace InsightConnect.Common.Enums;

public enum TorqueUnit : byte
{
    Nm,
    In_lbs,
    Ft_lbs,
    d_Nm,
}
