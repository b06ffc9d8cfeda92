using Microsoft.Maui.Controls.Xaml;

namespace InsightConnect.Pages.PSet
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MorePsetPage : BasePage
	{
		public MorePsetPage()
		{
			InitializeComponent();
		}
	}
}
