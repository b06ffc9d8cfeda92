/*
 * Code-behind for a MAUI Grid view whose markup is compiled with the app rather than parsed at
 * runtime.
 */
#nullable disable
namespace InsightConnect.Views.Revolution.Pset
{
    [global::Microsoft.Maui.Controls.Xaml.XamlCompilationAttribute(global::Microsoft.Maui.Controls.Xaml.XamlCompilationOptions.Compile)]
    	public partial class PsetSetupView : global::Microsoft.Maui.Controls.Grid
	{
		public PsetSetupView()
		{
			// Builds the controls declared in the paired XAML, so named elements exist only after
			// this returns.
			InitializeComponent();
		}
	}
}
