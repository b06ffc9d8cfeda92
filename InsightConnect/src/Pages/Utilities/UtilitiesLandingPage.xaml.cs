/*
 * Page code-behind whose constructor only loads the layout from its paired XAML.
 */
namespace InsightConnect.Pages.Utilities;

public partial class UtilitiesLandingPage : BasePage
{
	public UtilitiesLandingPage()
	{
		// Named elements from the XAML stay null until this call runs.
		this.InitializeComponent();
	}
}
