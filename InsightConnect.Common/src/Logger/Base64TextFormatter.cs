/*
 * Formats each Serilog event as a single base64 line, so the log file is not plain text and
 * multi-line messages or stack traces cannot break the one-entry-per-line layout.
 */
using System;
using System.IO;
using System.Text;
using InsightConnect.Common.Extensions;
using Serilog.Formatting;
using Serilog.Sinks.File;

namespace InsightConnect.Common.Logger;

public class Base64TextFormatter : ITextFormatter
{
    public static string GetBase64String(string input)
    {
        byte[] inputBytes = input.GetBytes();
        return Convert.ToBase64String(inputBytes);
    }

    public void Format(Serilog.Events.LogEvent logEvent, TextWriter output)
    {
        StringBuilder stringBuilder = new StringBuilder();
        // The level appears as its first three letters in upper case, e.g. Information as INF and
        // Warning as WAR; any exception text follows the message.
        stringBuilder.AppendFormat("{0:yyyy-MM-dd HH:mm:ss.fff zzz} [{1}] {2} {3}",
            logEvent.Timestamp,
            logEvent.Level.ToString().Substring(0, 3).ToUpper(),
            logEvent.RenderMessage(),
            logEvent.Exception?.ToString() ?? string.Empty);

        var base64String = GetBase64String(stringBuilder.ToString());
        output.WriteLine(base64String);
    }
}
