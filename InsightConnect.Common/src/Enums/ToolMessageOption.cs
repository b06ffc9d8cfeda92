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

    // Options the callers pass for the message layer; BasePageViewModel.SetToolMessage reads none of them.
    IgnoreQXTool = 1 << 5,
    IgnoreInitialHeartBeatCheck = 1 << 6,
    TraceSettingEnable = 1 << 7,
    DynamicInfo_10 = 1 << 8,
    Ack = 1 << 9,
    Nak = 1 << 10,
    Timeout = 1 << 11,
    AckWithResultCode = 1 << 12,
    DoMultiCast = 1 << 13,
    DoValidateResponse = 1 << 14,
    AwaitIndefinitely = 1 << 15,
    DoValidateByPacketType = 1 << 16,
    DisableMessageQueue = 1 << 17,
    Disconnection = 1 << 18,
    Fpw = 1 << 19,
    RejectRequestWhenSetPageReceived = 1 << 20,
    WiFiSetting = 1 << 21,
    WriteUserCalibration = 1 << 22,
    ReadUserCalibration = 1 << 23,
    SkipModeCheck = 1 << 24,
    SkipAliveCheck = 1 << 25,
    SkipValidation = 1 << 26,
    SkipDataInResponse = 1 << 27,
    SkipNackResponse = 1 << 28,
    SendCheckResponse = 1 << 29,
    IgnoreMessageEventResponseBusyState = 1 << 30,
    IgnoreBusy = 1 << 31,
}
