/*
 * Checks that AppToolState derives the tool type, the maximum pset count and the tool flags from
 * its stored pages and tool family, and that UnInitializeState clears them. Both tests start from
 * the same QX tower tubenut state built by a shared helper.
 */
using System.Collections.ObjectModel;
using InsightConnect.Common.Enums;
using InsightConnect.DataServices.ToolCommunication;
using InsightConnect.Models.PageParsers.QX;
using InsightConnect.Models.PageParsers.QX.Factory;
using InsightConnect.Models.UiModels;

namespace InsightConnect.Tests;

public class AppToolStateTests
{
    /// <summary>
    /// The assertions below expect a tower, tubenut, Wi-Fi tool from these inputs: tool type 6 in
    /// the status page and model number QXW123.
    /// </summary>
    private static AppToolState QxTowerTubenutState()
    {
        var state = new AppToolState();
        state.SetToolFamily(ToolFamily.QX);
        state.SetToolStatus(new CurrentStatus(ReadOnlyCollection<byte>.Empty)
        {
            DisplayVersion = new Version(125, 3), ToolType = 6, ToolMaxTorque = 12.5f, IsControllerPaired = true
        });
        state.SetFactoryA(new FactoryA { ModelNumber = "QXW123" });
        return state;
    }

    [Fact]
    public void ToolTypeMaxPsetAndFlagsFollowTheStoredPagesAndFamily()
    {
        var state = QxTowerTubenutState();

        Assert.Equal(ToolType.Tower, state.ToolType);
        Assert.True(state.IsTubenutTool);
        // The maximum pset follows type and family: 32 for type 6, 34 once the type is 1, and 8
        // once the family is Revolution.
        Assert.Equal(32, state.MaxPset);
        Assert.True(state.IsWifiTool);
        Assert.True(state.IsControllerPaired);
        Assert.Equal(12.5f, state.ToolMaxTorque);

        // A page changed in place (as the virtual tool configurator does) is seen at once.
        state.CurrentStatus!.ToolType = 1;
        Assert.False(state.IsTubenutTool);
        Assert.Equal(34, state.MaxPset);

        state.SetToolFamily(ToolFamily.Revolution);
        Assert.Equal(8, state.MaxPset);
    }

    [Fact]
    public void UnInitializeStateForgetsTheToolButKeepsVirtualModeOn()
    {
        var state = QxTowerTubenutState();
        state.SetWriteAuthenticated(true);
        state.SetVirtualModeStatus(true);
        state.SetVirtualMode(new VirtualMode());
        state.SetNumberofPoles(4);

        // Virtual mode stays switched on after the reset. The stored VirtualMode settings, pole
        // count and write authentication are cleared along with the tool's pages.
        state.UnInitializeState();

        Assert.Equal(ToolFamily.Unknown, state.ToolFamily);
        Assert.Null(state.CurrentStatus);
        Assert.Null(state.FactoryA);
        Assert.Null(state.VirtualMode);
        Assert.Equal(ToolType.Unknown, state.ToolType);
        Assert.Equal(0, state.MaxPset);
        Assert.False(state.IsTubenutTool || state.IsWifiTool || state.IsControllerPaired || state.IsWriteAuthenticated);
        Assert.Equal(0, state.NumberofPoles);
        Assert.True(state.IsVirtualModeEnabled);
    }
}
