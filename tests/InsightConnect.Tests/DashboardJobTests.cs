/*
 * Runs the app from its start through an AppSession, sending text commands and waiting for printed
 * screens, then checks section routes, printed properties and the files the app writes. Routes
 * reduces the last printed page or menu to its section routes, so a whole set of tiles or menu
 * entries compares as one space-separated string. StoredBluetoothTools reads the app's SQLite file
 * directly to see what the Bluetooth pages stored. ConnectOverBluetoothAsync holds the scan,
 * select and confirm sequence that both Bluetooth tests begin with. Each test owns its session
 * through a using declaration, so the session is disposed even when an assertion fails.
 */
using System.Diagnostics;
using System.Text.RegularExpressions;
using InsightConnect.Models.Database;
using SQLite;

namespace InsightConnect.Tests;

/// <summary>
/// From the program's start: dashboard and menu, the live EOR banner, tool information, Bluetooth tools (and the
/// data store on its SQLite file), app settings, virtual mode and about.
/// </summary>
public class DashboardJobTests
{
    /// <summary>
    /// Dashboard tile routes in printed order with no tool connected; the virtual mode tests expect
    /// these after the virtual tile, and for RTS before TorqueEstimatorPage.
    /// </summary>
    private const string OfflineTiles = "AppSettingPage ErrorCodePage AboutPage LoadPsetPage RestorePage";
    /// <summary>
    /// Menu routes in printed order with no tool connected, compared against Routes of a reprinted
    /// menu.
    /// </summary>
    private const string OfflineMenu = "DashboardPage ToolLogLandingPage AppSettingPage AboutPage";

    /// <summary>
    /// The routes of the sections in the last page or menu printed, in order.
    /// </summary>
    private static string Routes(string screen)
        => string.Join(' ', Regex.Matches(screen[Math.Max(0, screen.LastIndexOf("== ", StringComparison.Ordinal))..], @"TargetTypeRoute=(\w+)").Select(m => m.Groups[1].Value));

    /// <summary>
    /// The simulated tool's name in range: its port's name.
    /// </summary>
    private static string DeviceName(AppSession app) => Path.GetFileName(app.Tool!.PortPath);

    /// <summary>
    /// Opens the database read-only so the test never changes what the app wrote; the connection is
    /// disposed on return, so each call sees the rows present at that moment, and sqlite-net maps
    /// each row onto a BluetoothTool.
    /// </summary>
    private static List<BluetoothTool> StoredBluetoothTools(AppSession app)
    {
        using var db = new SQLiteConnection(Path.Combine(app.DataFolder, "AppData", "Database", "InsightConnect.db3"), SQLiteOpenFlags.ReadOnly);
        return db.Query<BluetoothTool>("SELECT * FROM BluetoothTool");
    }

    /// <summary>
    /// Scans from the Bluetooth page and connects to the simulated tool as a new tool.
    /// </summary>
    private static async Task<AppSession> ConnectOverBluetoothAsync(string family)
    {
        // Starts the session with the family's simulated tool but without connecting, because the
        // connection is made over Bluetooth below.
        var app = await AppSession.StartAsync(family);
        // The caller only receives the session on success, so any failing step must dispose it
        // here before rethrowing.
        try
        {
            await app.DoAsync("go BluetoothToolPage", "(BluetoothToolPage)");
            app.Send("run Scan");
            // The scan names the simulated tool after its port's file name; waiting for that name
            // makes sure ToolSelected picks a device that is already listed.
            await app.ShowUntilAsync($"Name={DeviceName(app)}");
            // Choosing a tool that is not yet known raises an alert, and sending "1" answers it
            // with the alert's option 1.
            await app.DoAsync($"run ToolSelected {DeviceName(app)}", "[alert]");
            app.Send("1");
            // The USB tile lists in the dashboard test have no BluetoothSettingPage route, so its
            // appearance marks the Bluetooth connection as complete.
            await app.ShowUntilAsync("TargetTypeRoute=BluetoothSettingPage");
            return app;
        }
        catch
        {
            app.Dispose();
            throw;
        }
    }

    /// <summary>
    /// For each family, checks the connected dashboard tiles, the menu routes and the model shown
    /// as ToolTitle; after disconnecting, both lists must fall back to the offline ones. An
    /// accessory tool has no pset section in either list.
    /// </summary>
    [Theory]
    [InlineData("qx", "QXX2PT20PFH10", "ActivePsetPage MorePsetPage ToolInfoPage ResultPage ErrorCodePage AppSettingPage AboutPage",
        "DashboardPage ActivePsetPage MorePsetPage ClonePage ToolLogLandingPage UtilitiesPage ToolSetupPage AppSettingPage AboutPage")]
    [InlineData("rts", "RHTC0240CR5A0", "RtsPsetPage ToolInfoPage ResultPage ErrorCodePage AppSettingPage AboutPage TorqueEstimatorPage",
        "DashboardPage RtsPsetPage ClonePage ToolLogLandingPage UtilitiesPage ToolSetupPage AppSettingPage AboutPage")]
    [InlineData("clutch", "QEC45PT", "ClutchPsetPage ToolInfoPage ResultPage AppSettingPage AboutPage",
        "DashboardPage ClutchPsetPage UtilitiesPage ClutchToolSetupPage AppSettingPage AboutPage")]
    [InlineData("accessory", "QC-STKL-4", "NetworkSettingPage ToolInfoPage AppSettingPage AboutPage",
        "DashboardPage UtilitiesPage AppSettingPage AboutPage")]
    public async Task DashboardAndMenuFollowTheConnectedToolAndGoBackOfflineOnDisconnect(string family, string model, string tiles, string menu)
    {
        using var app = await AppSession.ConnectAsync(family);
        // Waiting for "  commands:" makes sure the whole page has printed before Routes reads the
        // sections that follow its last "== ".
        Assert.Equal(tiles, Routes(await app.DoAsync("show", "  commands:")));
        var shell = await app.DoAsync("menu", "  commands:");
        Assert.Equal(menu, Routes(shell));
        Assert.Contains($"ToolTitle = {model}", shell);

        // While connected, "run Connection" disconnects; the tiles are read from the first printed
        // page that reports IsToolConnected = False.
        app.Send("run Connection");
        Assert.Equal(OfflineTiles, Routes(await app.ShowUntilAsync("IsToolConnected = False")));
        shell = await app.DoAsync("menu", "  commands:");
        Assert.Equal(OfflineMenu, Routes(shell));
        Assert.DoesNotContain(model, shell);
        // The offline menu must still navigate, shown by opening AboutPage through it.
        await app.DoAsync("menu run NavigateAppSection AboutPage", "(AboutPage)");
    }

    /// <summary>
    /// Each family prints its pushed cycle under its own property name, and the tool receives a
    /// family-specific acknowledgement text.
    /// </summary>
    [Theory]
    [InlineData("qx", "  Eor = {", "eor acknowledged")]
    [InlineData("rts", "  RtsEor = {", "eor acknowledged: 0100")]
    [InlineData("clutch", "  ClutchEor = {", "eor acknowledged: 0100")]
    public async Task CyclePushedByTheToolShowsOnAnyPageAndIsAcknowledged(string family, string result, string acknowledged)
    {
        const string Banner = "eor_check.png";
        using var app = await AppSession.ConnectAsync(family);
        // About is not a tool page, so the banner appearing there shows it can appear on any page;
        // the push is only sent once this page reports the connection.
        await app.DoAsync("run NavigateAppSection AboutPage", "(AboutPage)");
        await app.ShowUntilAsync("IsToolConnected = True");
        app.Tool!.Send("eor");
        // The banner is shown once it has slid in, and hidden once it has slid away.
        var page = await app.ShowUntilAsync($"  [{Banner}]");
        Assert.Contains("(AboutPage)", page);
        Assert.Contains(result, page);
        Assert.Contains("CanShowEor = True", page);
        // Waits on the tool side for the acknowledgement text, so the test fails if the app shows
        // the result but never answers the tool.
        await app.Tool.WaitForAsync(acknowledged);

        // The banner closes by itself; a tap on the next one opens that result.
        var closing = Stopwatch.StartNew();
        // A page can print CanShowEor = False while the banner image is still listed, so the test
        // reprints until the image is gone, failing once AppSession.Timeout has passed.
        while ((await app.ShowUntilAsync("CanShowEor = False")).Contains(Banner))
            Assert.True(closing.Elapsed < AppSession.Timeout, "The closed banner is still shown.");
        app.Tool.Send("eor");
        page = await app.ShowUntilAsync($"  [{Banner}]");
        await app.DoAsync($"tap {Banner}", "(ResultPage)");
        // First throws if no line starts with the family's result prefix; comparing the banner
        // page's line with the ResultPage's line shows the tap opened the result just pushed.
        string Result(string screen) => screen.Split('\n').First(line => line.StartsWith(result, StringComparison.Ordinal));
        Assert.Equal(Result(page), Result(await app.WaitForAsync("  commands:")));
    }

    /// <summary>
    /// Each tool's information arrives from the tool, so waiting for the serial number marks the
    /// page as filled before the model and detail values are checked.
    /// </summary>
    [Theory]
    [InlineData("qx", "Value=QXX2PT20PFH10", "Value=Q2400117", "Value=125.1.0.0")]
    [InlineData("rts", "Value=RHTC0240CR5A0", "Value=R2400117", "Value=00:00:00:02:31:49:01:17")]
    [InlineData("clutch", "Value=QEC45PT", "Value=C2400117", "Value=45 Nm")]
    [InlineData("accessory", "Value=QC-STKL-4", "Value=A2400117", "Value=2.0.0.0")]
    public async Task ToolInfoShowsWhatTheToolHolds(string family, string model, string serial, string detail)
    {
        using var app = await AppSession.ConnectAsync(family);
        app.Send("run NavigateAppSection ToolInfoPage");
        var page = await app.ShowUntilAsync(serial);
        Assert.Contains(model, page);
        Assert.Contains(detail, page);
    }

    /// <summary>
    /// After one Bluetooth connection the table holds exactly one row, named after the device and
    /// with ToolType 1; after disconnecting, a new scan lists the tool again on the Bluetooth page.
    /// </summary>
    [Fact]
    public async Task BluetoothToolIsRememberedInTheDatabaseAndListedAsRecent()
    {
        using var app = await ConnectOverBluetoothAsync("rts");
        var tool = Assert.Single(StoredBluetoothTools(app));
        Assert.Equal((DeviceName(app), 1), (tool.Name, tool.ToolType));

        app.Send("run Connection");
        await app.ShowUntilAsync("IsToolConnected = False");
        await app.DoAsync("go BluetoothToolPage", "(BluetoothToolPage)");
        var page = await app.ShowUntilAsync($"Name={DeviceName(app)}");
        Assert.Contains("      0: [1]", page);
        Assert.Contains("      1: []", page);
    }

    /// <summary>
    /// Tag name and colour are checked in the database right after saving, while keep-alive is only
    /// checked after reconnecting as a recent tool; Forget must then remove the row.
    /// </summary>
    [Fact]
    public async Task BluetoothToolSettingsSaveTagAndKeepAliveAndForgetTheTool()
    {
        using var app = await ConnectOverBluetoothAsync("qx");
        await app.DoAsync("run NavigateAppSection BluetoothSettingPage", "(BluetoothSettingPage)");
        await app.ShowUntilAsync("KeepAlive = False");
        app.Send("set BluetoothTool.TagName Line 3");
        app.Send("run TagColorSelect #D70060");
        app.Send("set KeepAlive true");
        // The database is only read once the save toast has appeared, so the write has finished by
        // then.
        await app.DoAsync("run Save", "[toast]");
        var tool = Assert.Single(StoredBluetoothTools(app));
        Assert.Equal(("Line 3", "#D70060"), (tool.TagName, tool.TagColor));

        // Connected again as a recent tool, the keep-alive is read back from the tool.
        await app.ShowUntilAsync("(DashboardPage)");
        app.Send("run Connection");
        await app.ShowUntilAsync("IsToolConnected = False");
        await app.DoAsync("go BluetoothToolPage", "(BluetoothToolPage)");
        app.Send("run Scan");
        // IsInRange=True shows the scan matched the remembered tool, which RecentToolSelected then
        // reconnects without the new-tool alert.
        await app.ShowUntilAsync("IsInRange=True");
        await app.DoAsync($"run RecentToolSelected {DeviceName(app)}", "[toast]");
        await app.ShowUntilAsync("TargetTypeRoute=BluetoothSettingPage");
        await app.DoAsync("run NavigateAppSection BluetoothSettingPage", "(BluetoothSettingPage)");
        Assert.Contains("TagName=Line 3", await app.ShowUntilAsync("KeepAlive = True"));

        // Forget asks for confirmation, which "1" answers; the row must be gone once the dashboard
        // shows again.
        await app.DoAsync("run Forget", "[alert]");
        app.Send("1");
        await app.WaitForAsync("(DashboardPage)");
        Assert.Empty(StoredBluetoothTools(app));
    }

    /// <summary>
    /// Runs without a tool, so only app preferences are involved; the choices must reach
    /// preferences.json and still show after leaving and reopening the settings page.
    /// </summary>
    [Fact]
    public async Task LanguageAndDefaultPasscodePopupChoicesAreSavedAndShownAgain()
    {
        using var app = await AppSession.StartAsync(null);
        await app.DoAsync("run NavigateAppSection AppSettingPage", "(AppSettingPage)");
        await app.ShowUntilAsync("SelectedLanguage = {Value=en");
        await app.DoAsync("set SelectedLanguage Français", "SelectedLanguage =");
        await app.DoAsync("set CanShowDefaultPopup false", "CanShowDefaultPopup =");
        // The file is read once the set command's reply has printed, so the preference has already
        // been written.
        Assert.Contains("\"SelectedLanguage\":\"fr\"", File.ReadAllText(Path.Combine(app.DataFolder, "preferences.json")));

        // The dashboard rebuilt its texts for the new language.
        await app.DoAsync("go ///DashboardPage", "(DashboardPage)");
        await app.ShowUntilAsync("ToolTypeTitle = Tool type");
        await app.DoAsync("go ///AppSettingPage", "(AppSettingPage)");
        Assert.Contains("CanShowDefaultPopup = False", await app.ShowUntilAsync("SelectedLanguage = {Value=fr"));
    }

    [Fact]
    public async Task DefaultPasscodePopupSwitchIsLockedWhileAnRtsToolIsConnected()
    {
        using var app = await AppSession.ConnectAsync("rts");
        await app.DoAsync("run NavigateAppSection AppSettingPage", "(AppSettingPage)");
        Assert.Contains("IsDefaultPopupSwitchEnabled = False", await app.ShowUntilAsync("IsToolConnected = True"));
    }

    /// <summary>
    /// Turning virtual mode on with the default QX type adds a PSetLandingPage tile ahead of the
    /// offline tiles; the configurator's chosen tool, torque and system must show in the landing
    /// title and persist when the configurator is opened again, with the system printed as Id=2.
    /// </summary>
    [Fact]
    public async Task VirtualModeWithQxEditsTheConfiguredTool()
    {
        using var app = await AppSession.StartAsync(null);
        await app.DoAsync("run NavigateAppSection AppSettingPage", "(AppSettingPage)");
        await app.DoAsync("set IsVirtualModeEnabled true", "IsVirtualModeEnabled =");
        await app.DoAsync("go ///DashboardPage", "(DashboardPage)");
        Assert.Equal("PSetLandingPage " + OfflineTiles, Routes(await app.ShowUntilAsync("TargetTypeRoute=PSetLandingPage")));

        app.Send("run NavigateAppSection PSetLandingPage");
        await app.ShowUntilAsync("VirtualToolTitle = 20V angle 10 Nm");
        await app.DoAsync("run VirtualConfig", "(ToolConfiguratorPage)");
        await app.ShowUntilAsync("SelectedTool = {Id=1,");
        await app.DoAsync("set SelectedTool 40V angle", "SelectedTool =");
        await app.DoAsync("set SelectedTorque 90 Nm", "SelectedTorque =");
        await app.DoAsync("set SelectedSystem ETS", "SelectedSystem =");
        await app.DoAsync("go ..", "(PSetLandingPage)");
        await app.ShowUntilAsync("VirtualToolTitle = 40V angle 90 Nm");
        await app.DoAsync("run VirtualConfig", "(ToolConfiguratorPage)");
        await app.ShowUntilAsync("SelectedSystem = {Id=2,");
    }

    /// <summary>
    /// RTS virtual mode adds its own tile and TorqueEstimatorPage, refuses a connection with a
    /// toast, and carries the chosen tool into its title; turning virtual mode off must restore the
    /// plain offline tiles.
    /// </summary>
    [Fact]
    public async Task VirtualModeWithRtsOffersItsToolAndTheEstimatorButNoConnection()
    {
        using var app = await AppSession.StartAsync(null);
        await app.DoAsync("run NavigateAppSection AppSettingPage", "(AppSettingPage)");
        await app.DoAsync("set IsVirtualModeEnabled true", "IsVirtualModeEnabled =");
        await app.DoAsync("set SelectedToolType Tool RTS", "SelectedToolType =");
        await app.DoAsync("go ///DashboardPage", "(DashboardPage)");
        var page = await app.ShowUntilAsync("TargetTypeRoute=RtsVirtualModePage");
        Assert.Equal("RtsVirtualModePage " + OfflineTiles + " TorqueEstimatorPage", Routes(page));
        await app.DoAsync("run Connection", "[toast] Virtual enabled");

        app.Send("run NavigateAppSection RtsVirtualModePage");
        await app.ShowUntilAsync("ToolConfiguratorTitle = RHTC02");
        await app.DoAsync("run ToolConfiguratorSelected", "(ToolConfiguratorPage)");
        await app.ShowUntilAsync("SelectedTool = {Id=1,");
        await app.DoAsync("set SelectedTool RHTC14", "SelectedTool =");
        await app.DoAsync("go ..", "(RtsVirtualModePage)");
        await app.ShowUntilAsync("ToolConfiguratorTitle = RHTC14");

        await app.DoAsync("go ///AppSettingPage", "(AppSettingPage)");
        await app.DoAsync("set IsVirtualModeEnabled false", "IsVirtualModeEnabled =");
        await app.DoAsync("go ///DashboardPage", "(DashboardPage)");
        // Lets the dashboard finish printing after the navigation, so the next "show" is answered
        // by the page as it is with virtual mode off.
        await app.WaitForAsync("  commands:");
        Assert.Equal(OfflineTiles, Routes(await app.DoAsync("show", "  commands:")));
    }

    [Fact]
    public async Task AboutOpensItsLinksAndSupportPageAndTheAppLogAfterFiveTaps()
    {
        using var app = await AppSession.StartAsync(null);
        await app.DoAsync("run NavigateAppSection AboutPage", "(AboutPage)");
        await app.ShowUntilAsync("AppVersion = Version 1.0.0");
        // DoAsync returns output up to the "[open] " marker and WaitForAsync returns the rest of
        // that line, so together they hold the whole target the section opened.
        foreach (var (section, link) in new[] { ("More information", "https://powertools."), ("Customer service", "mail to techsupport@"), ("Terms service", "/terms"), ("Tools help", "https://toolhelp.") })
            Assert.Contains(link, await app.DoAsync($"run SectionSelected {section}", "[open] ") + await app.WaitForAsync("\n"));
        await app.DoAsync("run SectionSelected Technical support", "(TechnicalSupportPage)");
        await app.ShowUntilAsync("support@vendor.example");
        await app.DoAsync("go ..", "(AboutPage)");
        await app.WaitForAsync("  commands:");

        // Sends four taps without waiting for replies; the "show" that follows proves the app is
        // still on About, and the fifth tap opens the log page.
        for (var tap = 1; tap < 5; tap++)
            app.Send("run NavigateAppLogger");
        Assert.Contains("(AboutPage)", await app.DoAsync("show", "  commands:"));
        await app.DoAsync("run NavigateAppLogger", "(AppLoggerPage)");
    }
}
