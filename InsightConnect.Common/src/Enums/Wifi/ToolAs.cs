/*
 * Byte-backed role of the tool: Server is 0 and Client is 1.
 */
namespace InsightConnect.Common.Enums.Wifi;

public enum ToolAs : byte
{
    Server,
    Client,
}
