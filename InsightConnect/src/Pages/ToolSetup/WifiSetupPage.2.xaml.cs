/*
 * Builds the page's controls from its XAML markup when the page is constructed.
 */
namespace InsightConnect.Pages.ToolSetup;

public partial class WifiSetupPage : BasePage
{
    public WifiSetupPage()
    {
        InitializeComponent();
    }
}
