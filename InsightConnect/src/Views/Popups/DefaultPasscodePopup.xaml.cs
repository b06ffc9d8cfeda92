/*
 * Shows a popup whose result is false when the user closes it and true when they choose to change
 * the passcode. Only the close path saves a preference, keyed "CanShowDefaultPopup".
 */
namespace InsightConnect.Views.Popups
{
    using System;
    using CommunityToolkit.Maui.Views;
    using CommunityToolkit.Mvvm.ComponentModel;
    using InsightConnect.Common.Extensions;
    using InsightConnect.Interfaces.Services;
    using InsightConnect.Services;

    /// <summary>
    /// Interaction logic for DefaultPasscodePopup.xaml.
    /// </summary>
    public partial class DefaultPasscodePopup : Popup<bool>
    {
        private IPreferenceService _preferenceService;

        /// <summary>
        /// Initializes a new instance of the <see cref="DefaultPasscodePopup" /> class.
        /// </summary>
        public DefaultPasscodePopup()
        {
            this.InitializeComponent();
            this._preferenceService = ServicesProvider.GetService<IPreferenceService>();
        }

        private void OnCloseClicked(object sender, EventArgs e)
        {
            // The checkbox value is inverted before saving, so a checked box stores false.
            _preferenceService.Set("CanShowDefaultPopup", !checkbox.IsChecked, null);
            // The handler rethrows any exception raised while closing the popup.
            CloseAsync(false).Await(ex => { throw ex; });
        }

        private void OnChangePasscodeClicked(object sender, EventArgs e)
        {
            // This path leaves the preference unchanged, whatever the checkbox state.
            CloseAsync(true).Await(ex => { throw ex; });
        }
    }
}
