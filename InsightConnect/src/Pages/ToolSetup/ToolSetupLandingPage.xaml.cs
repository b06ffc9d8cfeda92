/*
 * Landing page that builds its controls from XAML parsed at runtime, not build time.
 */
using Microsoft.Maui.Controls.Xaml;

namespace InsightConnect.Pages.ToolSetup;

[XamlCompilation(XamlCompilationOptions.Skip)]
public partial class ToolSetupLandingPage : BasePage
{
    public ToolSetupLandingPage()
    {
        // Because XAML compilation is skipped, markup errors surface here when the page is
        // constructed.
        InitializeComponent();
    }
}
