/*
 * Code-behind for a MAUI page deriving from BasePage; its only logic builds the page's
 * XAML-declared layout.
 */
using CommunityToolkit.Maui.Alerts;
using InsightConnect.Communications;
using InsightConnect.Localization;
using InsightConnect.Models;
using InsightConnect.Pages.Revolution.TorqueEstimator;
using InsightConnect.ViewModels;

namespace InsightConnect.Pages.PSet;

public partial class ReverseParameterPage : BasePage
{
    public ReverseParameterPage()
    {
        // Loads the XAML markup; named controls stay null until this call runs.
        InitializeComponent();
    }
}
