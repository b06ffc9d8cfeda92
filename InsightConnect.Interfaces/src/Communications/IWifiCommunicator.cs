/*
 * The Wi-Fi transport; it adds no members to IBaseCommunicator.
 */
namespace InsightConnect.Interfaces.Communications;

public interface IWifiCommunicator : IBaseCommunicator
{
}
