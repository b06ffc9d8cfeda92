// Stands in for the MAUI platform's start of InsightConnect (on Windows: WinUI's App and MauiWinUIApplication), on
// the console. INSIGHT_DATA names the folder that holds the app's data (preferences, app data, cache); without it,
// .insightconnect in the user's home (or in the temp folder when there is no home).
using HeadlessHost;
using InsightConnect;

var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
var dataRoot = Environment.GetEnvironmentVariable("INSIGHT_DATA") is { Length: > 0 } data ? data
    : Path.Combine(home.Length > 0 ? home : Path.GetTempPath(), ".insightconnect");
var ui = new UiThread();
var shell = Host.Start(dataRoot, typeof(App).Assembly, MauiProgram.CreateMauiApp, ui);
Host.Loop(shell, ui);
