/*
 * Page code-behind whose constructor only loads its XAML-declared layout.
 */
using InsightConnect.ViewModels.PSet;

namespace InsightConnect.Pages.PSet;

public partial class PSetLandingPage : BasePage
{
    public PSetLandingPage()
    {
        // Builds the controls declared in this page's XAML markup.
        InitializeComponent();
    }
}
