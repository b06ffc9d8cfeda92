using InsightConnect.Models.Database;

namespace InsightConnect.Interfaces.DataServices.Database.DataStore;

/// <summary>
/// The Bluetooth tools the app remembers.
/// </summary>
public interface IBluetoothToolDataStore
{
    /// <summary>
    /// Most recently used first.
    /// </summary>
    Task<List<BluetoothTool>> GetBluetoothTools();

    /// <summary>
    /// Inserts a new tool (Id 0) or updates a stored one.
    /// </summary>
    Task<bool> SaveBluetoothTool(BluetoothTool bluetoothTool);

    Task<bool> DeleteBluetoothTool(BluetoothTool bluetoothTool);
}
