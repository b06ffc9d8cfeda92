/*
 * Byte-backed alert choices: Off 0, FailedCycle 1, BatchComplete 2.
 */
namespace InsightConnect.Common.Enums;

public enum AudibleAlert : byte
{
    Off,
    FailedCycle,
    BatchComplete,
}
