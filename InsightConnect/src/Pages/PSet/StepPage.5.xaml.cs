/*
 * Builds the page's XAML, then passes the supplied view model to base-class setup.
 */
using InsightConnect.ViewModels.PSet;

namespace InsightConnect.Pages.PSet;

public partial class StepPage : BasePage
{
    public StepPage(StepPageViewModel viewModel)
    { 
        InitializeComponent();
        InitializeMauiComponents(viewModel);
    }
}
