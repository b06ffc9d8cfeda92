/*
 * Reports Bluetooth permission as always granted and storage permission as never granted. Location
 * is granted outright on the older Windows builds; everywhere else it is checked and, if needed,
 * requested from the user.
 */
using InsightConnect.Interfaces.Services;
using Microsoft.Maui.ApplicationModel;

namespace InsightConnect.Services;
internal class PermissionService : IPermissionService
{
    private readonly IMainThreadService _mainThreadService;

    public PermissionService(IMainThreadService mainThreadService)
    {
        _mainThreadService = mainThreadService;
    }

    public Task<bool> CheckAndRequestBluetoothPermissions()
    {
        // bluetooth permissions not required for windows
        return Task.FromResult(true);
    }

    public Task<bool> CheckAndRequestLocationPermission()
    {
        if(OperatingSystem.IsWindows() && !OperatingSystem.IsWindowsVersionAtLeast(10, 0, 22000))
        {
            // location permission not required for win10 (build 19045) and lower
            return Task.FromResult(true);
        }

        // Status is checked first, so the user is prompted only when the permission is not already
        // granted. Both steps run on the main thread, and any status other than Granted after the
        // request yields false.
        return _mainThreadService.InvokeOnMainThreadAsync(async () =>
        {
            var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

            if (status == PermissionStatus.Granted)
                return true;

            status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();

            return status == PermissionStatus.Granted;
        });
    }

    public Task<bool> CheckAndRequestStoragePermission()
    {
        return Task.FromResult(false);
    }
}
