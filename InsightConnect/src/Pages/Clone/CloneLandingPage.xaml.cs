using InsightConnect.Services;
using InsightConnect.ViewModels.Clone;

namespace InsightConnect.Pages.Clone;

public partial class CloneLandingPage : BasePage
{
    public CloneLandingPage()
    {
        // Loads the controls declared in this page's XAML markup before any use.
        InitializeComponent();
    }
}
