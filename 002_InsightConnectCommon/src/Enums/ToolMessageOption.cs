namespace InsightConnect.Common.Enums;

/// <summary>
/// Options that can be passed when sending a message to the tool.
/// </summary>
/// <remarks>
/// Use [Flags] attribute to allow bitwise operations such as FlagA | FlagB or Flags.FlagB
/// </remarks>
[Flags]
public enum ToolMessageOption
{
    /// <summary>
    /// Each flag is a distinct power of two, so flags combine with a bitwise OR, for example
    /// ForceRetry | CanLogPacket gives 9.
    /// </summary>
    None = 0,

    // When sending a message to the Tool, if the operation fails, you can choose whether to forcefully retry in addition to the default retry behavior.
    ForceRetry = 1,

    // When you send a message to the Tool, it can decide whether to retry based on some criteria (for example: Skip retrying if you are on the Main Page)
    CanDoRetry = 2,

    // Force the app to write a message to the tool even if the communication is local(QCX Controller communication)
    ForceWrite = 4,

    // Log the message to the app logs
    // This will not log retry messages.
    CanLogPacket = 8,

    // Ignore the state of IsToolPaired when sending messages to the tool.
    // This is typically used when messages are sent before the pairing process is completed.
    IgnoreControllerPaired = 16,
}
