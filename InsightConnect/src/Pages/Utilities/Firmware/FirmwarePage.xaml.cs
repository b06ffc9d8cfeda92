namespace InsightConnect.Pages.Utilities.Firmware;

/// <summary>
/// Page that deals with managing the firmware updates.
/// </summary>
public partial class FirmwarePage : BasePage
{
    /// <summary>
    /// Creates the page.
    /// </summary>
    public FirmwarePage()
    {
        // Loads the XAML, whose DataTriggers swap in the Qx or Rts version fields by tool family.
        InitializeComponent();
    }
}
