/*
 * Each test starts the app with the simulated tool, drives it by typed commands and waits for the
 * printed page text the step should produce. Tool events such as finished cycles are sent to the
 * tool's own input, so they happen outside the app. The app's prompts are answered by typing the
 * option number or a file path. The private helpers build the input files in the session's data
 * folder. They also walk the shared routes: opening the Utilities menu, picking a firmware file
 * and sending a certificate.
 */
namespace InsightConnect.Tests;

/// <summary>
/// The Utilities menu run from the program's start against the simulated tool. Input files (firmware
/// images, certificates, licences) are made here in the app's data folder, which the session deletes.
/// </summary>
public class UtilitiesJobTests
{
    /// <summary>
    /// Routes to the Utilities page and waits until its list has printed before selecting the item,
    /// since a selection sent before the list exists would not find it.
    /// </summary>
    private static async Task OpenAsync(AppSession app, string item)
    {
        app.Send("go //UtilitiesPage");
        await app.ShowUntilAsync("Utilities = [");
        app.Send($"run UtilSelected {item}");
    }

    /// <summary>
    /// Connects a session to a simulated tool of the given family and opens the item; the caller
    /// owns the returned session and disposes it.
    /// </summary>
    private static async Task<AppSession> OpenAsync(string family, string item)
    {
        var app = await AppSession.ConnectAsync(family);
        await OpenAsync(app, item);
        return app;
    }

    /// <summary>
    /// Writes the bytes under the session's data folder and returns the full path, which the tests
    /// later type in answer to a file picker prompt.
    /// </summary>
    private static string WriteFile(AppSession app, string name, byte[] content)
    {
        var path = Path.Combine(app.DataFolder, name);
        File.WriteAllBytes(path, content);
        return path;
    }

    /// <summary>
    /// A firmware image as the app's one-image rule reads it: the marker 8 (uint at byte 27), the version at bytes 36
    /// to 39 (major last), then some data.
    /// </summary>
    private static string WriteImage(AppSession app, string name, byte major, byte minor)
    {
        var image = new byte[200];
        image[27] = 8;
        (image[38], image[39]) = (minor, major);
        // Bytes 40 to 199 get their own index as data; bytes 36 and 37 stay zero, so
        // WriteImage(app, name, 130, 2) is expected to show as version 130.2.0.0.
        for (var i = 40; i < image.Length; i++)
            image[i] = (byte)i;
        return WriteFile(app, name, image);
    }

    /// <summary>
    /// Picks <paramref name="path"/> in the open file dialog and confirms the update.
    /// </summary>
    private static async Task UpdateFirmwareAsync(AppSession app, string path)
    {
        // Waits for the firmware type to be shown before asking for a file; the typed path answers
        // the picker, and "1" chooses Update in the menu that follows.
        await app.ShowUntilAsync("SelectedFirmwareType = {");
        await app.DoAsync("run SelectFirmware", "[pick file]");
        await app.DoAsync(path, "1) Update");
        app.Send("1");
    }

    /// <summary>
    /// Picks a certificate on the open Wi-Fi certificate page and sends it to the tool.
    /// </summary>
    private static async Task SendCertificateAsync(AppSession app)
    {
        // The certificate is a short PEM text written as UTF-8 bytes into the data folder.
        var certificate = WriteFile(app, "client.pem", "-----BEGIN CERTIFICATE-----\nMIIBszCCAVmgAwIBAgIU\n-----END CERTIFICATE-----\n"u8.ToArray());
        await app.ShowUntilAsync("(WifiCertificatePage)");
        await app.DoAsync("tap Certificate combined", "[pick file]");
        app.Send(certificate);
        // Waiting for the chosen path on the page makes sure the pick took effect before the send
        // is run.
        await app.ShowUntilAsync("FilePath=" + certificate);
        await app.DoAsync("run SendCertificate", "Certificate update successful");
    }

    [Theory]
    [InlineData("qx")]
    [InlineData("rts")]
    public async Task LastResultShowsTheFailedCycleWithItsFaultAndFollowsTheNextCycle(string family)
    {
        using var app = await AppSession.ConnectAsync(family);
        // A failing cycle is recorded at the tool before the page opens, so the page must read the
        // tool's latest result on opening.
        app.Tool!.Send("eor fail");
        await OpenAsync(app, "Result");
        var page = await app.ShowUntilAsync("Fault1 = Over torque");
        Assert.Contains("CycleStatus = NOK", page);

        app.Tool.Send("eor pass");
        // After a passing cycle the fault line is printed empty, so the page follows a cycle that
        // comes in while it is open.
        Assert.Contains("Fault1 = \n", await app.ShowUntilAsync("CycleStatus = OK"));
        // Only the qx family goes on to the tare compensation case.
        if (family != "qx")
            return;

        // With tare compensation the prevailing-torque steps target the angle, so torque is the card that fails.
        app.Send("go //DashboardPage");
        app.Send("run NavigateAppSection Active pset");
        await app.ShowUntilAsync(QxPsetJobTests.LandingReady);
        app.Send("run TighteningModeChanged Prevailing torque");
        await app.ShowUntilAsync("Title=Final torque");
        await app.DoAsync("run StepSelected Pset common", "(CommonSettingPage)");
        app.Send("run Edit");
        app.Send("set CommonSettingUiModel.TareCompensation Tare compensation peak");
        await app.DoAsync("run Save", "Save tool data successful");
        app.Tool.Send("eor fail");
        await OpenAsync(app, "Result");
        page = await app.ShowUntilAsync("Strategy=AngleWithTare");
        Assert.Contains("NonTargetStatus = NOK", page);
        Assert.Contains("\n  TargetStatus = OK", page);
    }

    [Fact]
    public async Task ToolUsageCountsTheToolsCycles()
    {
        using var app = await AppSession.ConnectAsync("qx");
        // Two cycles come before the page opens and one while it is open, so counts of 2 and then
        // 3 show both the first read and the live update.
        app.Tool!.Send("eor");
        app.Tool.Send("eor");
        await OpenAsync(app, "Tool usage");
        await app.ShowUntilAsync("LifetimeCycleCount = 2");
        app.Tool.Send("eor");
        await app.ShowUntilAsync("LifetimeCycleCount = 3");
    }

    [Fact]
    public async Task ErrorCodesListBothFamiliesAndSearchTheChosenOne()
    {
        // No tool is started, since the error code lists need no connection.
        using var app = await AppSession.StartAsync(null);
        app.Send("go ErrorCodePage");
        // Tab 0 holds the RTS codes; tab 1 with the search "a-1" narrows to exactly two codes,
        // A-10 and A-11.
        Assert.Contains("Value=RTS error code E-01", await app.ShowUntilAsync("SelectedTab = 0"));
        await app.DoAsync("set SelectedTab 1", "SelectedTab = 1");
        await app.DoAsync("set SearchText a-1", "SearchText = a-1");
        var page = await app.ShowUntilAsync("ErrorCodes = [2]");
        Assert.Contains("Code=A-10, Value=Error code A-10", page);
        Assert.Contains("Code=A-11", page);
    }

    [Fact]
    public async Task FactoryResetBringsTheToolBackToItsFirstContentsAndDisconnects()
    {
        using var app = await AppSession.ConnectAsync("qx");
        // One cycle is run before the reset, so the count of 0 after reconnecting can only come
        // from the reset.
        app.Tool!.Send("eor");
        await OpenAsync(app, "Factory reset");
        // The first "1" confirms the reset and the second closes the success note; the tool then
        // drops the link, which the Connect button text shows.
        await app.DoAsync("1", "Factory reset success note");
        app.Send("1");
        await app.ShowUntilAsync("ConnectButtonText = Connect tool");

        app.Send("run Connection");
        await app.ShowUntilAsync("IsToolConnected = True");
        await OpenAsync(app, "Tool usage");
        await app.ShowUntilAsync("LifetimeCycleCount = 0");
    }

    [Fact]
    public async Task QxDisplayThenOneImageFirmwareIsWrittenCheckedAndRunByTheTool()
    {
        using var app = await OpenAsync("qx", "Firmware management");
        // The simulated QX tool (display 125) is an older tool: it takes a display image, here one of version 130.
        Assert.Contains("0: {Id=2, Title=Display", await app.ShowUntilAsync("DisplayVersion = 125.1.0.0"));
        // The display update is confirmed and its note closed, and the new version is read back
        // from the tool information page.
        await UpdateFirmwareAsync(app, WriteImage(app, "display.bin", 130, 0));
        await app.DoAsync("1", "Update successful");
        app.Send("1");
        app.Send("go ToolInfoPage");
        await app.ShowUntilAsync("Value=130.0.0.0, Id=0, Title=Display firmware");

        await OpenAsync(app, "Firmware management");
        // Once the display is at 130, the page offers the one image instead; the second image, 130
        // with minor 2, must show as 130.2.0.0.
        Assert.Contains("0: {Id=1, Title=One image", await app.ShowUntilAsync("DisplayVersion = 130.0.0.0"));
        await UpdateFirmwareAsync(app, WriteImage(app, "one.bin", 130, 2));
        await app.DoAsync("1", "Update successful");
        app.Send("1");
        app.Send("go ToolInfoPage");
        await app.ShowUntilAsync("Value=130.2.0.0, Id=0, Title=Display firmware");
    }

    [Fact]
    public async Task RtsOneImageFirmwareIsWrittenCheckedAndRunByTheTool()
    {
        using var app = await OpenAsync("rts", "Firmware management");
        await app.ShowUntilAsync("DisplayVersion = 2.1.0.0");
        await UpdateFirmwareAsync(app, WriteImage(app, "rts.bin", 2, 5));
        await app.DoAsync("1", "Update successful");
        app.Send("1");
        await OpenAsync(app, "Firmware management");
        await app.ShowUntilAsync("DisplayVersion = 2.5.0.0");
    }

    [Fact]
    public async Task FirmwareOfAnotherMajorVersionIsRefused()
    {
        using var app = await OpenAsync("rts", "Firmware management");
        await app.ShowUntilAsync("DisplayVersion = 2.1.0.0");
        // The tool runs major 2, so an image with major 3 is refused with a toast, and the page
        // never reports success.
        await UpdateFirmwareAsync(app, WriteImage(app, "rts.bin", 3, 0));
        await app.WaitForAsync("[toast] Invalid file");
        Assert.DoesNotContain("Update successful", await app.ShowUntilAsync("(FirmwarePage)"));
    }

    [Fact]
    public async Task AccessoryFirmwareIsWrittenAndAccepted()
    {
        using var app = await OpenAsync("accessory", "Firmware management");
        await app.ShowUntilAsync("DisplayVersion = 2.0.0.0");
        // The accessory file has a .zip name but holds the same image layout; its minor 5 must
        // show as 2.5.0.0.
        await UpdateFirmwareAsync(app, WriteImage(app, "accessory.zip", 2, 5));
        await app.DoAsync("1", "Update successful");
        app.Send("1");
        app.Send("go ToolInfoPage");
        await app.ShowUntilAsync("Value=2.5.0.0");
    }

    [Fact]
    public async Task ManualCalibrationSetsAndResetsTrAndAscWithinTheirRanges()
    {
        using var app = await OpenAsync("qx", "Calibration");
        // Factory values are ASC 1 and TR 2.5; "Set true" saves the TR and "Set false" saves the
        // ASC.
        await app.ShowUntilAsync("UserCalibration = {AscValue=1, TrValue=2.5}");
        await app.DoAsync("set NewTR.Value 3.2", "NewTR.Value");
        await app.DoAsync("run Set true", "[toast] Save tool data successful");
        await app.DoAsync("set NewASC.Value 1.1", "NewASC.Value");
        await app.DoAsync("run Set false", "[toast] Save tool data successful");
        // The factory TR is 2.5: at most 140 % of it is taken.
        await app.DoAsync("set NewTR.Value 4", "NewTR.Value");
        app.Send("run Set true");
        // The limit is 2.5 × 1.4 = 3.5, so a TR of 4 is refused and the page still shows the
        // values saved before, ASC 1.1 and TR 3.2.
        Assert.Contains("UserCalibration = {AscValue=1.1, TrValue=3.2}", await app.ShowUntilAsync("ErrorMessage=Must be less than or equal to 3.5"));
        await app.DoAsync("run Reset true", "[toast] Save tool data successful");

        app.Send("go ..");
        await OpenAsync(app, "Calibration");
        // After reopening, the reset TR is back at 2.5 while the saved ASC of 1.1 stays.
        await app.ShowUntilAsync("UserCalibration = {AscValue=1.1, TrValue=2.5}");
    }

    [Fact]
    public async Task MeasuredCalibrationSetsTheResultantTrFromFiveCyclesWithItsStatistics()
    {
        using var app = await OpenAsync("qx", "Calibration");
        await app.ShowUntilAsync("UserCalibration = {AscValue=1, TrValue=2.5}");
        await app.DoAsync("set SelectedMode 1", "Title=Measured");
        app.Send("run ModeChanged");
        await app.DoAsync("run StartCalibration", "Measured instruction");
        app.Send("1");
        await app.ShowUntilAsync("CalibrationInProgress = True");
        // Each cycle is made at the tool, and the test waits for its reading before typing the
        // measured value; the five values average to 10.5.
        foreach (var measured in new[] { "10.5", "10.4", "10.6", "10.5", "10.5" })
        {
            app.Tool!.Send("eor");
            await app.WaitForAsync("Tool reading : 10");
            app.Send($"1 {measured}");
            app.Send("3");
            // The doubled closing brace writes one "}" into the interpolated string, so the wait
            // ends only at that entry's end.
            await app.ShowUntilAsync($"MeasuredValue={measured}}}");
        }
        app.Send("run StartCalibration");
        await app.ShowUntilAsync("ResultantTR = 2.625");

        app.Send("run Statistic");
        var statistics = await app.ShowUntilAsync("(StatisticPage)");
        Assert.Contains("CanShowWarning = True", statistics);
        Assert.Contains("CpMeasured = 5.27", statistics);
        Assert.Contains("CpkMeasured = 2.64", statistics);

        app.Send("go ..");
        await app.ShowUntilAsync("(CalibrationPage)");
        app.Send("run Set true");
        // Saving the resultant TR returns to the Utilities landing page, and reopening Calibration
        // reads 2.625 back from the tool.
        await app.ShowUntilAsync("(UtilitiesLandingPage)");
        app.Send("run UtilSelected Calibration");
        await app.ShowUntilAsync("UserCalibration = {AscValue=1, TrValue=2.625}");
    }

    [Fact]
    public async Task PmAlarmIsEditedInItsRangeAndSavedToTheTool()
    {
        using var app = await OpenAsync("rts", "Alarm");
        await app.ShowUntilAsync("1: {AlarmId=2, Title=Custom 1, IsAlarmEnabled=False");
        app.Send("run AlarmSelected 1");
        // The count range starts at 100, so a count of 50 fails validation and only 500 is saved.
        await app.ShowUntilAsync("TypeCountRange = {MinValue=100");
        app.Send("run Edit");
        await app.DoAsync("set PmAlarmUiModel.IsAlarmEnabled true", "IsAlarmEnabled = True");
        await app.DoAsync("set PmAlarmUiModel.TypeCount.Value 50", "Value = 50");
        app.Send("run Save");
        await app.ShowUntilAsync("IsValid=False");
        await app.DoAsync("set PmAlarmUiModel.TypeCount.Value 500", "Value = 500");
        await app.DoAsync("run Save", "[toast] Save tool data successful");

        await app.ShowUntilAsync("1: {AlarmId=2, Title=Custom 1, IsAlarmEnabled=True");
        app.Send("run AlarmSelected 1");
        await app.ShowUntilAsync("ExpireValue=500");

        // Cycles run at the tool later; the alarm shows, and a save of another field keeps, the stored start and expiry.
        for (var cycle = 1; cycle <= 2; cycle++)
        {
            app.Tool!.Send("eor");
            // Each cycle must show as the next lifecycle count before another is sent, so both
            // cycles reach the page in order.
            await app.ShowUntilAsync($"ToolLifeCycle={cycle},");
        }
        await app.DoAsync("go ..", "(PmAlarmPage)");
        app.Send("run AlarmSelected 1");
        // The start value stays 0 after the cycles, and the expiry of 500 must survive a save of
        // the tool-disabled field.
        Assert.Contains("StartValue=0,", await app.ShowUntilAsync("ExpireValue=500"));
        app.Send("run Edit");
        await app.DoAsync("set PmAlarmUiModel.IsToolDisabled true", "IsToolDisabled = True");
        await app.DoAsync("run Save", "[toast] Save tool data successful");
        await app.ShowUntilAsync("1: {AlarmId=2, Title=Custom 1, IsAlarmEnabled=True");
        app.Send("run AlarmSelected 1");
        Assert.Contains("ExpireValue=500", await app.ShowUntilAsync("IsToolDisabled=True"));
    }

    [Fact]
    public async Task WifiCertificateIsWrittenToTheToolAndChecked()
    {
        using var app = await OpenAsync("rts", "Wi-Fi certificate");
        await SendCertificateAsync(app);
    }

    [Fact]
    public async Task ToolLicenceIsWrittenToTheTool()
    {
        using var app = await OpenAsync("qx", "Tool license");
        // The 150-byte content is a byte pattern (i × 7, wrapped) with no meaning of its own.
        var licence = WriteFile(app, "licence.dat", [.. Enumerable.Range(0, 150).Select(i => (byte)(i * 7))]);
        await app.ShowUntilAsync("(ToolLicensePage)");
        await app.DoAsync("tap License file", "[pick file]");
        app.Send(licence);
        await app.ShowUntilAsync("FilePath=" + licence);
        await app.DoAsync("run Upload", "License sent successfully");
    }

    /// <summary>
    /// The assembly page runs only behind a service licence the app decrypts and validates; none is made here, so a
    /// licence file that does not decrypt is refused and the menu keeps leading to the service page.
    /// </summary>
    [Fact]
    public async Task ServiceLicenceThatDoesNotDecryptIsRefused()
    {
        using var app = await OpenAsync("rts", "Service");
        // The 300 bytes (i × 13, wrapped) are no encrypted licence, so the upload must fail with
        // the invalid-licence message.
        var licence = WriteFile(app, "service.dat", [.. Enumerable.Range(0, 300).Select(i => (byte)(i * 13))]);
        await app.ShowUntilAsync("(ServicePage)");
        await app.DoAsync("tap License", "[pick file]");
        app.Send(licence);
        await app.ShowUntilAsync("FilePath=" + licence);
        app.Send("run Upload");
        await app.ShowUntilAsync("ErrorMessage=Invalid License file");

        app.Send("go ..");
        await OpenAsync(app, "Service");
        // Reopening Service lands on the service page again, which shows that the refused file
        // left no licence in force.
        await app.ShowUntilAsync("(ServicePage)");
    }

    [Fact]
    public async Task AssemblyWritesANewSerialAndModelToTheRtsTool()
    {
        // The service licence stays in force and none is made, so the page is opened by its route.
        using var app = await AppSession.ConnectAsync("rts");
        await app.DoAsync("go AssemblyPage", "(AssemblyPage)");
        app.Send("set SerialNumber.Value R2499001R2499001R24990");
        app.Send("run Save");
        // A serial of 22 characters exceeds the 16-character limit, so Save is refused with the
        // message, and the value stays as typed.
        await app.ShowUntilAsync("{ErrorMessage=Maximum 16 characters allowed, Value=R2499001R2499001R24990");

        app.Send("set SerialNumber.Value R2499001");
        app.Send("set SelectedToolModel RHTC0600CR5A0");
        // A valid serial and model lead to a confirmation ("1" is OK), then a note that is closed,
        // and then the dashboard.
        await app.DoAsync("run Save", "1) OK  2) Cancel");
        await app.DoAsync("1", "Factory reset success note");
        app.Send("1");
        await app.ShowUntilAsync("(DashboardPage)");
        // The tool reboots and the user connects again at once.
        app.Send("run Connection");
        await app.ShowUntilAsync("IsToolConnected = True");
        app.Send("run NavigateAppSection ToolInfoPage");
        Assert.Contains("Value=RHTC0600CR5A0", await app.ShowUntilAsync("Value=R2499001"));
    }

    [Fact]
    public async Task QxWifiCertificateIsOfferedOnAWifiModelAndWrittenToTheTool()
    {
        using var app = await AppSession.StartAsync("qx");
        // The tool is switched to a Wi-Fi model before the app connects, so a plain start followed
        // by a manual connection is used instead of ConnectAsync.
        app.Tool!.Send("model QXW2PT20PFH10");
        app.Send("run Connection");
        await app.ShowUntilAsync("IsToolConnected = True");
        await OpenAsync(app, "Wi-Fi certificate");
        await SendCertificateAsync(app);
        // The tool checks the pages written at the certificate's start page against the image header's checksum.
        await app.Tool.WaitForAsync("image: 2 pages, checksum valid");
    }
}
