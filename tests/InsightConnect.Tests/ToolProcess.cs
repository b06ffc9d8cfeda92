using System.Diagnostics;

namespace InsightConnect.Tests;

/// <summary>
/// The simulated tool (stubs/ToolSimulator) as a child process on a pty linked at a temporary port path; its stdin takes
/// the simulator's typed lines (eor, drop, paired on …). INSIGHT_TOOL_SIMULATOR names its build (generated runsettings).
/// </summary>
public sealed class ToolProcess : IDisposable
{
    public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(15);
    private readonly Process _process = new();

    private ToolProcess(string family)
    {
        Family = family;
        PortPath = Path.Combine(Path.GetTempPath(), $"insight-tool-{Guid.NewGuid():N}");
        _process.OutputDataReceived += (_, e) => { lock (_output) _output.AppendLine(e.Data); };
    }

    public string Family { get; }

    public string PortPath { get; }

    public static async Task<ToolProcess> StartAsync(string family)
    {
        var tool = new ToolProcess(family);
        var started = new TaskCompletionSource();
        tool._process.StartInfo = new("dotnet", [Environment.GetEnvironmentVariable("INSIGHT_TOOL_SIMULATOR")!, family, tool.PortPath])
        {
            RedirectStandardInput = true, RedirectStandardOutput = true,
        };
        tool._process.OutputDataReceived += (_, e) => { if (e.Data?.Contains(" tool on ") == true) started.TrySetResult(); };
        tool._process.Start();
        tool._process.BeginOutputReadLine();
        await started.Task.WaitAsync(Timeout);
        return tool;
    }

    /// <summary>
    /// Types a line at the simulated tool.
    /// </summary>
    public void Send(string line) => _process.StandardInput.WriteLine(line);

    public void Dispose()
    {
        try
        {
            _process.Kill(entireProcessTree: true);
            _process.WaitForExit(Timeout);
        }
        catch (InvalidOperationException)
        {
            // Already gone.
        }
        _process.Dispose();
        File.Delete(PortPath);
    }

    private readonly System.Text.StringBuilder _output = new();

    /// <summary>
    /// Waits until the tool's console has shown <paramref name="text"/>.
    /// </summary>
    public async Task WaitForAsync(string text)
    {
        var stopwatch = Stopwatch.StartNew();
        while (true)
        {
            lock (_output)
                if (_output.ToString().Contains(text, StringComparison.Ordinal))
                    return;
            if (stopwatch.Elapsed > Timeout)
                throw new TimeoutException($"the tool did not show '{text}'");
            await Task.Delay(50);
        }
    }
}
