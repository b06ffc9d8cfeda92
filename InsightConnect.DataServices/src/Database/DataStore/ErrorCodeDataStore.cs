using InsightConnect.Interfaces.DataServices.Database;
using InsightConnect.Interfaces.DataServices.Database.DataStore;

namespace InsightConnect.DataServices.Database.DataStore;

/// <summary>
/// The ErrorCode table's store. Nothing reads it yet: the error code lists come from ErrorCodeHelper.
/// </summary>
public class ErrorCodeDataStore(IDatabaseManager databaseManager) : IErrorCodeDataStore
{
    private readonly IDatabaseManager _databaseManager = databaseManager;
}
