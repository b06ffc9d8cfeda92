namespace InsightConnect.Pages.AppSetting;

/// <summary>
/// App log page: turns the app log on or off and shares the chosen log files.
/// </summary>
public partial class AppLoggerPage : BasePage
{
    public AppLoggerPage()
    {
        // The XAML's ViewModelLocator sets the binding context.
        InitializeComponent();
    }
}
