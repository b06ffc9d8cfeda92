namespace InsightConnect.Models.PageParsers.QX;

/// <summary>
/// Represents the flash memory layout and configuration for a tool, including pages allocated for firmware, calibration
/// data, alarms, cycle logs, job settings, and radio communication data.
/// </summary>
/// <remarks>Each property corresponds to a specific functional area in flash memory, such as firmware storage,
/// factory and user calibration data, job and pset logs, and cycle logging. This structure is used to identify and
/// manage the memory locations for various types of data required by the tool's operation. All page properties
/// represent storage locations and should be handled according to the tool's specifications for reading and writing
/// data.</remarks>
public class FlashMemory : QXBasePage
{
    /// <summary>
    /// Gets or sets the page number where the firmware data is stored.
    /// </summary>
    public ushort FirmwareDataPage { get; set; }

    /// <summary>
    /// Gets or sets the page number where the factory data is stored.
    /// </summary>
    public ushort FactoryDataPage { get; set; }

    /// <summary>
    /// Gets or sets the page number where the factory calibration data is stored.
    /// </summary>
    public ushort FactoryCalibrationPage { get; set; }

    /// <summary>
    /// Gets or sets the page number where the user calibration data is stored.
    /// </summary>
    public ushort UserCalibrationPage { get; set; }

    /// <summary>
    /// Gets or sets the page number where the PM alarms data begins in preset memory.
    /// </summary>
    public ushort PmAlarmsStartPage { get; set; }

    /// <summary>
    /// The page number where Pset data begins.
    /// </summary>
    public ushort PsetStartPage { get; set; }

    /// <summary>
    /// Gets or sets the page number where the cycle Log history begins in preset memory.
    /// </summary>
    public ushort CycleLogStartPage { get; set; }

    /// <summary>
    /// Gets or sets the page number where the General Setting begins in preset memory.
    /// </summary>
    public ushort GeneralSettingStartPage { get; set; }

    /// <summary>
    /// Gets or sets the page number where the event log history begins in preset memory.
    /// </summary>
    public ushort EventLogStartPage { get; set; }

    /// <summary>
    /// Gets or sets the page number where the RadioSettingsStartPage address begins in preset memory.
    /// </summary>
    public ushort RadioSettingStartPage { get; set; }

    /// <summary>
    /// FlashImageStartPage, CurrentStatusExPage and Pset_33_Page are further page numbers in the
    /// same layout.
    /// </summary>
    public ushort FlashImageStartPage { get; set; }

    public ushort CurrentStatusExPage { get; set; }

    public ushort Pset_33_Page { get; set; }
}
