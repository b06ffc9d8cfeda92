/*
 * Page class whose constructor builds the layout declared in its XAML markup.
 */
using InsightConnect.ViewModels.PSet;

namespace InsightConnect.Pages.PSet;

public partial class LoadPsetPage : BasePage
{
	public LoadPsetPage()
	{
		InitializeComponent();
	}
}
