/*
 * Tests every tool setup section for the QX and RTS families and the accessory's network settings
 * by saving through the app and checking each value as it is read back. OpenToolSetupAsync starts
 * and connects a session and waits for the landing page's last section title. TypeAsync types
 * commands at the current page. SaveAndReopenAsync saves and returns to the same section so that
 * its values come from a new read of the tool. Some tests first give the simulator a Wi-Fi model
 * number and then wait for a Wi-Fi setup section.
 */
namespace InsightConnect.Tests;

/// <summary>
/// Tool setup from the program's start: each save ends on the simulated tool and is
/// read back through the app (the landing page and the network page read the tool again on each visit).
/// </summary>
public class ToolSetupJobTests
{
    /// <summary>
    /// The toast that ends a settings save; the passcode pages show a different toast, Save
    /// successful, and are awaited with that text instead.
    /// </summary>
    private const string Saved = "[toast] Save tool data successful";

    /// <summary>
    /// Connects, opens tool setup from the menu and waits for its sections.
    /// </summary>
    private static async Task<AppSession> OpenToolSetupAsync(string family, string lastSection, string? model = null)
    {
        var app = await AppSession.StartAsync(family);
        // The model goes to the simulator before the connection, so the tool information the app
        // reads already carries it.
        if (model is not null)
            app.Tool!.Send($"model {model}");
        app.Send("run Connection");
        await app.ShowUntilAsync("IsToolConnected = True");
        app.Send("go ///ToolSetupPage");
        // Waiting for the last section title means the landing page has listed its sections, so
        // the section indices used later are there.
        await app.ShowUntilAsync($"Title={lastSection}");
        return app;
    }

    /// <summary>
    /// Types the lines at the page; a set line is done when the host echoes it.
    /// </summary>
    private static async Task TypeAsync(AppSession app, params string[] lines)
    {
        foreach (var line in lines)
        {
            // For set LocationId.Value 42 the second word is LocationId.Value, so the step waits
            // for "  LocationId.Value = "; for set SelectedMode Trigger only it waits for "
            // SelectedMode = ", since only that word is taken. Other lines, such as run Edit, are
            // sent without waiting.
            if (line.StartsWith("set ", StringComparison.Ordinal))
                await app.DoAsync(line, $"  {line.Split(' ')[1]} = ");
            else
                app.Send(line);
        }
    }

    /// <summary>
    /// Saves, waits until the landing page has read the tool again, and opens the section again.
    /// </summary>
    private static async Task SaveAndReopenAsync(AppSession app, int section, string page)
    {
        // The section is picked again by the index it was opened with, so the index and the page
        // name passed in must match the family's section list.
        await app.DoAsync("run Save", Saved);
        await app.WaitForAsync("(ToolSetupLandingPage)");
        await app.DoAsync($"run SectionSelected {section}", $"({page})");
    }

    [Fact]
    public async Task QxGeneralAndInterfaceSetupAreSavedOnTheTool()
    {
        using var app = await OpenToolSetupAsync("qx", "Passcode setup");
        await app.DoAsync("run SectionSelected 0", "(GeneralSetupPage)");
        // Location 42 is typed without padding; the read back below expects it as four digits,
        // 0042.
        await TypeAsync(app, "run Edit", "set LocationId.Value 42", "set SelectedMode External", "set IsInterlockEnabled true");
        await SaveAndReopenAsync(app, 0, "GeneralSetupPage");
        // The test waits for the reread value and then checks the other fields on that same screen
        // text.
        var general = await app.ShowUntilAsync("Value=0042");
        // Choice fields come back as an Id and a Title; External carries Id 1 here.
        Assert.Contains("SelectedMode = {Id=1, Title=External", general);
        Assert.Contains("IsInterlockEnabled = True", general);

        // Going up returns to the landing page, which reads the tool again before section 1 is
        // chosen.
        app.Send("go ..");
        await app.WaitForAsync("(ToolSetupLandingPage)");
        await app.DoAsync("run SectionSelected 1", "(InterfaceSetupPage)");
        await TypeAsync(app, "run Edit", "set HeadlightTimeout.Value 20", "set SleepTimeout.Value 600", "set IsKeypadEnabled false",
            "set SelectedMode Trigger only");
        await SaveAndReopenAsync(app, 1, "InterfaceSetupPage");
        var shown = await app.ShowUntilAsync("SleepTimeout = {ErrorMessage=null, Value=600,");
        Assert.Contains("HeadlightTimeout = {ErrorMessage=null, Value=20,", shown);
        Assert.Contains("IsKeypadEnabled = False", shown);
        Assert.Contains("SelectedMode = {Id=2, Title=Trigger only", shown);
    }

    [Fact]
    public async Task QxEorRetryAndBufferingAreSavedOnTheTool()
    {
        using var app = await OpenToolSetupAsync("qx", "Passcode setup");
        await app.DoAsync("run SectionSelected 2", "(EorSetupPage)");
        // Retry and buffering are both switched on, with a buffer count of 25; the wait is on the
        // count, and both flags are checked on the same screen.
        await TypeAsync(app, "run Edit", "set IsEorRetryEnabled true", "set IsEorBufferingEnabled true", "set EorBufferCount.Value 25");
        await SaveAndReopenAsync(app, 2, "EorSetupPage");
        var shown = await app.ShowUntilAsync("EorBufferCount = {ErrorMessage=null, Value=25,");
        Assert.Contains("IsEorBufferingEnabled = True", shown);
        Assert.Contains("IsEorRetryEnabled = True", shown);
    }

    [Fact]
    public async Task QxWirelessSetupIsSavedOnTheToolWithinTheChannelsPowerLimit()
    {
        using var app = await OpenToolSetupAsync("qx", "Passcode setup");
        await app.DoAsync("run SectionSelected 3", "(WirelessSetupPage)");
        // RfChannelTextChanged runs after the channel is set and before the power, so the power
        // limit for channel 12 applies when Save validates.
        await TypeAsync(app, "run Edit", "set IsWirelessEnabled true", "set PanId.Value 100", "set RfChannel.Value 12",
            "run RfChannelTextChanged", "set TransmitPower.Value 3", "run Save");
        // Channel 12 allows a transmit power of at most 1.
        await app.ShowUntilAsync("TransmitPower = {ErrorMessage=Must be less than or equal to 1");

        // Lowering the power to 1 meets the limit, and this time the save is expected to reach the
        // tool.
        await TypeAsync(app, "set TransmitPower.Value 1");
        await SaveAndReopenAsync(app, 3, "WirelessSetupPage");
        var shown = await app.ShowUntilAsync("PanId = {ErrorMessage=null, Value=100,");
        Assert.Contains("IsWirelessEnabled = True", shown);
        Assert.Contains("RfChannel = {ErrorMessage=null, Value=12,", shown);
        Assert.Contains("TransmitPower = {ErrorMessage=null, Value=1,", shown);
    }

    [Fact]
    public async Task QxPasscodeChangeNeedsTheOldPasscodeAndTakesHex()
    {
        using var app = await OpenToolSetupAsync("qx", "Passcode setup");
        await app.DoAsync("run SectionSelected 4", "(PasscodeSetupPage)");
        // 1234 is refused as the old passcode; BEEF and beef differ only in case and do not cause
        // the failure, as the later save with the same two values shows.
        await TypeAsync(app, "set OldPasscode 1234", "set NewPasscode BEEF", "set ConfirmPasscode beef");
        await app.DoAsync("run Save", "[toast] Auth failed");

        // 0000 is accepted as the current passcode here, and the same change then goes through.
        await TypeAsync(app, "set OldPasscode 0000");
        await app.DoAsync("run Save", "[toast] Save successful");
        await app.WaitForAsync("(ToolSetupLandingPage)");
        await app.DoAsync("run SectionSelected 4", "(PasscodeSetupPage)");
        // Typing beef as the old passcode now authenticates, so the tool holds the new passcode
        // BEEF, checked without regard to case.
        await TypeAsync(app, "set OldPasscode beef");
        await app.ShowUntilAsync("IsAuthenticated = True");
    }

    [Fact]
    public async Task RtsGeneralInterfaceAndPasscodeAreSavedOnTheTool()
    {
        using var app = await OpenToolSetupAsync("rts", "Interface setup");
        await app.DoAsync("run SectionSelected 0", "(RtsGeneralSetupPage)");
        await TypeAsync(app, "run Edit", "set SleepTimeout.Value 120", "set SelectedMode External");
        await SaveAndReopenAsync(app, 0, "RtsGeneralSetupPage");
        var general = await app.ShowUntilAsync("SleepTimeout = {ErrorMessage=null, Value=120,");
        Assert.Contains("SelectedMode = {Id=1, Title=External", general);

        app.Send("go ..");
        await app.WaitForAsync("(ToolSetupLandingPage)");
        await app.DoAsync("run SectionSelected 1", "(RtsInterfaceSetupPage)");
        await TypeAsync(app, "run Edit", "set HeadlightTimeout.Value 7", "set SelectedHeadlight High", "set SelectedBuzzer Failed cycle",
            "set IsToolDisplayEnabled true");
        await SaveAndReopenAsync(app, 1, "RtsInterfaceSetupPage");
        var shown = await app.ShowUntilAsync("HeadlightTimeout = {ErrorMessage=null, Value=7,");
        // High reads back as Id 3 and Failed cycle as Id 1, the ids that the choice lists give
        // those titles.
        Assert.Contains("SelectedHeadlight = {Id=3, Title=High", shown);
        Assert.Contains("SelectedBuzzer = {Id=1, Title=Failed cycle", shown);
        Assert.Contains("IsToolDisplayEnabled = True", shown);

        // The RTS passcode is four characters, compared in upper case.
        app.Send("go ..");
        await app.WaitForAsync("(ToolSetupLandingPage)");
        await app.DoAsync("run SectionSelected 0", "(RtsGeneralSetupPage)");
        // On RTS the passcode page is reached from the general setup page, not from a section of
        // the landing page.
        await app.DoAsync("run Navigate PasscodeSetupPage", "(PasscodeSetupPage)");
        await TypeAsync(app, "set OldPasscode 0000", "set NewPasscode ab12", "set ConfirmPasscode AB12");
        // After the save the app returns to the general page; the page is left and opened again so
        // that the passcode shown comes from the tool.
        await app.DoAsync("run Save", "[toast] Save successful");
        await app.WaitForAsync("(RtsGeneralSetupPage)");
        app.Send("go ..");
        await app.WaitForAsync("(ToolSetupLandingPage)");
        await app.DoAsync("run SectionSelected 0", "(RtsGeneralSetupPage)");
        // ab12 was typed and AB12 confirmed, and the stored passcode reads back as A, B, 1, 2.
        await app.ShowUntilAsync("Passcode=[A, B, 1, 2]");
    }

    [Fact]
    public async Task QxWifiSetupFromTheNetworkListIsSavedOnTheTool()
    {
        using var app = await OpenToolSetupAsync("qx", "Wi-Fi setup", "QXW2PT20PFH10");
        await File.WriteAllTextAsync(Path.Combine(app.DataFolder, "wifi-networks.json"),
            """[{"Ssid":"Line 1","Bssid":"00:11:22:33:44:55","NetworkRssiInDecibelMilliwatts":-48,"SecuritySettings":{"NetworkAuthenticationType":"RsnaPsk"},"PhyKind":"HE","ChannelCenterFrequencyInKilohertz":5180000}]""");
        await app.DoAsync("run SectionSelected 5", "(WifiSetupPage)");
        // The tool is licensed for Open Protocol (PFOP) only, so VPG is not offered.
        var page = await app.ShowUntilAsync("ServerTypes = [2]");
        // Entry 1 of the server type list is PFOP, with Id 2.
        Assert.Contains("1: {Id=2, Title=PFOP", page);

        app.Send("run Edit");
        await app.DoAsync("run Navigate AvailableWifiPage", "(AvailableWifiPage)");
        await app.ShowUntilAsync("Name=Line 1}");
        await app.DoAsync("run WifiDeviceSelected Line 1", "(WifiSetupPage)");
        // The WifiSetting prefix addresses fields of the page's nested settings, and TypeAsync
        // waits for the echo of each full path, such as WifiSetting.ServerIp.Value.
        await TypeAsync(app, "set WifiSetting.ServerType PFOP", "set WifiSetting.MakeToolAs Wi-Fi client", "set WifiSetting.ServerIp.Value 10.0.0.5",
            "set WifiSetting.ServerPort.Value 4700", "set WifiSetting.BandType 5 GHz", "set WifiSetting.IpMode Static",
            "set WifiSetting.DeviceIp.Value 10.0.0.20", "set WifiSetting.GatewayIp.Value 10.0.0.1", "set WifiSetting.NetmaskIp.Value 255.255.255.0",
            "set WifiSetting.Region USA");
        await SaveAndReopenAsync(app, 5, "WifiSetupPage");
        var shown = await app.ShowUntilAsync("Value=Line 1,");
        Assert.Contains("ServerType={Id=2, Title=PFOP", shown);
        Assert.Contains("BandType={Id=1, Title=5 GHz", shown);
        Assert.Contains("MakeToolAs={Id=1, Title=Wi-Fi client", shown);
        Assert.Contains("IpMode={Id=0, Title=Static", shown);
        Assert.Contains("Region={Id=1, Title=USA", shown);
        Assert.Contains("ServerIp={ErrorMessage=null, Value=10.0.0.5,", shown);
        Assert.Contains("DeviceIp={ErrorMessage=null, Value=10.0.0.20,", shown);
    }

    [Fact]
    public async Task QxWifiChannelsAreSavedOnTheTool()
    {
        using var app = await OpenToolSetupAsync("qx", "Wi-Fi setup", "QXW2PT20PFH10");
        await app.DoAsync("run SectionSelected 5", "(WifiSetupPage)");
        // Waiting for the stored network name, plant, means the page has been filled from the tool
        // before the channel page is opened.
        await app.ShowUntilAsync("Value=plant,");
        await app.DoAsync("run ChannelSelect", "(WifiChannelPage)");
        await app.ShowUntilAsync("IsAuto = True");
        // Automatic choice is turned off first, then the switch at indices 0 and 5 is turned on,
        // and ChannelSelected runs before the save.
        await TypeAsync(app, "run Edit", "set IsAuto false", "set Channels.0.5.SwitchValue true", "run ChannelSelected");
        await app.DoAsync("run Save", Saved);
        // The save on the channel page returns to the Wi-Fi page, so the test goes up to the
        // landing page and opens both pages again to read IsAuto once more.
        await app.WaitForAsync("(WifiSetupPage)");

        app.Send("go ..");
        await app.WaitForAsync("(ToolSetupLandingPage)");
        await app.DoAsync("run SectionSelected 5", "(WifiSetupPage)");
        await app.ShowUntilAsync("Value=plant,");
        await app.DoAsync("run ChannelSelect", "(WifiChannelPage)");
        await app.ShowUntilAsync("IsAuto = False");
    }

    /// <summary>
    /// Opens the accessory's network settings with Ethernet chosen.
    /// </summary>
    private static async Task OpenEthernetAsync(AppSession app)
    {
        await app.DoAsync("run NavigateAppSection 0", "(NetworkSettingPage)");
        // Waiting for a selected type means the page has loaded the accessory's current settings
        // before Ethernet is chosen over them.
        await app.ShowUntilAsync("SelectedCommunicationType = {Id=");
        await TypeAsync(app, "run Edit", "set SelectedCommunicationType Ethernet");
    }

    [Fact]
    public async Task AccessoryEthernetAddressIsSavedOnTheTool()
    {
        using var app = await AppSession.ConnectAsync("accessory");
        await OpenEthernetAsync(app);
        await TypeAsync(app, "set EthernetUiModel.DeviceIp.Value 192.168.1.77");
        await app.DoAsync("run Save", Saved);
        // The accessory's save returns to the dashboard, and the page is opened again from there
        // to read back the saved address.
        await app.WaitForAsync("(DashboardPage)");

        await app.DoAsync("run NavigateAppSection 0", "(NetworkSettingPage)");
        var shown = await app.ShowUntilAsync("DeviceIp={ErrorMessage=null, Value=192.168.1.77,");
        // Ethernet has Id 4, and IpMode was left at Static, Id 0.
        Assert.Contains("SelectedCommunicationType = {Id=4, Title=Ethernet", shown);
        Assert.Contains("IpMode={Id=0, Title=Static", shown);
    }

    [Fact]
    public async Task AccessoryInvalidIpIsRefusedAndDhcpNeedsNone()
    {
        using var app = await AppSession.ConnectAsync("accessory");
        await OpenEthernetAsync(app);
        // 300 is above 255, the highest value of one part of an address, so the save stops on a
        // validation error.
        await TypeAsync(app, "set EthernetUiModel.DeviceIp.Value 192.168.1.300", "run Save");
        await app.ShowUntilAsync("DeviceIp={ErrorMessage=Invalid IP address");

        // Switching to Dynamic lets the same address through, as no device address is needed then.
        await TypeAsync(app, "set EthernetUiModel.IpMode Dynamic");
        await app.DoAsync("run Save", Saved);
        await app.WaitForAsync("(DashboardPage)");
        await app.DoAsync("run NavigateAppSection 0", "(NetworkSettingPage)");
        await app.ShowUntilAsync("IpMode={Id=1, Title=Dynamic");
    }

    [Fact]
    public async Task RtsWifiSetupOfAWifiModelIsSavedOnBothPagesOfTheTool()
    {
        // The third character of the RTS model number (tool information) makes a Wi-Fi tool.
        using var app = await OpenToolSetupAsync("rts", "Wi-Fi setup", "RHWC0240CR5A0");
        await app.DoAsync("run SectionSelected 2", "(WifiSetupPage)");
        await app.ShowUntilAsync("Value=plant,");
        // One save fills fields that the tool keeps on two pages: the network, security and server
        // on one page, and the region and EAP identity on the other.
        await TypeAsync(app, "run Edit", "set WifiSetting.Ssid.Value line2", "set WifiSetting.SecurityType WPA2-EAP", "set WifiSetting.EapMode PEAP",
            "set WifiSetting.UserIdentity.Value op7", "set WifiSetting.UserKey.Value secret9", "set WifiSetting.MakeToolAs Wi-Fi client",
            "set WifiSetting.ServerIp.Value 10.0.0.5", "set WifiSetting.Region Korea");
        await SaveAndReopenAsync(app, 2, "WifiSetupPage");
        // Page 1 holds the network and server, page 2 the region and the EAP identity.
        var shown = await app.ShowUntilAsync("Value=line2,");
        Assert.Contains("SecurityType={Id=4, Title=WPA2-EAP", shown);
        Assert.Contains("ServerIp={ErrorMessage=null, Value=10.0.0.5,", shown);
        // Region and identity are read from the second page, so seeing them beside the server
        // shows that both pages were written.
        Assert.Contains("Region={Id=5, Title=Korea", shown);
        Assert.Contains("UserIdentity={ErrorMessage=null, Value=op7,", shown);
    }
}
