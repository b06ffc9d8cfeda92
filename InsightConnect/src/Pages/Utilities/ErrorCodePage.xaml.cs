/*
 * Code-behind for a page whose constructor builds its controls from the XAML markup via
 * InitializeComponent.
 */
using InsightConnect.Services;

namespace InsightConnect.Pages.Utilities;

public partial class ErrorCodePage : BasePage
{
	public ErrorCodePage()
	{
		InitializeComponent();
	}
}
