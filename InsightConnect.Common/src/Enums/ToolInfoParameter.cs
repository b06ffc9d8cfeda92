namespace InsightConnect.Common.Enums;

/// <summary>
/// Represents various parameters retrieved from the tool for displaying tool information 
/// on Tool Info Page (Tool Serial Number, Tool Model Number, and MAC Address).
/// </summary>
public enum ToolInfoParameter
{
    /// <summary>
    /// Numbering starts at 1, so 0 maps to no parameter.
    /// </summary>
    ToolSerialNumber = 1,
    ToolModelNumber = 2,
    MacAddress = 3
}
