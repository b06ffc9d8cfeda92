/*
 * Code-behind for a XAML page derived from BasePage, adding no logic.
 */
using InsightConnect.Services;
using InsightConnect.ViewModels.Assembly;

namespace InsightConnect.Pages.Assembly;

public partial class AssemblyPage : BasePage
{
    public AssemblyPage()
    {
        // Builds the elements declared in this page's XAML markup.
        InitializeComponent();
    }
}
