/*
 * Checks, and requests when needed, the Bluetooth, location and storage permissions.
 */
namespace InsightConnect.Interfaces.Services;

public interface IPermissionService
{
    Task<bool> CheckAndRequestBluetoothPermissions();

    Task<bool> CheckAndRequestLocationPermission();

    Task<bool> CheckAndRequestStoragePermission();
}
