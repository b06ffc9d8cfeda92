/*
 * Page code-behind whose constructor only builds its XAML-declared layout.
 */
using InsightConnect.ViewModels.Bluetooth;

namespace InsightConnect.Pages.Bluetooth;

public partial class BluetoothToolPage : BasePage
{
    public BluetoothToolPage()
    {
        InitializeComponent();
    }
}
