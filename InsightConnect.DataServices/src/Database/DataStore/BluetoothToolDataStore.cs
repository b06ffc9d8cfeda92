/*
 * Keeps remembered Bluetooth tools in the database through IDatabaseManager: it lists them most
 * recently used first, saves by inserting or updating depending on the Id, and deletes by Id. Save
 * and delete catch SQLite errors, log them and return false, so callers only see success or
 * failure.
 */
using InsightConnect.Common.Logger;
using InsightConnect.Interfaces.DataServices.Database;
using InsightConnect.Interfaces.DataServices.Database.DataStore;
using InsightConnect.Models.Database;
using SQLite;

namespace InsightConnect.DataServices.Database.DataStore;

/// <summary>
/// The remembered Bluetooth tools, written with the model's own SQL.
/// </summary>
public class BluetoothToolDataStore(IDatabaseManager databaseManager) : IBluetoothToolDataStore
{
    private readonly IDatabaseManager _databaseManager = databaseManager;

    public Task<List<BluetoothTool>> GetBluetoothTools()
        => _databaseManager.QueryAsync<BluetoothTool>("SELECT * FROM BluetoothTool ORDER BY LastUsed DESC");

    /// <summary>
    /// A new tool (Id 0) is inserted and takes its new Id, so saving it again updates the same row.
    /// </summary>
    public async Task<bool> SaveBluetoothTool(BluetoothTool bluetoothTool)
    {
        try
        {
            if (bluetoothTool.Id == 0)
            {
                // The new row's Id is stored on the model. An insert that yields 0 leaves the tool
                // unsaved and returns false.
                bluetoothTool.Id = await _databaseManager.InsertAsync(bluetoothTool.GetInsertSql(), bluetoothTool.GetInsertParameters()).ConfigureAwait(false);
                return bluetoothTool.Id > 0;
            }

            // True only when a row changed, so updating a tool whose row is gone gives false.
            return await _databaseManager.ExecuteAsync(bluetoothTool.GetUpdateSql(), bluetoothTool.GetUpdateParameters()).ConfigureAwait(false) > 0;
        }
        catch (SQLiteException ex)
        {
            AppLogger.Current.ErrorLog($"Saving bluetooth tool failed : {ex.Message}");
            return false;
        }
    }

    public async Task<bool> DeleteBluetoothTool(BluetoothTool bluetoothTool)
    {
        try
        {
            // A tool that was never saved (Id 0) matches no row and gives false.
            return await _databaseManager.ExecuteAsync("DELETE FROM BluetoothTool WHERE Id = ?", bluetoothTool.Id).ConfigureAwait(false) > 0;
        }
        catch (SQLiteException ex)
        {
            AppLogger.Current.ErrorLog($"Deleting bluetooth tool failed : {ex.Message}");
            return false;
        }
    }
}
