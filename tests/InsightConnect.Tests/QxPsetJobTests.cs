/*
 * Runs the QX pset pages from the program's start against the simulated QX tool, checking each
 * write by reading it back on a freshly opened page or from the saved .cfg file. The helpers chain
 * in a fixed order: connect and open a pset's landing page, act through toolbar menus by sending
 * the text of the chosen entry, then wait for LandingReady before the next command, because
 * commands sent before the landing page reloads are not yet listed. SavePsetAsync parses the
 * written JSON file back into common settings, so a value edited on a page can be compared with
 * what reached the file.
 */
using System.Text.Json;
using InsightConnect.DataServices.Parsers.QX.Pset;
using InsightConnect.Models.Files;
using InsightConnect.Models.PageParsers.QX.Pset;

namespace InsightConnect.Tests;

/// <summary>
/// QX psets from the program's start against the simulated QX tool: each save is read back from the tool
/// on a fresh page, or from the file written.
/// </summary>
public class QxPsetJobTests
{
    /// <summary>
    /// The pset landing page has (re)loaded its pset: its commands can run.
    /// </summary>
    internal const string LandingReady = "Toolbar, VirtualConfig";

    /// <summary>
    /// Connects and opens the active pset (pset 1 on a fresh tool).
    /// </summary>
    private static async Task<AppSession> OpenActivePsetAsync()
    {
        // Opens the section by its shown title; the landing page is usable only after both the
        // title and LandingReady have printed, since the title appears before its commands.
        var app = await AppSession.ConnectAsync("qx");
        app.Send("run NavigateAppSection Active pset");
        await app.ShowUntilAsync("Title = Pset 1 (active)");
        await app.ShowUntilAsync(LandingReady);
        return app;
    }

    /// <summary>
    /// A newer tool (Limitless display firmware), which offers standard and basic mode, on the More pset page.
    /// </summary>
    private static async Task<AppSession> OpenMorePsetOnNewerToolAsync()
    {
        var app = await AppSession.ConnectAsync("qx");
        // Sends the tool command before opening the More pset page, so the page reads the changed
        // tool when it loads, shown by IsModeVisible = True.
        app.Tool!.Send("display 130");
        app.Send("go //MorePsetPage");
        await app.ShowUntilAsync("IsModeVisible = True");
        return app;
    }

    /// <summary>
    /// Saves the landing page's pset to a file of that name; returns the common settings the file holds.
    /// </summary>
    private static async Task<CommonSetting> SavePsetAsync(AppSession app, string name)
    {
        // The toolbar opens a list of actions, and sending an entry's exact text picks it, here to
        // open the save page.
        await app.DoAsync("run Toolbar", "Save pset");
        await app.DoAsync("Save pset", "(SavePsetPage)");
        app.Send($"set FileName.Value {name}");
        await app.DoAsync("run Save", "[toast] Save successful");
        // The file is JSON holding a PsetConfiguration; its Pset.Common part goes through
        // CommonSettingParser and is cast to CommonSetting. For example, batch count 7 entered on
        // the common settings page comes back as TotalGang 7.
        var file = JsonSerializer.Deserialize<PsetConfiguration>(
            File.ReadAllText(Path.Combine(app.DataFolder, "AppData", "Configuration", $"{name}.cfg")))!;
        return (CommonSetting)new CommonSettingParser().Parse(file.Pset.Common, false);
    }

    /// <summary>
    /// Views pset 2 (row 1) of the shown More pset page and waits for its landing page.
    /// </summary>
    private static async Task ViewPsetTwoAsync(AppSession app)
    {
        // PsetSelected takes a zero-based row, so row 1 is pset 2; the action is then picked by
        // its text.
        app.Send("run PsetSelected 1");
        app.Send("View pset");
        await app.ShowUntilAsync("Title = Pset 2");
        await app.ShowUntilAsync(LandingReady);
    }

    /// <summary>
    /// Opens pset 2 from the More pset page and loads the saved file of that name into it.
    /// </summary>
    private static async Task LoadIntoPsetTwoAsync(AppSession app, string name)
    {
        app.Send("go //MorePsetPage");
        // Waits until pset 2's row has printed, so the selection by row finds it.
        await app.ShowUntilAsync("{Id=2, Title=");
        await ViewPsetTwoAsync(app);
        await app.DoAsync("run Toolbar", "Load pset");
        await app.DoAsync("Load pset", "(LoadPsetPage)");
        // Picking the file lists "Load pset" again, and sending that text confirms the load, which
        // is finished once its toast appears.
        await app.DoAsync($"run PsetSelected {name}.cfg", "Load pset");
        await app.DoAsync("Load pset", "[toast] Load successful");
    }

    /// <summary>
    /// Switching pset 1 to prevailing torque adds a Final torque step and renames it on the More
    /// pset page; pset 2 is then set active, and both its landing page and the dashboard's active
    /// pset section must show it as active.
    /// </summary>
    [Fact]
    public async Task LandingSwitchesToPrevailingTorqueAndSetsAnotherPsetActive()
    {
        using var app = await OpenActivePsetAsync();
        app.Send("run TighteningModeChanged Prevailing torque");
        await app.ShowUntilAsync("Title=Final torque");
        app.Send("go //MorePsetPage");
        await app.ShowUntilAsync("{Id=1, Title=Prevailing torque - ");

        await ViewPsetTwoAsync(app);
        await app.DoAsync("run Toolbar", "Set active");
        app.Send("Set active");
        await app.ShowUntilAsync("Title = Pset 2 (active)");
        app.Send("go //DashboardPage");
        app.Send("run NavigateAppSection Active pset");
        await app.ShowUntilAsync("Title = Pset 2 (active)");
    }

    /// <summary>
    /// Basic mode lists two psets, with pset 1 active and holding one 10 Nm torque step; back in
    /// standard mode, the empty pset 9 in row 8 takes the Angle strategy and then lists one angle
    /// step of 360 °.
    /// </summary>
    [Fact]
    public async Task MorePsetSwitchesToBasicModeAndCreatesAPsetFromTheAngleStrategy()
    {
        using var app = await OpenMorePsetOnNewerToolAsync();
        app.Send("set SelectedMode Basic");
        var page = await app.ShowUntilAsync("Psets = [2]");
        Assert.Contains("{Id=1, Title=Torque - 10 Nm, Step=1, IsActivePset=True}", page);

        app.Send("set SelectedMode Standard");
        await app.ShowUntilAsync("{Id=9, Title=Torque - 0 Nm, Step=0, IsActivePset=False}");
        app.Send("run PsetSelected 8");
        app.Send("Angle");
        await app.ShowUntilAsync("Title = Pset 9");
        app.Send("go //MorePsetPage");
        await app.ShowUntilAsync("{Id=9, Title=Angle - 360 °, Step=1, IsActivePset=False}");
    }

    /// <summary>
    /// A batch count of 5 is saved, then "abc" is refused with "Invalid number"; leaving without
    /// saving and reopening shows 5, so the refused entry wrote nothing to the tool.
    /// </summary>
    [Fact]
    public async Task CommonSettingsAreWrittenAndARefusedEntryWritesNothing()
    {
        using var app = await OpenActivePsetAsync();
        await app.DoAsync("run StepSelected Pset common", "(CommonSettingPage)");
        app.Send("run Edit");
        app.Send("set CommonSettingUiModel.BatchCount.Value 5");
        await app.DoAsync("run Save", "Save tool data successful");

        await app.ShowUntilAsync(LandingReady);
        await app.DoAsync("run StepSelected Pset common", "(CommonSettingPage)");
        app.Send("run Edit");
        app.Send("set CommonSettingUiModel.BatchCount.Value abc");
        app.Send("run Save");
        await app.ShowUntilAsync("BatchCount={ErrorMessage=Invalid number, Value=abc");
        app.Send("go ..");
        await app.ShowUntilAsync(LandingReady);
        await app.DoAsync("run StepSelected Pset common", "(CommonSettingPage)");
        await app.ShowUntilAsync("BatchCount={ErrorMessage=null, Value=5,");
    }

    /// <summary>
    /// A target of 25 is refused against the tool's limit of 12; 12, with a high limit of 13 and a
    /// low limit of 11, is then saved. Both the step target and the reverse parameter target of 360
    /// must read back after the pages reopen.
    /// </summary>
    [Fact]
    public async Task StepAndReverseStepAreWrittenAndATargetAboveTheToolsLimitIsRefused()
    {
        using var app = await OpenActivePsetAsync();
        await app.DoAsync("run StepSelected Step 1", "(StepPage)");
        app.Send("run Edit");
        app.Send("set StepUiModel.Target.Value 25");
        app.Send("run Save");
        await app.ShowUntilAsync("Target={ErrorMessage=Must be less than or equal to 12");
        app.Send("set StepUiModel.Target.Value 12");
        app.Send("set StepUiModel.TorqueHightLimit.Value 13");
        app.Send("set StepUiModel.TorqueLowLimit.Value 11");
        await app.DoAsync("run Save", "Save tool data successful");

        await app.ShowUntilAsync(LandingReady);
        await app.DoAsync("run StepSelected Reverse parameter", "(ReverseParameterPage)");
        app.Send("run Edit");
        app.Send("set CanShowReverseParameter true");
        app.Send("set StepUiModel.Target.Value 360");
        await app.DoAsync("run Save", "Save tool data successful");

        await app.ShowUntilAsync(LandingReady);
        await app.DoAsync("run StepSelected Step 1", "(StepPage)");
        await app.ShowUntilAsync("Target={ErrorMessage=null, Value=12,");
        app.Send("go ..");
        await app.ShowUntilAsync(LandingReady);
        await app.DoAsync("run StepSelected Reverse parameter", "(ReverseParameterPage)");
        var page = await app.ShowUntilAsync("CanShowReverseParameter = True");
        Assert.Contains("Target={ErrorMessage=null, Value=360,", page);
    }

    /// <summary>
    /// In basic mode, row 0 is the active pset 1; its new unit and target must show in the More
    /// pset list as "Torque - 8 ft-lbs".
    /// </summary>
    [Fact]
    public async Task BasicModePsetTakesANewUnitAndTarget()
    {
        using var app = await OpenMorePsetOnNewerToolAsync();
        app.Send("set SelectedMode Basic");
        await app.ShowUntilAsync("Psets = [2]");
        app.Send("run PsetSelected 0");
        await app.ShowUntilAsync("Title = Torque (active)");
        app.Send("run Edit");
        app.Send("set SelectedUnit ft-lbs");
        app.Send("set StepUiModel.Target.Value 8");
        await app.DoAsync("run Save", "Save tool data successful");
        app.Send("go ..");
        await app.ShowUntilAsync("{Id=1, Title=Torque - 8 ft-lbs, Step=1, IsActivePset=True}");
    }

    /// <summary>
    /// With the pset's single torque step, a delay added at 0 ends up first or last and is refused
    /// with a toast. After a torque step is added, copied and deleted, three steps remain with the
    /// delay second, as the final page checks.
    /// </summary>
    [Fact]
    public async Task ModifyStepRefusesADelayStepLastThenWritesAddedCopiedAndDeletedSteps()
    {
        using var app = await OpenActivePsetAsync();
        await app.DoAsync("run Toolbar", "Modify step");
        await app.DoAsync("Modify step", "(ModifyStepPage)");
        await app.DoAsync("run Add 0", "Delay");
        app.Send("Delay");
        await app.DoAsync("run Save", "[toast] A delay step can't be the first or the last step.");

        await app.DoAsync("run Add 1", "Torque");
        app.Send("Torque");
        app.Send("run Copy 2");
        app.Send("run Delete 3");
        await app.DoAsync("run Save", "Save tool data successful");
        var page = await app.ShowUntilAsync("{Id=103, Title=Step 3, Icon=torque.png}");
        Assert.Contains("{Id=102, Title=Step 2, Icon=delay.png}", page);
        Assert.DoesNotContain("Step 4", page);
    }

    /// <summary>
    /// A second save under the same file name is refused with "Filename exist"; the first file
    /// loads into pset 2 with its Final torque step. Importing a copy from outside the
    /// configuration folder succeeds once, and importing it again is answered with "File
    /// available".
    /// </summary>
    [Fact]
    public async Task PsetSavedToAFileLoadsIntoAnotherPsetAndImportsOnce()
    {
        using var app = await OpenActivePsetAsync();
        app.Send("run TighteningModeChanged Prevailing torque");
        await app.ShowUntilAsync("Title=Final torque");
        await app.ShowUntilAsync(LandingReady);
        await SavePsetAsync(app, "prevailing");
        await app.ShowUntilAsync(LandingReady);
        await app.DoAsync("run Toolbar", "Save pset");
        await app.DoAsync("Save pset", "(SavePsetPage)");
        app.Send("set FileName.Value prevailing");
        app.Send("run Save");
        await app.ShowUntilAsync("FileName = {ErrorMessage=Filename exist");

        await LoadIntoPsetTwoAsync(app, "prevailing");
        await app.ShowUntilAsync("{Id=113, Title=Final torque, Icon=null}");
        await app.ShowUntilAsync(LandingReady);

        var imported = Path.Combine(app.DataFolder, "imported.cfg");
        File.Copy(Path.Combine(app.DataFolder, "AppData", "Configuration", "prevailing.cfg"), imported);
        await app.DoAsync("run Toolbar", "Load pset");
        await app.DoAsync("Load pset", "(LoadPsetPage)");
        await app.DoAsync("run Import", "[pick file]");
        // The file picker is answered by sending the full path of the copy.
        await app.DoAsync(imported, "[toast] Import successful");
        await app.ShowUntilAsync("{Name=imported.cfg");
        await app.DoAsync("run Import", "[pick file]");
        await app.DoAsync(imported, "[toast] File available");
    }

    [Fact]
    public async Task VirtualModeEditsAreSavedToAFileWithoutAToolThatLoadsIntoThatTool()
    {
        // Starts with the QX tool present but not connected, so every edit below goes only to the
        // virtual pset until "run Connection".
        using var app = await AppSession.StartAsync("qx");
        app.Send("go //AppSettingPage");
        await app.ShowUntilAsync("(AppSettingPage)");
        app.Send("set IsVirtualModeEnabled true");
        app.Send("go //DashboardPage");
        await app.ShowUntilAsync("Title=Virtual mode");
        app.Send("run NavigateAppSection Virtual mode");
        await app.ShowUntilAsync("Title = Virtual mode");
        await app.ShowUntilAsync(LandingReady);
        // The simulated tool's type: virtual mode's 20 V pistol at 12 Nm.
        await app.DoAsync("run VirtualConfig", "(ToolConfiguratorPage)");
        await app.DoAsync("set SelectedTool 20V pistol", "SelectedTool =");
        await app.DoAsync("set SelectedTorque 12 Nm", "SelectedTorque =");
        await app.DoAsync("go ..", "(PSetLandingPage)");
        await app.ShowUntilAsync("VirtualToolTitle = 20V pistol 12 Nm");
        await app.DoAsync("run StepSelected Pset common", "(CommonSettingPage)");
        app.Send("run Edit");
        app.Send("set CommonSettingUiModel.BatchCount.Value 7");
        await app.DoAsync("run Save", "Save tool data successful");
        await app.ShowUntilAsync(LandingReady);
        // The batch count of 7 set in virtual mode must reach the saved file as TotalGang 7.
        Assert.Equal(7, (await SavePsetAsync(app, "offline")).TotalGang);

        // Connected to that tool (with the virtual tool's display firmware), the file loads into pset 2 as its own.
        await app.DoAsync("go ///AppSettingPage", "(AppSettingPage)");
        await app.DoAsync("set IsVirtualModeEnabled false", "IsVirtualModeEnabled =");
        // Sent before connecting, so the connection reads the changed tool, which then raises the
        // passcode popup.
        app.Tool!.Send("display 130");
        await app.DoAsync("go ///DashboardPage", "(DashboardPage)");
        // A tool of that generation shows the default passcode popup on connecting.
        await app.DoAsync("run Connection", "4) [Close]");
        // Picks option 4, the popup's Close entry, as printed in the reply awaited just before.
        app.Send("4");
        await app.ShowUntilAsync("IsToolConnected = True");
        await LoadIntoPsetTwoAsync(app, "offline");
        await app.ShowUntilAsync(LandingReady);
        var common = await SavePsetAsync(app, "loaded");
        // After the offline file is loaded into pset 2 and saved again, the new file must still
        // hold TotalGang 7, now with ConfigurationId 2.
        Assert.Equal((7, 2), (common.TotalGang, common.ConfigurationId));
    }
}
