/*
 * Writes the app's diagnostic log through Serilog's global Log.Logger. InitialiseLogger builds an
 * asynchronous, buffered file sink that rolls daily and by size; Base64TextFormatter encodes its
 * lines and LogFileLifeCycle heads each new file. The level methods tag each message with the
 * calling file and member names. Nothing is written until SetAppLogIsEnabled(true), and
 * InitialiseLogger must run first because every instance uses the same global logger. FatalLog and
 * LoggerCloseAndFlush end file output for all instances until InitialiseLogger runs again.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.CompilerServices;
using Serilog;
using Serilog.Events;
using Serilog.Sinks.File;

namespace InsightConnect.Common.Logger;

public class AppLogger : IAppLogger
{
    /// <summary>
    /// At most ten log files are kept; Serilog deletes older ones.
    /// </summary>
    private readonly int _retainedFileCountLimit = 10;

    /// <summary>
    /// 5,242,880 bytes; once a file reaches this size a new one is started, because
    /// rollOnFileSizeLimit is true.
    /// </summary>
    private readonly long _fileSizeLimit = 5 * 1024 * 1024; // 5MB
    /// <summary>
    /// Read on every use, so it picks up whatever InitialiseLogger or CloseAndFlush last assigned.
    /// </summary>
    private Serilog.ILogger _logger => Log.Logger;

    /// <summary>
    /// Lazy builds the shared instance on first access to Current, thread-safe by default; the
    /// public constructor still allows other instances, and they all write through the same global
    /// logger.
    /// </summary>
    private static readonly Lazy<IAppLogger> _currentHolder = new(() => new AppLogger());
    public static IAppLogger Current => _currentHolder.Value;

    public bool IsLogEnabled { get; private set; }

    public void InitialiseLogger(string logHeader, string platformType, string filePath)
    {
        var flushInterval = new TimeSpan(0, 0, 5);
        CreateDirectory(filePath, "InsightConnectLog");
        // Serilog inserts the rolling period, and a sequence number on size rolls, before the
        // extension, so the names on disk differ from this template.
        var appLogFileName = Path.Combine(filePath, "InsightConnectLog", $"IC_{platformType}_AppLog_.log");
            // With buffered output and a five-second flush interval, entries can sit in memory
            // that long; the async wrapper keeps file I/O off the calling thread.
            Log.Logger = new LoggerConfiguration()
            .WriteTo.Async(a =>
            a.File(
                new Base64TextFormatter(),
                appLogFileName,
                fileSizeLimitBytes: _fileSizeLimit,
                buffered: true,
                shared: false,
                flushToDiskInterval: flushInterval,
                rollingInterval: RollingInterval.Day,
                rollOnFileSizeLimit: true,
                retainedFileCountLimit: _retainedFileCountLimit,
                encoding: Encoding.UTF8,
                hooks: new LogFileLifeCycle(logHeader)
            ))
            .CreateLogger();
    }

    public void SetAppLogIsEnabled(bool isEnabled) => IsLogEnabled = isEnabled;

    public void DebugLog(string message,
        [CallerFilePath] string callerFilePath = "",
        [CallerMemberName] string callerMemberName = "")
    {
        WriteToLogFile(LogEventLevel.Debug, message, callerFilePath, callerMemberName);
    }

    public void ErrorLog(string message,
        [CallerFilePath] string callerFilePath = "",
        [CallerMemberName] string callerMemberName = "")
    {
        WriteToLogFile(LogEventLevel.Error, message, callerFilePath, callerMemberName);
    }

    public void InformationLog(string message,
        [CallerFilePath] string callerFilePath = "",
        [CallerMemberName] string callerMemberName = "")
    {
        WriteToLogFile(LogEventLevel.Information, message, callerFilePath, callerMemberName);
    }

    public void WarningLog(string message,
        [CallerFilePath] string callerFilePath = "",
        [CallerMemberName] string callerMemberName = "")
    {
        WriteToLogFile(LogEventLevel.Warning, message, callerFilePath, callerMemberName);
    }

    public void FatalLog(string message,
        [CallerFilePath] string callerFilePath = "",
        [CallerMemberName] string callerMemberName = "")
    {
        WriteToLogFile(LogEventLevel.Fatal, message, callerFilePath, callerMemberName);
        // Flushes at once so the fatal entry reaches disk even if the process ends right after;
        // later calls write nothing to the file until InitialiseLogger runs again.
        LoggerCloseAndFlush();
    }

    public void LoggerCloseAndFlush()
    {
        Log.CloseAndFlush();
    }

    private void CreateDirectory(string filePath, string folder)
    {
        var folderPath = Path.Combine(filePath, folder);

        if (!Directory.Exists(folderPath))
        {
            Directory.CreateDirectory(folderPath);
        }
    }

    private void WriteToLogFile(LogEventLevel logEventLevel, string message, string callerFilePath,
        string callerMemberName)
    {
        const int RequiredLength = 30;
        // Backslashes become the platform separator so a caller path recorded on Windows still
        // yields just the file name elsewhere, e.g. C:\src\AppLogger.cs gives AppLogger.
        var className = Path.GetFileNameWithoutExtension(callerFilePath.Replace('\\', Path.DirectorySeparatorChar));
        var text = $"{GetRequiredLengthString(className, RequiredLength)} | {GetRequiredLengthString(callerMemberName, RequiredLength)} | {message}";

        // When logging is disabled the entry is dropped here, whatever its level.
        if (!IsLogEnabled)
        {
            return;
        }

        // Only these five levels are written; any other LogEventLevel is ignored.
        switch (logEventLevel)
        {
            case LogEventLevel.Debug:
                _logger.Debug(text);
                break;

            case LogEventLevel.Information:
                _logger.Information(text);
                break;

            case LogEventLevel.Warning:
                _logger.Warning(text);
                break;

            case LogEventLevel.Error:
                _logger.Error(text);
                break;

            case LogEventLevel.Fatal:
                _logger.Fatal(text);
                break;
        }
    }

    /// <summary>
    /// Pads or cuts to a fixed width so the class and member columns line up: a 9-character name
    /// gets 21 trailing spaces, and a 35-character one loses its last 5.
    /// </summary>
    private string GetRequiredLengthString(string text, int requiredLength)
    {
        if (text.Length <= requiredLength)
        {
            return text.PadRight(requiredLength);
        }
        else
        {
            return text.Substring(0, requiredLength);
        }
    }
}
