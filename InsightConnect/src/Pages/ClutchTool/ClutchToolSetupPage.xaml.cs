/*
 * Partial code-behind for a XAML page; its constructor only builds the page from the markup.
 */
using InsightConnect.ViewModels.ClutchTool;

namespace InsightConnect.Pages.ClutchTool;

public partial class ClutchToolSetupPage
{
    public ClutchToolSetupPage()
    {
        InitializeComponent();
    }
}
