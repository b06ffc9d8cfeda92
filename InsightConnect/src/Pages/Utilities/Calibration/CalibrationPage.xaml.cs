/*
 * Partial class whose constructor only builds its XAML-declared content through
 * InitializeComponent.
 */
using InsightConnect.ViewModels.Utilities.Calibration;

namespace InsightConnect.Pages.Utilities.Calibration;

public partial class CalibrationPage
{
    public CalibrationPage()
    {
        InitializeComponent();
    }
}
