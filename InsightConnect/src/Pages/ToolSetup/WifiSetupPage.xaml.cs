/*
 * Code-behind for a MAUI page; its XAML is compiled at build time.
 */
using Microsoft.Maui.Controls.Xaml;
using InsightConnect.ViewModels;

namespace InsightConnect.Pages.ToolSetup;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class WifiSetupPage : BasePage {
    public WifiSetupPage() {
        // Builds the controls declared in the page's XAML.
        InitializeComponent();
    }
}
