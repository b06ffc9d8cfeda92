namespace InsightConnect.Interfaces.DataServices.Database.DataStore;

/// <summary>
/// The stored error codes; the app registers it but reads the codes through ErrorCodeHelper.
/// </summary>
public interface IErrorCodeDataStore
{
}
