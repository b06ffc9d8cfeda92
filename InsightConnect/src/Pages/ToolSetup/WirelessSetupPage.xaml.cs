/*
 * Code-behind for a XAML page derived from BasePage, whose constructor only loads its compiled
 * markup.
 */
using InsightConnect.ViewModels.ToolSetup;
using Microsoft.Maui.Controls.Xaml;

namespace InsightConnect.Pages.ToolSetup;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class WirelessSetupPage : BasePage
{
    public WirelessSetupPage()
    {
        // Builds the visual tree from the XAML; named elements are null until this runs.
        InitializeComponent();
    }
}
