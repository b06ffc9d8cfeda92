/*
 * Declares a BasePage subclass whose constructor loads its XAML-defined layout.
 */
using InsightConnect.Common;
using InsightConnect.ViewModels.PSet;

namespace InsightConnect.Pages.PSet;

public partial class StepPage : BasePage
{
    public StepPage()
    {
        InitializeComponent();
    }
}
