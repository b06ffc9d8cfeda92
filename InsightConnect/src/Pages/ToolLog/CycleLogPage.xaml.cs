/*
 * Code-behind page whose constructor only loads its XAML-defined layout.
 */
namespace InsightConnect.Pages.ToolLog;
using InsightConnect.Services;
using InsightConnect.ViewModels.ToolLog;

public partial class CycleLogPage : BasePage
{
	public CycleLogPage()
	{
		InitializeComponent();
	}
}
