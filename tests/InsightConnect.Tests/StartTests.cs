/*
 * Drives the whole program as a text session: each test starts the app, sometimes with a simulated
 * tool of one family, types commands at it and checks the text it prints back. The tests cover
 * start-up with no tool, connecting and then disconnecting, a write refused while the tool is
 * paired, and the passcode prompt that guards a write.
 */
namespace InsightConnect.Tests;

/// <summary>
/// The program from its start (HeadlessHost and ToolSimulator, as stubs/start.sh joins them).
/// </summary>
public class StartTests
{
    [Fact]
    public async Task AppStartsOnTheDashboardWithoutATool()
    {
        // No family is given here, and the dashboard is expected to report that no tool is
        // connected.
        using var app = await AppSession.StartAsync(null);
        var screen = await app.DoAsync("show", "  commands:");
        Assert.Contains("(DashboardPage)", screen);
        Assert.Contains("IsToolConnected = False", screen);
    }

    [Theory]
    [InlineData("qx", "ToolFamily = QX", "QXX2PT20PFH10", "Q2400117")]
    [InlineData("rts", "ToolFamily = Revolution", "RHTC0240CR5A0", "R2400117")]
    public async Task ConnectingOverUsbShowsTheToolAndItsInfoUntilDisconnected(string family, string shown, string model, string serial)
    {
        // Unlike StartAsync in the paired test, no separate run Connection is typed before the
        // tool family is checked.
        using var app = await AppSession.ConnectAsync(family);
        Assert.Contains(shown, await app.DoAsync("show", "  commands:"));

        var info = await app.DoAsync("go ToolInfoPage", "  commands:");
        Assert.Contains($"Value={model}, Id=0, Title=Model number", info);
        Assert.Contains($"Value={serial}, Id=0, Title=Serial number", info);

        await app.DoAsync("go //DashboardPage", "  commands:");
        // Running Connection a second time, on a connected tool, is expected to end the
        // connection.
        app.Send("run Connection");
        await app.ShowUntilAsync("IsToolConnected = False");
    }

    [Theory]
    [InlineData("qx", "GeneralSetupPage", "LocationId", "0001", "0042")]
    [InlineData("rts", "RtsGeneralSetupPage", "SleepTimeout", "1", "300")]
    public async Task AWriteIsRefusedWhileTheToolIsPairedToAController(string family, string page, string field, string old, string value)
    {
        using var app = await AppSession.StartAsync(family);
        // Pairing is switched on at the simulator before the app connects, so the warning already
        // appears during the connection and is answered with 1.
        app.Tool!.Send("paired on");
        await app.DoAsync("run Connection", "The tool is paired to a controller");
        app.Send("1");

        await OpenSetupAsync(app, page);
        Save(app, field, value);
        await app.WaitForAsync("The tool is paired to a controller");
        // Answering 1 to the same warning during the save ends in a failed save, and the page read
        // again below must still show the old value.
        await app.DoAsync("1", "Save tool data failed");

        Assert.Contains($"{field} = {{ErrorMessage=null, Value={old},", await OpenSetupAsync(app, page));
    }

    [Theory]
    [InlineData("qx", "GeneralSetupPage", "LocationId", "0001", "0042")]
    [InlineData("rts", "RtsGeneralSetupPage", "SleepTimeout", "1", "300")]
    public async Task AWriteAsksForThePasscodeAndOnlyTheRightOneWrites(string family, string page, string field, string old, string value)
    {
        using var app = await AppSession.ConnectAsync(family);
        // The passcode is set at the tool after the app has read the settings once; the next read must see it.
        await OpenSetupAsync(app, page);
        app.Tool!.Send("passcode 1A2B");
        await app.Tool.WaitForAsync("passcode: 1A2B");

        await OpenSetupAsync(app, page);
        Save(app, field, value);
        // 1111 is not the passcode set at the tool, so it fails; Cancel then abandons the save,
        // and the value read back stays the old one.
        await app.DoAsync("1111", "Passcode auth failed");
        await app.DoAsync("Cancel", "Save tool data failed");
        Assert.Contains($"{field} = {{ErrorMessage=null, Value={old},", await OpenSetupAsync(app, page));

        Save(app, field, value);
        // The lower-case 1a2b is accepted against the 1A2B set at the tool, so the check does not
        // depend on letter case.
        await app.DoAsync("1a2b", "Save tool data successful");
        Assert.Contains($"{field} = {{ErrorMessage=null, Value={value},", await OpenSetupAsync(app, page));
    }

    /// <summary>
    /// Opens the family's setup page through the tool setup landing page, which reads the settings from the tool.
    /// </summary>
    private static async Task<string> OpenSetupAsync(AppSession app, string page)
    {
        // Visiting the landing page first on every call is what makes the page opened next show
        // the tool's current values rather than those from an earlier read.
        await app.DoAsync("go ///ToolSetupPage", "  commands:");
        return await app.DoAsync($"go {page}", "  commands:");
    }

    private static void Save(AppSession app, string field, string value)
    {
        // Save only types these three lines and returns, so each caller waits itself for the
        // prompt or toast that the save produces.
        app.Send("run Edit");
        app.Send($"set {field}.Value {value}");
        app.Send("run Save");
    }
}
