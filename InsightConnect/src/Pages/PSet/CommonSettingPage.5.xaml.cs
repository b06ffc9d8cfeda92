/*
 * Passes the supplied view model to BasePage's constructor, then loads this page's XAML-defined
 * components.
 */
using InsightConnect.ViewModels.PSet;

namespace InsightConnect.Pages.PSet;

public partial class CommonSettingPage : BasePage
{
    public CommonSettingPage(CommonSettingPageViewModel viewModel)
        : base(viewModel)
    {
        InitializeComponent();
    }
}
