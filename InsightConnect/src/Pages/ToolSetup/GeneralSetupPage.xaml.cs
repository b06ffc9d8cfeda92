/*
 * Page deriving from BasePage whose constructor builds its XAML-defined content; missing-XML-doc
 * warnings are suppressed.
 */
#pragma warning disable CS1591

namespace InsightConnect.Pages.ToolSetup
{
	public partial class GeneralSetupPage : global::InsightConnect.Pages.BasePage
	{
		public GeneralSetupPage()
		{
			InitializeComponent();
		}
	}
}
