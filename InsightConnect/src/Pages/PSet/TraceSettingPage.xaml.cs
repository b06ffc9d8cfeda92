/*
 * Page code-behind whose only work is loading its XAML-declared interface.
 */
using InsightConnect.Services;
using InsightConnect.ViewModels.PSet;
using InsightConnect.Models.UiModels;

namespace InsightConnect.Pages.PSet;

public partial class TraceSettingPage : BasePage
{
    public TraceSettingPage()
    {
        // Creates the XAML-declared controls; run before anything uses them.
        InitializeComponent();
    }
}
