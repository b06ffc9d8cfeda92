// Stands in for the torque tool: the simulated tool's process, its serial line and its console.
using System.Runtime.InteropServices;
using InsightConnect.Common.Enums;
using ToolSimulator;

const string Usage = "usage: ToolSimulator qx|rts|clutch|accessory [port-path]   (defaults: $INSIGHT_TOOL_FAMILY, $INSIGHT_TOOL_PORT)";
const string Commands = "commands: eor [pass|fail] | drop | plug | mute | unmute | paired on|off | passcode <code>|off | display <major> | model <number> | quit";

var family = (args.ElementAtOrDefault(0) ?? Environment.GetEnvironmentVariable("INSIGHT_TOOL_FAMILY"))?.ToLowerInvariant();
var portPath = args.ElementAtOrDefault(1) ?? Environment.GetEnvironmentVariable("INSIGHT_TOOL_PORT");
SimulatedTool? tool = family switch
{
    "qx" => new QxTool(ToolFamily.QX),
    "accessory" => new QxTool(ToolFamily.Accessory),
    "rts" => new RtsTool(ToolFamily.Revolution),
    "clutch" => new RtsTool(ToolFamily.ClutchTool),
    _ => null,
};
if (tool is null || string.IsNullOrEmpty(portPath))
{
    Console.Error.WriteLine(Usage);
    return 2;
}

var line = new Pty(portPath);
var gate = new Lock();
var isMuted = false;
line.Open();
// Stopping the tool unplugs it.
using var onTerminate = PosixSignalRegistration.Create(PosixSignal.SIGTERM, _ => line.Close());
using var onInterrupt = PosixSignalRegistration.Create(PosixSignal.SIGINT, _ => line.Close());
Console.WriteLine($"{family} tool on {line.LinkPath} -> {line.SlavePath}");
Console.WriteLine(Commands);

// Answers each request as it comes; a muted tool reads and drops them.
new Thread(() =>
{
    while (true)
    {
        var chunk = line.Read(200);
        if (chunk.Length == 0 || isMuted)
            continue;
        lock (gate)
        {
            try
            {
                foreach (var reply in tool.Receive(chunk))
                    line.Write(reply);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"not answered: {Convert.ToHexString(chunk)} ({ex.Message})");
            }
        }
    }
}) { IsBackground = true }.Start();

string? input;
while ((input = Console.ReadLine()?.Trim()) is not null and not "quit")
{
    var words = input.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    lock (gate)
    {
        try
        {
            Console.WriteLine(Run(words.ElementAtOrDefault(0), words.ElementAtOrDefault(1)));
        }
        catch (FormatException ex)
        {
            Console.WriteLine(ex.Message);
        }
    }
}

// Without a console the tool keeps serving until it is stopped.
if (input is null)
    Thread.Sleep(Timeout.Infinite);
line.Close();
return 0;

string Run(string? command, string? argument) => command switch
{
    "eor" => Send(tool.PushEor(argument != "fail")),
    "drop" => Drop(),
    "plug" => Plug(),
    "mute" => $"muted: {isMuted = true}",
    "unmute" => $"muted: {isMuted = false}",
    "paired" when argument is "on" or "off" => tool.SetControllerPaired(argument == "on") ? $"controller paired: {argument}" : "no such flag on this family",
    "display" when tool is QxTool qxTool && int.TryParse(argument, out var major) => qxTool.SetDisplayVersion(major),
    "model" when tool is QxTool qxTool && argument is not null => qxTool.SetModelNumber(argument),
    "model" when tool is RtsTool rtsTool && argument is not null => rtsTool.SetModelNumber(argument),
    "passcode" when argument is not null => tool.SetPasscode(argument == "off" ? null : argument) ? $"passcode: {argument}" : "no passcode on this family",
    null => string.Empty,
    _ => Commands,
};

string Send(byte[] eor)
{
    line.Write(eor);
    return $"eor sent: {Convert.ToHexString(eor)}";
}

string Drop()
{
    line.Close();
    return $"dropped: {line.LinkPath} removed";
}

string Plug()
{
    if (!line.IsOpen)
        line.Open();
    return $"plugged: {line.LinkPath} -> {line.SlavePath}";
}
