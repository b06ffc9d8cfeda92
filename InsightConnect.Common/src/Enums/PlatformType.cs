/*
 * Target platforms numbered 0 to 3; Android is the default value.
 */
namespace InsightConnect.Common.Enums;

public enum PlatformType
{
    Android,
    iOS,
    Windows,
    MacCatalyst
}
