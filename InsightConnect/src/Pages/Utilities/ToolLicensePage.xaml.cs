/*
 * Code-behind for ToolLicensePage; its constructor builds the page's controls from XAML markup.
 */
namespace InsightConnect.Pages.Utilities
{
    using InsightConnect.ViewModels.Utilities;

    public partial class ToolLicensePage : BasePage
    {
        public ToolLicensePage()
	    {
            this.InitializeComponent();
	    }
    }
}
