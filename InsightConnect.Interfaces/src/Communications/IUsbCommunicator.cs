/*
 * The USB transport; it adds no members to IBaseCommunicator.
 */
namespace InsightConnect.Interfaces.Communications;

public interface IUsbCommunicator : IBaseCommunicator
{
}
