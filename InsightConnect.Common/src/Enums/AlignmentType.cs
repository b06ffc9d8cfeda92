/*
 * Four alignment choices, Left 0 through Justify 3; Left is the default.
 */
namespace InsightConnect.Common.Enums;

public enum AlignmentType
{
    Left,
    Center,
    Right,
    Justify
}
