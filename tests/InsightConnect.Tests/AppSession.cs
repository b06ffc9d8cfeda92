using System.Diagnostics;
using System.Text;

namespace InsightConnect.Tests;

/// <summary>
/// The program as stubs/start.sh joins it: the simulated tool (or none) and the app in the HeadlessHost with the port
/// setting, the modem-line shim inherited from the test host, and its own data folder. Lines are typed at the host and
/// its screen is read back. INSIGHT_HOST names the host's build (generated runsettings).
/// </summary>
public sealed class AppSession : IDisposable
{
    public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(40);
    private readonly Process _host = new();
    private readonly StringBuilder _screen = new();
    private int _read;

    private AppSession(ToolProcess? tool)
    {
        Tool = tool;
        DataFolder = Path.Combine(Path.GetTempPath(), $"insight-data-{Guid.NewGuid():N}");
    }

    /// <summary>
    /// The simulated tool, or null when the app runs without one.
    /// </summary>
    public ToolProcess? Tool { get; }

    /// <summary>
    /// The app's data folder (INSIGHT_DATA): preferences, app data and cache.
    /// </summary>
    public string DataFolder { get; }

    /// <summary>
    /// Starts the app with a simulated tool of <paramref name="family"/> (qx, rts, clutch, accessory) or none, and
    /// waits for the dashboard.
    /// </summary>
    public static async Task<AppSession> StartAsync(string? family)
    {
        var session = new AppSession(family is null ? null : await ToolProcess.StartAsync(family));
        try
        {
            await session.StartHostAsync(family);
            return session;
        }
        catch
        {
            session.Dispose();
            throw;
        }
    }

    private async Task StartHostAsync(string? family)
    {
        var start = new ProcessStartInfo("dotnet", [Environment.GetEnvironmentVariable("INSIGHT_HOST")!])
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
        };
        start.Environment["INSIGHT_DATA"] = DataFolder;
        // The user's own folders (Documents, where files are saved) lie in the data folder too.
        start.Environment["HOME"] = DataFolder;
        start.Environment["INSIGHT_TOOL_PORT"] = Tool?.PortPath ?? Path.Combine(DataFolder, "no-tool");
        start.Environment["INSIGHT_TOOL_FAMILY"] = family ?? string.Empty;
        // The machine's Wi-Fi networks (the WiFi adapter stand-in's setting file); Wi-Fi is on once a test writes it.
        start.Environment["INSIGHT_WIFI_NETWORKS"] = Path.Combine(DataFolder, "wifi-networks.json");
        _host.StartInfo = start;
        _host.OutputDataReceived += (_, e) => Append(e.Data);
        _host.ErrorDataReceived += (_, e) => Append(e.Data);
        _host.Start();
        _host.BeginOutputReadLine();
        _host.BeginErrorReadLine();
        await WaitForAsync("lines: go");
    }

    /// <summary>
    /// Starts the app with a simulated tool and connects to it from the dashboard over USB.
    /// </summary>
    public static async Task<AppSession> ConnectAsync(string family)
    {
        var session = await StartAsync(family);
        try
        {
            session.Send("run Connection");
            await session.ShowUntilAsync("IsToolConnected = True");
            return session;
        }
        catch
        {
            session.Dispose();
            throw;
        }
    }

    private void Append(string? line)
    {
        if (line is null)
            return;
        lock (_screen)
            _screen.AppendLine(line);
    }

    /// <summary>
    /// Types a line at the app.
    /// </summary>
    public void Send(string line) => _host.StandardInput.WriteLine(line);

    /// <summary>
    /// Waits until the screen shows <paramref name="text"/> after what was already read; returns the screen up to and
    /// including it and reads past it.
    /// </summary>
    public async Task<string> WaitForAsync(string text)
    {
        var stopwatch = Stopwatch.StartNew();
        while (true)
        {
            lock (_screen)
            {
                var screen = _screen.ToString();
                var index = screen.IndexOf(text, _read, StringComparison.Ordinal);
                if (index >= 0)
                {
                    var shown = screen[_read..(index + text.Length)];
                    _read = index + text.Length;
                    return shown;
                }
                if (stopwatch.Elapsed > Timeout || _host.HasExited)
                    throw new TimeoutException($"'{text}' not shown; the screen since the last read:\n{screen[_read..]}");
            }
            await Task.Delay(50);
        }
    }

    /// <summary>
    /// Types a line and waits until the screen shows <paramref name="expected"/>.
    /// </summary>
    public Task<string> DoAsync(string line, string expected)
    {
        Send(line);
        return WaitForAsync(expected);
    }

    /// <summary>
    /// Prints the page until it shows <paramref name="expected"/> (work the page started may still be going on);
    /// returns that print.
    /// </summary>
    public async Task<string> ShowUntilAsync(string expected)
    {
        var stopwatch = Stopwatch.StartNew();
        while (true)
        {
            var page = await DoAsync("show", "  commands:");
            if (page.Contains(expected, StringComparison.Ordinal))
                return page;
            if (stopwatch.Elapsed > Timeout)
                throw new TimeoutException($"'{expected}' not shown; the last page:\n{page}");
            await Task.Delay(500);
        }
    }

    public void Dispose()
    {
        try
        {
            Send("quit");
            if (!_host.WaitForExit(5000))
                _host.Kill(entireProcessTree: true);
        }
        catch (Exception ex) when (ex is InvalidOperationException or IOException)
        {
            // Already gone.
        }
        _host.Dispose();
        Tool?.Dispose();
        if (Directory.Exists(DataFolder))
            Directory.Delete(DataFolder, recursive: true);
    }
}
