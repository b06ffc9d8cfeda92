/*
 * Hands the view model a way to reach the page, and routes the page's own property-change
 * notifications to a handler.
 */
using System.ComponentModel;
using InsightConnect.ViewModels;
using InsightConnect.ViewModels.ToolSetup;


namespace InsightConnect.Pages.ToolSetup;

public partial class WifiSetupPage : BasePage
{
    /// <summary>
    /// Initializes a new instance of the <see cref="WifiSetupPage"/> class.
    /// </summary>
    public WifiSetupPage()
    {
        InitializeComponent();
        // If InitializeComponent leaves no WifiSetupPageViewModel as BindingContext, vm is null
        // and the next line throws.
        var vm = BindingContext as WifiSetupPageViewModel;
        // The lambda reads Page at each call rather than capturing its current value.
        vm.PageReferenceGetter = () => Page;
    }

    protected override void OnBindingContextChanged()
    {
        ((INotifyPropertyChanged)this).PropertyChanged += NotifyPropertyChanged;

        base.OnBindingContextChanged();
    }
}
