/*
 * Starts the MAUI app by forcing the dark theme and applying the stored language in the
 * constructor, which runs before CreateWindow builds the shell window.
 */
using System.Globalization;
using InsightConnect.Interfaces.DataServices.Database;
using InsightConnect.Interfaces.Services;
using InsightConnect.Localization;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;

namespace InsightConnect;

public partial class App : Microsoft.Maui.Controls.Application
{
    private readonly IDatabaseManager _databaseManager;

    public App(IPreferenceService preferenceService, IDatabaseManager databaseManager)
    {
        InitializeComponent();

        _databaseManager = databaseManager;
        Current!.UserAppTheme = AppTheme.Dark;

        // Falls back to "en" when no language is stored. The stored value must be a culture name
        // that CultureInfo accepts, or construction throws.
        var currentLanguage = preferenceService.Get("SelectedLanguage", "en");
        LocalizationResourceManager.Current.CurrentCulture = new CultureInfo(currentLanguage);
    }

    protected override Window CreateWindow(IActivationState? activationState)
    {
        var window = new Window(new AppShell());

        // Equal minimum and maximum sizes fix Windows and Mac windows at 1100 by 700, so they
        // cannot be resized. Other platforms keep their default window size.
        if (DeviceInfo.Platform == DevicePlatform.WinUI || DeviceInfo.Platform == DevicePlatform.MacCatalyst)
        {
            window.MinimumWidth = 1100;
            window.MaximumWidth = 1100;
            window.MinimumHeight = 700;
            window.MaximumHeight = 700;
        }

        return window;
    }
}
