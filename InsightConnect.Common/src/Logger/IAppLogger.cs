using System.Runtime.CompilerServices;

namespace InsightConnect.Common.Logger;

/// <summary>
/// Defines a logger interface for the consumer.
/// </summary>
public interface IAppLogger
{
    /// <summary>
    /// When the value of "true" is Enabled, and the value of "false" is Disabled the logger file.
    /// </summary>
    bool IsLogEnabled { get; }

    /// <summary>
    /// To Create the logger for first time App launch.
    /// </summary>
    void InitialiseLogger(string logHeader, string platformType, string filePath);

    /// <summary>
    /// To add or remove reference in AppLogger.
    /// </summary>
    /// <param name="isEnabled">parameter is used to add or remove reference.</param>
    void SetAppLogIsEnabled(bool isEnabled);

    /// <summary>
    /// Creates the debug logs message to Logger.
    /// </summary>
    /// <param name="message">To append the message to logger file.</param>
    /// <param name="callerFilePath">To get caller file path.</param>
    /// <param name="callerMemberName">To get caller method name.</param>
    /// <remarks>CallerMemberName: Allows you to obtain the method or property name of the caller to the method.
    /// CallerFilePath: Allows you to obtain the full path of the source file that contains the caller. This is the file path at the time of compile.</remarks>
    void DebugLog(string message, [CallerFilePath] string callerFilePath = "", [CallerMemberName] string callerMemberName = "");

    /// <summary>
    /// Creates the error logs message to Logger.
    /// </summary>
    /// <param name="message">To append the message to logger file.</param>
    /// <param name="callerFilePath">To get caller file path.</param>
    /// <param name="callerMemberName">To get caller method name.</param>
    /// <remarks>CallerMemberName: Allows you to obtain the method or property name of the caller to the method.
    /// CallerFilePath: Allows you to obtain the full path of the source file that contains the caller. This is the file path at the time of compile.</remarks>
    void ErrorLog(string message, [CallerFilePath] string callerFilePath = "", [CallerMemberName] string callerMemberName = "");

    /// <summary>
    /// Creates the information logs message to Logger.
    /// </summary>
    /// <param name="message">To append the message to logger file.</param>
    /// <param name="callerFilePath">To get caller file path.</param>
    /// <param name="callerMemberName">To get caller method name.</param>
    /// <remarks>CallerMemberName: Allows you to obtain the method or property name of the caller to the method.
    /// CallerFilePath: Allows you to obtain the full path of the source file that contains the caller. This is the file path at the time of compile.</remarks>
    void InformationLog(string message, [CallerFilePath] string callerFilePath = "", [CallerMemberName] string callerMemberName = "");

    /// <summary>
    /// Creates the warning logs message to Logger.
    /// </summary>
    /// <param name="message">To append the message to logger file.</param>
    /// <param name="callerFilePath">To get caller file path.</param>
    /// <param name="callerMemberName">To get caller method name.</param>
    /// <remarks>CallerMemberName: Allows you to obtain the method or property name of the caller to the method.
    /// CallerFilePath: Allows you to obtain the full path of the source file that contains the caller. This is the file path at the time of compile.</remarks>
    void WarningLog(string message, [CallerFilePath] string callerFilePath = "", [CallerMemberName] string callerMemberName = "");

    /// <summary>
    /// Creates the fatal logs message to Logger.
    /// </summary>
    /// <param name="message">To append the message to logger file.</param>
    /// <param name="callerFilePath">To get caller file path.</param>
    /// <param name="callerMemberName">To get caller method name.</param>
    /// <remarks>CallerMemberName: Allows you to obtain the method or property name of the caller to the method.
    /// CallerFilePath: Allows you to obtain the full path of the source file that contains the caller. This is the file path at the time of compile.</remarks>
    void FatalLog(string message, [CallerFilePath] string callerFilePath = "", [CallerMemberName] string callerMemberName = "");

    /// <summary>
    /// Liberates any resources used by the Logger instance.
    /// </summary>
    void LoggerCloseAndFlush();
}
