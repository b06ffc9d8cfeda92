using InsightConnect.Pages.Revolution.TorqueEstimator;

namespace InsightConnect.Pages.AppSetting;

/// <summary>
/// Page for application settings.
/// </summary>
public partial class AppSettingPage : BasePage
{
    /// <summary>
    /// Constructor.
    /// </summary>
    public AppSettingPage()
    {
        // Loads the XAML, where ViewModelLocator sets the binding context instead of this
        // constructor.
        InitializeComponent();
    }
}
