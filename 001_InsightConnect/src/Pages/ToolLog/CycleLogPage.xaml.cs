#pragma warning disable CS0105
using InsightConnect.Resources.Localization;
#pragma warning restore CS0105
namespace InsightConnect.Pages.ToolLog;
using InsightConnect.Services;
using InsightConnect.ViewModels.ToolLog;

public partial class CycleLogPage : BasePage
{
	/// <summary>
	/// No BindingContext is set here; the XAML's ViewModelLocator attached property supplies it.
	/// </summary>
	public CycleLogPage()
	{
		InitializeComponent();
	}
}
