/*
 * Partial page class whose constructor only loads its XAML-defined layout.
 */
namespace InsightConnect.Pages.PSet;

public partial class StepPage : BasePage
{
    public StepPage()
    {
        InitializeComponent();
    }
}
