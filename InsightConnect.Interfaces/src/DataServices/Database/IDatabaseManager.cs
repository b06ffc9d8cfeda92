namespace InsightConnect.Interfaces.DataServices.Database;

/// <summary>
/// The app's SQLite database; SQL takes its values as positional ? parameters.
/// </summary>
public interface IDatabaseManager
{
    Task<List<T>> QueryAsync<T>(string sql, params object[] args) where T : new();

    /// <summary>
    /// Returns the number of rows changed.
    /// </summary>
    Task<int> ExecuteAsync(string sql, params object[] args);

    /// <summary>
    /// Runs an INSERT and returns the new row's Id.
    /// </summary>
    Task<int> InsertAsync(string sql, params object[] args);
}
