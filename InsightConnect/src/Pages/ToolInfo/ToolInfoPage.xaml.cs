/*
 * Page code-behind whose constructor only builds the layout declared in its XAML.
 */
using System.Diagnostics.CodeAnalysis;
using InsightConnect.ViewModels.ToolInfo;

namespace InsightConnect.Pages.ToolInfo;

public partial class ToolInfoPage : BasePage
{
    public ToolInfoPage()
	{
		this.InitializeComponent();
    }
}
