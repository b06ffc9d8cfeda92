/*
 * Page code-behind that builds its XAML-declared interface when constructed.
 */
using InsightConnect.ViewModels.ToolSetup;

namespace InsightConnect.Pages.ToolSetup;

public partial class InterfaceSetupPage : BasePage
{
	public InterfaceSetupPage()
	{
		// XAML-named elements exist only after this call.
		InitializeComponent();
	}
}
