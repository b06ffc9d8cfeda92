/*
 * Cycle is set to 1, so Days is 2 and zero names neither member.
 */
namespace InsightConnect.Common.Enums;

public enum PmAlarmType
{
    Cycle = 1,
    Days
}
