namespace InsightConnect.Tests;

/// <summary>
/// The program from its start (HeadlessHost and ToolSimulator, as stubs/start.sh joins them).
/// </summary>
public class StartTests
{
    [Fact]
    public async Task AppStartsOnTheDashboardWithoutATool()
    {
        using var app = await AppSession.StartAsync(null);
        var screen = await app.DoAsync("show", "  commands:");
        Assert.Contains("(DashboardPage)", screen);
        Assert.Contains("IsToolConnected = False", screen);
    }

    [Theory]
    [InlineData("qx", "ToolFamily = QX")]
    [InlineData("rts", "ToolFamily = Revolution")]
    public async Task ConnectingOverUsbShowsTheToolOnTheDashboard(string family, string shown)
    {
        using var app = await AppSession.ConnectAsync(family);
        Assert.Contains(shown, await app.DoAsync("show", "  commands:"));
    }
}
