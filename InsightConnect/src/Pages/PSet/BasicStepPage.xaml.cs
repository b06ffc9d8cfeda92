/*
 * Code-behind for a page whose constructor only builds its XAML-defined interface.
 */
using InsightConnect.Services;
using InsightConnect.ViewModels.PSet;

namespace InsightConnect.Pages.PSet;

public partial class BasicStepPage : BasePage
{
    public BasicStepPage()
    {
        // Named XAML elements are unset until this generated call runs.
        InitializeComponent();
    }
}
