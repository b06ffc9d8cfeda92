/*
 * Page with no logic beyond building its markup-defined view.
 */
using InsightConnect.ViewModels.Clone;

namespace InsightConnect.Pages.Clone;

using InsightConnect.Localization;

public partial class BackupPage : BasePage
{
    public BackupPage()
    {
        // Creates the controls declared in the paired XAML.
        InitializeComponent();
    }
}
