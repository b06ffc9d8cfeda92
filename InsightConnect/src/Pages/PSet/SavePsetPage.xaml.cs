/*
 * Page whose constructor only builds the controls declared in its XAML.
 */
using InsightConnect.Localization;

namespace InsightConnect.Pages.PSet;

public partial class SavePsetPage : BasePage
{
    public SavePsetPage()
    {
        InitializeComponent();
    }
}
