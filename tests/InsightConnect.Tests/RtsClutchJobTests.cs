/*
 * Runs whole user flows in the app against a simulated RTS or clutch tool, and each save is judged
 * only by what a later read from the tool shows. A session is opened for a tool kind; each step
 * sends a run, set or go command and waits for the text expected after it. Refusal tests check
 * that a validation message appears and that the tool's earlier values are still read back. The
 * helpers return the session at the point where editing can start.
 */
namespace InsightConnect.Tests;

/// <summary>
/// The RTS pset, torque estimator and clutch tool jobs, typed at the app from its
/// start and read back from the simulated tool.
/// </summary>
public class RtsClutchJobTests
{
    /// <summary>
    /// The toast text that follows a successful save, used as the marker for each save step.
    /// </summary>
    private const string Saved = "[toast] Save tool data successful";

    private static async Task<AppSession> OpenRtsPsetsAsync()
    {
        var app = await AppSession.ConnectAsync("rts");
        // Section 0 opens the pset list, which is ready once all eight psets are shown.
        app.Send("run NavigateAppSection 0");
        await app.ShowUntilAsync("Psets = [8]");
        return app;
    }

    private static async Task EditRtsPsetAsync(AppSession app, int row)
    {
        // Selecting a row opens an action sheet, and "Edit pset" then navigates to the edit page;
        // rows count from 0.
        await app.DoAsync($"run PsetSelected {row}", "[action sheet]");
        await app.DoAsync("Edit pset", "-> Edit pset");
    }

    [Fact]
    public async Task RtsPsetEditedSavedAndSetActiveIsReadBackFromTheTool()
    {
        using var app = await OpenRtsPsetsAsync();
        // Row 2 is pset 3, which the read-back later shows as ActivePsetNumber 3.
        await EditRtsPsetAsync(app, 2);
        // Lists are picked by position: torque level 25, flush level 3, rehit 1 s, snug delay 0.5 s.
        foreach (var line in new[]
                 {
                     "TorqueLevel 24", "FlushLevel 2", "BatchCount.Value 5", "RehitPrevention 2", "SnugDetectionDelayTime 5",
                 })
            await app.DoAsync($"set RtsPsetUiModel.{line}", "  RtsPsetUiModel.");
        // Turning on CanSetToActive makes the save also make this pset the active one, which the
        // refresh checks.
        await app.DoAsync("set CanSetToActive true", "CanSetToActive = True");
        await app.DoAsync("run Save", Saved);

        app.Send("run Refresh");
        var page = await app.ShowUntilAsync("ActivePsetNumber = 3");
        // The times are read back in milliseconds: the 0.5 s snug delay is 500 and the 1 s rehit
        // time is 1000.
        Assert.Contains("PsetNumber=3, TorqueLevel=25, FlushLevel=3, BatchCount=5, SnugDetectDelayTime=500, " +
                        "RehitProtectionTime=1000,", page);
        Assert.Contains("SnugDetectionDelay=True, CrossThreadPrevention=False, RehitPrevention=True,", page);
    }

    [Fact]
    public async Task RtsBatchCountOutOfRangeShowsItsMessageAndWritesNothing()
    {
        using var app = await OpenRtsPsetsAsync();
        await EditRtsPsetAsync(app, 0);
        // 150 is above the batch limit of 99, so the save must stop at validation.
        await app.DoAsync("set RtsPsetUiModel.BatchCount.Value 150", "= 150");
        app.Send("run Save");
        await app.ShowUntilAsync("ErrorMessage=Must be less than or equal to 99, Value=150");

        app.Send("run Refresh");
        // Pset 1 still shows its earlier values, including BatchCount 1, so the refused save wrote
        // nothing to the tool.
        await app.ShowUntilAsync("PsetNumber=1, TorqueLevel=10, FlushLevel=5, BatchCount=1,");
    }

    [Fact]
    public async Task TorqueEstimatorLevelIsAppliedToChosenPsets()
    {
        using var app = await AppSession.ConnectAsync("rts");
        // Section 6 is the torque estimator; a tool and a bolt size must be chosen before a target
        // torque.
        await app.DoAsync("run NavigateAppSection 6", "(TorqueEstimatorPage)");
        await app.DoAsync("set SelectedTool RHTC06", "Title=RHTC06");
        await app.DoAsync("set SelectedBolt M10", "Title=M10");
        // Outside the tool's 12 to 60 Nm no joint gets a level and Apply stays off. Typing in the entry runs its
        // text-changed command after the value reached the model; a set from here runs it before, so it runs again.
        await app.DoAsync("set TargetTorque.Value 100", "= 100");
        app.Send("run TargetChanged");
        var refused = await app.ShowUntilAsync("ErrorMessage=Must be less than or equal to 60");
        // No joint shows its switch on while the target is out of range.
        Assert.DoesNotContain("SwitchValue=True", refused);
        await app.DoAsync("run Apply", "Apply cannot run now");

        await app.DoAsync("set TargetTorque.Value 40", "= 40");
        var estimate = await app.ShowUntilAsync("Value=T19, Id=19, Title=Medium hard joint");
        // The soft joint reads ">T40" with Id 0, while the other joints carry their torque level
        // as their Id.
        Assert.Contains("Value=>T40, Id=0, Title=Soft joint", estimate);
        Assert.Contains("Value=T39, Id=39, Title=Medium soft joint", estimate);
        Assert.Contains("Value=T3, Id=3, Title=Hard joint", estimate);

        // Index 2 picks the medium hard joint, whose level is T19.
        await app.DoAsync("set SelectedJoint 2", "Title=Medium hard joint");
        await app.DoAsync("run Apply", "(EstimatorPsetPage)");
        await app.ShowUntilAsync("Psets = [8]");
        // The list counts from 0, so switches 1 and 4 choose psets 2 and 5.
        await app.DoAsync("set Psets.1.SwitchValue true", "= True");
        await app.DoAsync("set Psets.4.SwitchValue true", "= True");
        await app.DoAsync("run Apply", Saved);
        await app.WaitForAsync("(DashboardPage)");

        app.Send("run NavigateAppSection 0");
        var psets = await app.ShowUntilAsync("Psets = [8]");
        Assert.Contains("PsetNumber=2, TorqueLevel=19,", psets);
        // Pset 3 was not chosen, so it keeps its level 30 while psets 2 and 5 get 19.
        Assert.Contains("PsetNumber=3, TorqueLevel=30,", psets);
        Assert.Contains("PsetNumber=5, TorqueLevel=19,", psets);
    }

    private static async Task<AppSession> OpenClutchPsetAsync()
    {
        var app = await AppSession.ConnectAsync("clutch");
        app.Send("run NavigateAppSection 0");
        // The shown speed range of 200 to 1200 marks the clutch pset page as loaded; Edit must be
        // run before any field can change.
        await app.ShowUntilAsync("SpeedRange = {MinValue=200, MaxValue=1200}");
        app.Send("run Edit");
        await app.ShowUntilAsync("CanEdit = True");
        return app;
    }

    /// <summary>Leaves the page and opens it again, which reads the pset from the tool afresh.</summary>
    private static Task<string> ReopenClutchPsetAsync(AppSession app, string expected)
    {
        // Leaving for the dashboard and coming back makes the page read the pset again instead of
        // showing the typed values.
        app.Send("go //DashboardPage");
        app.Send("run NavigateAppSection 0");
        return app.ShowUntilAsync(expected);
    }

    [Fact]
    public async Task ClutchPsetEditedAndSavedIsReadBackFromTheTool()
    {
        using var app = await OpenClutchPsetAsync();
        foreach (var line in new[]
                 {
                     "RundownDirection Clockwise", "RundownSpeed.Value 1000", "TighteningSpeed.Value 600", "ShiftDownType Time",
                     "ShiftDownValue.Value 1.5", "RestartDelayPassCycleTime 2.0", "RestartDelayFailCycleTime 0.5",
                 })
            await app.DoAsync($"set ClutchPsetUiModel.{line}", "  ClutchPsetUiModel.");
        await app.DoAsync("run Save", Saved);

        // A fresh read builds new entries, whose messages are still unset (null).
        var page = await ReopenClutchPsetAsync(app, "RundownSpeed={ErrorMessage=null, Value=1000,");
        Assert.Contains("RundownDirection={Id=1, Title=Clockwise", page);
        Assert.Contains("ShiftDownType={Id=1, Title=Time", page);
        // 2.0 typed for the pass restart delay reads back as 2; Id 0 is shown for both restart
        // delays.
        Assert.Contains("RestartDelayPassCycleTime={Value=2, Id=0", page);
        Assert.Contains("RestartDelayFailCycleTime={Value=0.5, Id=0", page);
        Assert.Contains("ShiftDownValue={ErrorMessage=null, Value=1.5,", page);
        Assert.Contains("TighteningSpeed={ErrorMessage=null, Value=600,", page);
    }

    [Fact]
    public async Task ClutchPsetIntervalTheValidatorRefusesIsNotWritten()
    {
        using var app = await OpenClutchPsetAsync();
        // The 45 Nm tool takes speeds in steps of 5; the shift-down angle goes in steps of 20.
        await app.DoAsync("set ClutchPsetUiModel.RundownSpeed.Value 1003", "= 1003");
        app.Send("run Save");
        await app.ShowUntilAsync("ErrorMessage=Must be in steps of 5, Value=1003");
        await app.DoAsync("set ClutchPsetUiModel.RundownSpeed.Value 1000", "= 1000");
        await app.DoAsync("set ClutchPsetUiModel.ShiftDownValue.Value 730", "= 730");
        app.Send("run Save");
        await app.ShowUntilAsync("ErrorMessage=Must be in steps of 20, Value=730");

        // The 1000 typed before the second save was not written either, because that save was
        // refused as a whole, so the tool still shows 800 and 360.
        var page = await ReopenClutchPsetAsync(app, "RundownSpeed={ErrorMessage=null, Value=800,");
        Assert.Contains("ShiftDownValue={ErrorMessage=null, Value=360,", page);
    }

    [Fact]
    public async Task ClutchToolSetupSavedIsReadBackFromTheTool()
    {
        using var app = await AppSession.ConnectAsync("clutch");
        app.Send("go //ClutchToolSetupPage");
        // The setup page is loaded once the headlight shows Off with Id 0.
        await app.ShowUntilAsync("SelectedHeadlight = {Id=0, Title=Off");
        app.Send("run Edit");
        await app.ShowUntilAsync("CanEdit = True");
        await app.DoAsync("set IsBuzzerEnabled false", "= False");
        await app.DoAsync("set SelectedHeadlight High", "Title=High");
        await app.DoAsync("set IsCycleStatusEnabled false", "= False");
        await app.DoAsync("run Save", Saved);

        // Typed over without saving: only a fresh read from the tool brings the saved values back.
        await app.DoAsync("set IsBuzzerEnabled true", "= True");
        await app.DoAsync("set SelectedHeadlight Low", "Title=Low");
        await app.DoAsync("set IsCycleStatusEnabled true", "= True");
        app.Send("go //DashboardPage");
        app.Send("go //ClutchToolSetupPage");
        var page = await app.ShowUntilAsync("IsCycleStatusEnabled = False");
        Assert.Contains("IsBuzzerEnabled = False", page);
        // High reads back as Id 3.
        Assert.Contains("SelectedHeadlight = {Id=3, Title=High", page);
    }
}
