/*
 * Code-behind for a XAML page that derives from BasePage; constructing it only loads the page's
 * markup.
 */
using InsightConnect.Common.Constants;
using InsightConnect.Services;
using InsightConnect.ViewModels;
using InsightConnect.ViewModels.Revolution;
using InsightConnect.Views.Revolution.Pset;

namespace InsightConnect.Pages.Revolution;

public partial class RtsPsetPage : BasePage
{
    public RtsPsetPage()
    {
        // Creates the controls declared in the page's XAML markup.
        InitializeComponent();
    }
}
