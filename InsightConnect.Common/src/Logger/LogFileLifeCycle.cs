/*
 * Gives each new log file a two-line base64 preamble: the file's name and the header passed to
 * AppLogger.InitialiseLogger, both encoded the same way as the entries.
 */
using System.IO;
using System.Text;
using Serilog.Sinks.File;

namespace InsightConnect.Common.Logger;

class LogFileLifeCycle : FileLifecycleHooks
{
    private readonly string _logHeader;

    public LogFileLifeCycle(string logHeader)
    {
        _logHeader = logHeader;
    }

    public override Stream OnFileOpened(string path, Stream underlyingStream, Encoding encoding)
    {
        // Only an empty stream gets the preamble, so a file reopened with existing content is not
        // headed again.
        if (underlyingStream.Length == 0)
        {
            // leaveOpen keeps the sink's stream usable after this writer is disposed.
            using (var writer = new StreamWriter(underlyingStream, encoding, bufferSize: 1024, leaveOpen: true))
            {
                writer.WriteLine(Base64TextFormatter.GetBase64String(("File name : " + Path.GetFileName(path))));
                writer.WriteLine(Base64TextFormatter.GetBase64String(_logHeader));
                writer.Flush();
                underlyingStream.Flush();
            }
        }

        return base.OnFileOpened(path, underlyingStream, encoding);
    }
}
