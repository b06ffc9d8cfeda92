/*
 * Page code-behind whose only behavior is loading its XAML-declared controls on construction.
 */
namespace InsightConnect.Pages.ToolSetup;

public partial class EorSetupPage : BasePage
{
	public EorSetupPage()
	{
		InitializeComponent();
	}
}
