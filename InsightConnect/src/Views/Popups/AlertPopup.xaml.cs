/*
 * Shows a two-button alert popup from an AlertDialogConfiguration, closing with true for the
 * positive button and false for the negative one.
 */
using System.Diagnostics.CodeAnalysis;
using InsightConnect.Common.Extensions;
using System.Linq;
using CommunityToolkit.Maui.Views;
using Controls = Microsoft.Maui.Controls;
using InsightConnect.Models.UiModels;
using static System.Runtime.InteropServices.JavaScript.JSType;

namespace InsightConnect.Views.Popups;
public partial class AlertPopup : Popup<bool>
{
	public AlertPopup(AlertDialogConfiguration configuration)
	{
		InitializeComponent();

		Message.Text = configuration.Message;
		DialogTitle.Text = configuration.Title;
		PositiveButton.Text = configuration.PositiveButtonText;
		NegativeButton.Text = configuration.NegativeButton;

		if (configuration.IsDestructive)
		{
			// Destructive alerts take the "Error" colour from the first merged resource
			// dictionary, which must exist and hold a Color under that key.
			PositiveButton.TextColor = (Microsoft.Maui.Graphics.Color)Application.Current.Resources.MergedDictionaries.First()["Error"];
		}

		PositiveButton.Command = new Command(() => Dismiss(true));
		NegativeButton.Command = new Command(() => Dismiss(false));
	}

	void Dismiss(bool value)
	{
		// The callback passed to Await throws whatever exception it receives.
		CloseAsync(value)
			.Await(ex => throw ex);
	}
}
