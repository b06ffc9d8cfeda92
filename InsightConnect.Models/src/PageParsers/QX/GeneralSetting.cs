using System.Collections.ObjectModel;
using InsightConnect.Common.Enums;

namespace InsightConnect.Models.PageParsers.QX;

/// <summary>
/// Represents the configuration and operational state of the tool, including access control, display, theft lock, and
/// operational modes.
/// </summary>
/// <remarks>This class is typically used to initialize and manage tool settings, including password protection,
/// display options, interlock and keypad lockout states, theft lock features, and various operational modes. The
/// Response property provides read-only access to the underlying response data used for initialization.</remarks>
public class GeneralSetting(ReadOnlyCollection<byte> response) : QXBasePage
{
    public GeneralSetting() : this(ReadOnlyCollection<byte>.Empty) { }

    /// <summary>
    /// The raw bytes of the settings page.
    /// </summary>
    public ReadOnlyCollection<byte> Response { get; private set; } = response;

    /// <summary>
    /// Gets or sets the password value used for tool login.
    /// </summary>
    public ushort Password { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the interlock feature is enabled.
    /// </summary>
    public bool IsInterlockEnabled { get; set; }

    /// <summary>
    /// Gets or sets the method used to manage or control Pset configuration settings.
    /// </summary>
    public PsetMode ConfigSelectionType { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the headlight feature is enabled.
    /// </summary>
    public bool IsHeadlightEnabled { get; set; }

    /// <summary>
    /// Gets or sets the headlight timeout duration, in milliseconds.
    /// </summary>
    public uint HeadlightTimeout { get; set; }

    /// <summary>
    /// Gets or sets the period of inactivity, in milliseconds, after which the system or session will automatically
    /// enter an idle state.
    /// </summary>
    public uint IdleTimeout { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the keypad lockout feature is enabled.
    /// </summary>
    public bool IsKeypadLockout { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the theft lock feature is enabled for the laser device.
    /// </summary>
    public bool IsTheftLockEnabled { get; set; }

    /// <summary>
    /// ToolLocationId is a uint.
    /// </summary>
    public uint ToolLocationId { get; set; }

    /// <summary>
    /// True when wireless retry is enabled.
    /// </summary>
    public bool IsWirelessRetryEnabled { get; set; }

    /// <summary>
    /// Gets or sets the value of the theft lock counter used to track the number of lock attempts.
    /// </summary>
    public ushort TheftLockCounter { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether cycle Log archiving is enabled for the system.
    /// </summary>
    public bool IsArchivingEnabled { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the SmartSocket Advanced Driver is installed.
    /// </summary>
    public bool IsSmartSocketEnabled { get; set; }

    /// <summary>
    /// Gets or sets the mode used for selecting the type of Pnut.
    /// </summary>
    public TriggerMode TubenutModeSelection { get; set; }

    /// <summary>
    /// Gets or sets the option that determines how the tool's screen content is presented.
    /// </summary>
    public byte ToolDisplayOption { get; set; }

    /// <summary>
    /// IsEtsEnabled, IsNormalLed and IsSimplifiedDisplay are further on/off flags from the settings
    /// page.
    /// </summary>
    public bool IsEtsEnabled { get; set; }

    public bool IsNormalLed { get; set; }

    public bool IsSimplifiedDisplay { get; set; }

    /// <summary>
    /// All the properties here are value types, but Response is shared with the original. This is
    /// safe because the collection is read-only.
    /// </summary>
    public GeneralSetting DeepCopy() => (GeneralSetting)MemberwiseClone();
}
