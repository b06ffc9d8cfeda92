using InsightConnect.Interfaces.Services;
using InsightConnect.Models.Communications;

namespace InsightConnect.Interfaces.Communications;

public interface IWifiService
{
    /// <summary>
    /// The Wi-Fi networks in range.
    /// </summary>
    Task<IList<IRDevice>> GetDevices(ILocalizationService localizationService);
}
