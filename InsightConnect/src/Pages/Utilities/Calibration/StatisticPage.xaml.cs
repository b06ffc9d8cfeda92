/*
 * A XAML page deriving from BasePage whose constructor only builds its compiled layout.
 */
using InsightConnect.ViewModels.Utilities.Calibration;
namespace InsightConnect.Pages.Utilities.Calibration;
[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class StatisticPage : BasePage
{
    public StatisticPage()
    {
        // Named XAML elements stay null until this call creates them.
        InitializeComponent();
    }
}
