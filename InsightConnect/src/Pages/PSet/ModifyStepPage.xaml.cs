/*
 * Code-behind for a page whose constructor only loads its XAML markup.
 */
using InsightConnect.ViewModels.PSet;
using Sentry;

namespace InsightConnect.Pages.PSet;

public partial class ModifyStepPage : BasePage
{
    public ModifyStepPage()
    {
        InitializeComponent();
    }
}
