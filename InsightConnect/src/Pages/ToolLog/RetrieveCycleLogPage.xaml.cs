/*
 * Page code-behind: the constructor only builds the controls declared in the page's XAML.
 */
namespace InsightConnect.Pages.ToolLog;

public partial class RetrieveCycleLogPage : global::InsightConnect.Pages.BasePage
{
    public RetrieveCycleLogPage()
    {
        InitializeComponent();
    }
}
