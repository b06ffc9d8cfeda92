using InsightConnect.Common.Constants;
using InsightConnect.Interfaces.DataServices.Database;
using InsightConnect.Interfaces.Services;
using SQLite;

namespace InsightConnect.DataServices.Database;

/// <summary>
/// Opens (or creates) the app's SQLite file in the app data Database folder and creates the tables
/// the database models' SQL writes to. The models carry no mapping attributes, so the tables are
/// made here from their columns. Every query waits for the tables first.
/// </summary>
public class DatabaseManager : IDatabaseManager
{
    #region Private Members

    private const string DatabaseFileName = "InsightConnect.db3";

    private static readonly string[] _createTableSql =
    [
        "CREATE TABLE IF NOT EXISTS BluetoothTool (Id INTEGER PRIMARY KEY AUTOINCREMENT, DeviceId TEXT, Name TEXT, TagName TEXT, LastUsed BIGINT, TagColor TEXT, ToolType INTEGER)",
        "CREATE TABLE IF NOT EXISTS ErrorCode (Id INTEGER PRIMARY KEY AUTOINCREMENT, Code TEXT, Value TEXT)"
    ];

    private readonly SQLiteAsyncConnection _connection;
    private readonly Task _initialisation;

    #endregion Private Members

    public DatabaseManager(IFileService fileService, IAppServices appServices)
    {
        fileService.CreateDirectory(FileConstants.DatabaseFolder);
        _connection = new SQLiteAsyncConnection(fileService.GetFilePath(FileConstants.DatabaseFolder, DatabaseFileName));
        _initialisation = _connection.RunInTransactionAsync(connection =>
        {
            foreach (var sql in _createTableSql)
                connection.Execute(sql);
        });
    }

    #region Public Methods

    public async Task<List<T>> QueryAsync<T>(string sql, params object[] args) where T : new()
    {
        await _initialisation.ConfigureAwait(false);
        return await _connection.QueryAsync<T>(sql, args).ConfigureAwait(false);
    }

    public async Task<int> ExecuteAsync(string sql, params object[] args)
    {
        await _initialisation.ConfigureAwait(false);
        return await _connection.ExecuteAsync(sql, args).ConfigureAwait(false);
    }

    /// <summary>
    /// Runs an INSERT and returns the new row's Id, read on the same connection before any other
    /// statement can run.
    /// </summary>
    public async Task<int> InsertAsync(string sql, params object[] args)
    {
        await _initialisation.ConfigureAwait(false);
        int id = 0;
        await _connection.RunInTransactionAsync(connection =>
        {
            connection.Execute(sql, args);
            id = (int)SQLite3.LastInsertRowid(connection.Handle);
        }).ConfigureAwait(false);
        return id;
    }

    #endregion Public Methods
}
