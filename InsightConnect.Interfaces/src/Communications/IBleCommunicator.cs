/*
 * The Bluetooth LE transport; it adds no members to IBaseCommunicator.
 */
namespace InsightConnect.Interfaces.Communications;

public interface IBleCommunicator : IBaseCommunicator
{
}
