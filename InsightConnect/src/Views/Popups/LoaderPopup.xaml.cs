/*
 * Shows a popup whose label holds either fixed text or, through binding, the title of a loader.
 */
using InsightConnect.Interfaces;

using CommunityToolkit.Maui.Views;

namespace InsightConnect.Views.Popups;

public partial class LoaderPopup : Popup
{
	public LoaderPopup(string message)
	{
		InitializeComponent();
		messageLabel.Text = message;
	}

    public LoaderPopup(ILoader loader)
    {
        InitializeComponent();
        // The loader becomes the binding context so the label's binding reads LoaderTitle from it.
        this.BindingContext = loader; messageLabel.SetBinding(Label.TextProperty, static (ILoader b) => b.LoaderTitle); 
    }
}
