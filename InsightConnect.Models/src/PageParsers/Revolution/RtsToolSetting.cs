using InsightConnect.Common.Enums;

namespace InsightConnect.Models.PageParsers.Revolution;

/// <summary>
/// Represents the configuration settings for the RTS tool, including operational parameters, display options, and passcode
/// management.
/// </summary>
/// <remarks>Use this class to configure and apply settings that control the behavior of the RTS tool
/// environment.</remarks>
public class RtsToolSetting : BaseRtsMessage
{
    /// <summary>
    /// Tool-wide settings for an RTS tool.
    /// </summary>
    public RtsToolSetting()
    {
        // The passcode starts as a 4-character buffer with every character set to '\0'.
        Passcode = new char[4];
    }

    /// <summary>
    /// Gets or sets the idle tiome out.
    /// Range: 0 to 0xFFFF (seconds).
    /// There are only two valid entries for this parameter, 1 second and 0xFFFF seconds
    /// </summary>
    public ushort SleepTime { get; set; }

    /// <summary>
    /// Raw feature bits, kept alongside the typed properties below.
    /// </summary>
    public ushort FeatureFlags { get; set; }

    /// <summary>
    /// Gets or sets the passcode used for authentication in the restricted tool.
    /// Range: 00 to 09.
    /// </summary>
    public char[] Passcode { get; set; }

    /// <summary>
    /// Gets or sets the location configured for the tool.
    /// </summary>
    public ushort Location { get; set; }

    /// <summary>
    /// Audible alert setting for the tool.
    /// </summary>
    public AudibleAlert Buzzer { get; set; }

    /// <summary>
    /// Gets or sets the headlight settings.
    /// </summary>
    public byte HeadlightSettings { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the tool's display brightness is in day(0) or night mode(1).
    /// </summary>
    public bool ToolDisplayBrightness { get; set; }

    /// <summary>
    /// A count of buffered end-of-run records.
    /// </summary>
    public ushort EORBufferCount { get; set; }

    /// <summary>
    /// Gets or sets the configuration selection mode used to determine which setting is active.
    /// </summary>
    public byte ConfigSelectionMode { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the passcode is enabled.
    /// </summary>
    public bool IsPasscodeEnabled { get; set; }

    /// <summary>
    /// Gets or sets whether the tool keypad is enabled or disabled.
    /// </summary>
    public bool IsToolKeypadEnabled { get; set; }

    /// <summary>
    /// Gets or sets the brightness level of the headlitght.
    /// </summary>
    public Indicator HeadlightBrightness { get; set; }

    /// <summary>
    /// Indicator setting for the headlight cycle status.
    /// </summary>
    public Indicator HeadlightCycleStatusIndicator { get; set; }

    /// <summary>
    /// Gets or sets the headlight timeout duration, in milliseconds.
    /// Tool will automatically be disabled when waiting occurs without cycle.
    /// Tool will automatically be enabled if wand is lifted without a cycle occurring.
    /// </summary>
    /// <remarks>Set to 0 to disable automatic timeout. </remarks>
    public int HeadlightTimeout { get; set; }

    /// <summary>
    /// The Passcode array is copied as well, so editing its characters on the copy leaves the
    /// original as it is.
    /// </summary>
    public RtsToolSetting DeepCopy()
    {
        var copy = (RtsToolSetting)MemberwiseClone();
        copy.Passcode = Passcode?.ToArray();
        return copy;
    }
}
