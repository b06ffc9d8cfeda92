/*
 * Page whose constructor builds the controls declared in its XAML markup.
 */
namespace InsightConnect.Pages.Bluetooth;

public partial class BluetoothSettingPage : BasePage
{
	public BluetoothSettingPage()
	{
		InitializeComponent();
	}
}
