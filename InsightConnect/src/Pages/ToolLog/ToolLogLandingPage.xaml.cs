/*
 * Code-behind for a XAML page based on BasePage; its constructor only loads the page's markup.
 */
using InsightConnect.Models.UiModels;
using InsightConnect.ViewModels.ToolLog;

namespace InsightConnect.Pages.ToolLog;

public partial class ToolLogLandingPage : BasePage
{
	public ToolLogLandingPage()
	{
		InitializeComponent();
	}
}
