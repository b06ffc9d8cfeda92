namespace InsightConnect.Common.Constants;

/// <summary>
/// Contains constant values representing various regular expressions used for input validation in the application.
/// </summary>
public static class RegexConstants
{
    /// <summary>
    /// It represents a regular expression pattern for validating a single hex character.
    /// Hex character (i.e. from 0 to 9, A to F) in passcode and Tool Location text fields.
    /// </summary>
    public const string HexRegex = "^([A-Fa-f0-9])$";
}
