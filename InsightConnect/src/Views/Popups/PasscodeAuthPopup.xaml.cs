/*
 * Closes a passcode popup with no result on cancel, or with the entered passcode on save.
 */
using InsightConnect.Common.Extensions;

namespace InsightConnect.Views.Popups;

public partial class PasscodeAuthPopup
{         
    public PasscodeAuthPopup()
	{
		InitializeComponent();
    }

    private void OnCancel(object sender, EventArgs e)
    {
        CloseAsync()
            .Await(ex => { throw ex; });
    }

    private void OnSave(object sender, EventArgs e)
    {
        // The passcode becomes the popup's result; the handler given to Await throws whatever
        // exception it receives.
        CloseAsync(passcodeView.Passcode)
            .Await(ex => { throw ex; });
    }
}
