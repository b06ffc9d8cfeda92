/*
 * Defines a page whose only own code builds its XAML-declared interface when the page is
 * constructed.
 */
#region using directives
using InsightConnect.Interfaces;
using InsightConnect.Services;
using InsightConnect.Models;
using InsightConnect.Common;
using InsightConnect.Common.Enums;
using CommunityToolkit.Maui.Views;
using InsightConnect.ViewModels;
using InsightConnect.ViewModels.Utilities;
#endregion
namespace InsightConnect.Pages.Utilities;

public partial class ToolUsagePage : BasePage
{
	#region Constructor
	public ToolUsagePage()
	{
		// Loads the paired XAML markup, so named elements stay null until this call has run.
		this.InitializeComponent();
	}

	#endregion Constructor
}
