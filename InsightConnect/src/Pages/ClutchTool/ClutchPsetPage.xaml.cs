/*
 * Page class with no logic of its own beyond BasePage; its constructor only loads the XAML layout.
 */
namespace InsightConnect.Pages.ClutchTool
{
	public partial class ClutchPsetPage : BasePage
	{

		public ClutchPsetPage()
		{
			InitializeComponent();
		}
	}
}
