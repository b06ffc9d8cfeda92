/*
 * Explicit values make CCW 0, CW 1 and Neutral 2, so the default is CCW.
 */
namespace InsightConnect.Common.Enums;

public enum Direction
{
    CW = 1,
    CCW = 0,
    Neutral = 2,
}
