using System.IO.Compression;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using InsightConnect.Common.Constants;
using InsightConnect.DataServices.Parsers.QX;
using InsightConnect.Models.PageParsers.QX;

namespace InsightConnect.Tests;

/// <summary>
/// From the program's start: backup and restore, the tool log, the cycle log and the app log.
/// </summary>
public class BackupLogJobTests
{
    /// <summary>
    /// Backs the tool up, changes pset 1's batch count and restores: the tool reads back the backed-up count.
    /// </summary>
    [Theory]
    [InlineData("qx", "ActivePsetPage", "(PSetLandingPage)", "CommonSettingUiModel")]
    [InlineData("rts", "RtsPsetPage", "(RtsPsetPage)", "RtsPsetUiModel")]
    public async Task RestoringABackupBringsBackTheBackedUpValues(string family, string route, string page, string pset)
    {
        using var app = await AppSession.ConnectAsync(family);
        await BackUpAsync(app, "before");
        Assert.True(File.Exists(Path.Combine(app.DataFolder, "AppData", "Backup", "before.bac")));

        await OpenPsetAsync(app, route, page, 1);
        await app.DoAsync("run Edit", "  commands:");
        await app.DoAsync($"set {pset}.BatchCount.Value 7", "= 7");
        await app.DoAsync("run Save", "[toast] Save tool data successful");
        await app.DoAsync("go ///ClonePage", "(CloneLandingPage)");
        await OpenPsetAsync(app, route, page, 7);

        await app.DoAsync("go ///ClonePage", "(CloneLandingPage)");
        await app.DoAsync("run RestoreSelected", "(RestorePage)");
        await app.DoAsync("run BackupSelected before.bac", "4) Cancel");
        await app.DoAsync("1", "[toast] Load successful");
        await OpenPsetAsync(app, route, page, 1);
    }

    /// <summary>
    /// A name already in use is refused; a backup of another tool type is imported, once only, and refused on restore;
    /// backups are shared and deleted; a backup in the older layout is imported.
    /// </summary>
    [Fact]
    public async Task BackupsAreImportedSharedAndDeletedAndAnotherToolTypeIsRefused()
    {
        using var app = await AppSession.ConnectAsync("qx");
        await BackUpAsync(app, "pistol");
        await app.DoAsync("run BackupSelected", "(BackupPage)");
        await app.DoAsync("set FileName.Value pistol", "= pistol");
        app.Send("run Save");
        await app.ShowUntilAsync("ErrorMessage=Filename exist");

        // The same tool's backup, as an angle tool's.
        var backup = JsonNode.Parse(File.ReadAllText(Path.Combine(app.DataFolder, "AppData", "Backup", "pistol.bac")))!;
        var parser = new CurrentStatusParser();
        var status = (CurrentStatus)parser.Parse(Convert.FromBase64String((string)backup["CurrentStatus"]!), false);
        status.ToolType = ToolConstants.Virtual_20vAngleId;
        backup["CurrentStatus"] = Convert.ToBase64String(parser.GetMessagePacket(status, true));
        var angle = Path.Combine(app.DataFolder, "angle.bac");
        File.WriteAllText(angle, backup.ToJsonString());

        await app.DoAsync("go ///ClonePage", "(CloneLandingPage)");
        await app.DoAsync("run RestoreSelected", "(RestorePage)");
        await app.DoAsync("run Import", "[pick file]");
        await app.DoAsync(angle, "[toast] Import successful");
        await app.DoAsync("run Import", "[pick file]");
        await app.DoAsync(angle, "[toast] File available");
        await app.DoAsync("run BackupSelected angle.bac", "4) Cancel");
        await app.DoAsync("1", "[toast] File load invalid tool type");

        await app.DoAsync("run BackupSelected angle.bac", "4) Cancel");
        await app.DoAsync("2", "[open] share " + Path.Combine(app.DataFolder, "AppData", "Backup", "angle.bac"));
        await app.DoAsync("run BackupSelected angle.bac", "4) Cancel");
        await app.DoAsync("3", "1) Yes");
        await app.DoAsync("1", "-> Yes");
        Assert.DoesNotContain("angle.bac", await app.ShowUntilAsync("SavedBackups = [1]"));
        Assert.False(File.Exists(Path.Combine(app.DataFolder, "AppData", "Backup", "angle.bac")));

        // A backup in the older layout (pages as hex by page id), here of a tool without psets, is imported.
        var legacy = Path.Combine(app.DataFolder, "old.bac");
        File.WriteAllText(legacy, new JsonObject
        {
            ["-1"] = ToolConstants.Tower,
            ["0"] = Convert.ToHexString(Convert.FromBase64String((string)backup["CurrentStatus"]!)[7..]),
            ["50"] = Convert.ToHexString(Convert.FromBase64String((string)backup["RadioSettings"]!)),
            ["60"] = Convert.ToHexString(Convert.FromBase64String((string)backup["GeneralSettings"]!)),
        }.ToJsonString());
        await app.DoAsync("run Import", "[pick file]");
        await app.DoAsync(legacy, "[toast] Import successful");
    }

    /// <summary>
    /// The tool log is shown with the descriptions of its codes, saved as CSV and PDF, and cleared on the tool.
    /// </summary>
    [Theory]
    [InlineData("qx", "6-01", "Error code 6-01")]
    [InlineData("rts", "E-01", "RTS error code E-01")]
    public async Task ToolLogIsShownSavedAndCleared(string family, string code, string description)
    {
        using var app = await AppSession.ConnectAsync(family);
        await app.DoAsync("go ///ToolLogLandingPage", "(ToolLogLandingPage)");
        await app.DoAsync("run SectionSelected 1", "(ToolLogPage)");
        await app.ShowUntilAsync($"EventCode={code}, DateTime=");
        await app.ShowUntilAsync($"Description={description}}}");

        var csv = await SaveToolLogAsync(app, "1");
        Assert.Matches($"^Date and time,Event code,Description\r?\n[0-9/]+ [0-9:]+ [AP]M,{code},{description}\r?\n$", File.ReadAllText(csv));
        // A second PDF in the same run is saved as the first.
        foreach (var _ in new[] { 1, 2 })
        {
            var pdf = await SaveToolLogAsync(app, "2");
            Assert.Matches($"DateandtimeEventcodeDescription[0-9/]+[0-9:]+[AP]M{code}{description.Replace(" ", "")}", ReadPdfText(pdf));
            File.Delete(pdf);
        }
        File.Delete(csv);

        await app.DoAsync("run ClearToolLog", "1) Yes");
        await app.DoAsync("1", "[toast] Clear tool log successful");
        // The host takes the next line once the re-read from the tool is done.
        app.Send("run RefreshToolLog");
        Assert.Contains("ToolLogs = []", await app.DoAsync("show", "  commands:"));
    }

    /// <summary>
    /// The cycle log the tool kept (one pass, one over-torque fail) is saved as CSV and PDF with the chosen columns.
    /// </summary>
    [Fact]
    public async Task CycleLogIsSavedWithTheChosenColumns()
    {
        using var app = await AppSession.ConnectAsync("qx");
        app.Tool!.Send("eor");
        app.Tool.Send("eor fail");
        await app.ShowUntilAsync("LifetimeCycleCount=2,");

        // Date and time (4) and peak current (22) left out.
        var csv = await RetrieveCycleLogAsync(app, "csv", "CSV", 4, 22);
        Assert.Equal(
        [
            "Location ID,Lifetime cycle count,Cycle count,Pset number,Cycle result,Peak torque,Torque result,Peak angle,Angle result,Current batch count,Total batch count,Torque units,Target value,Tightening mode,Index,Torque high,Torque low,Angle high,Angle low,Step number,Motor status",
            "1,1,1,1,Pass,10,Pass,90,Pass,0,1,Nm,10,Torque,0,11,9,720,0,1,No fault",
            "1,2,2,1,Failed,12,High,90,Pass,0,1,Nm,10,Torque,0,11,9,720,0,1,Fault",
        ], File.ReadAllLines(csv));

        var pdf = ReadPdfText(await RetrieveCycleLogAsync(app, "pdf", "PDF", 4, 22));
        Assert.Contains("CyclelogSerialnumber:Q2400117Modelnumber:QXX2PT20PFH10", pdf);
        Assert.EndsWith(string.Concat(File.ReadAllLines(csv)).Replace(",", "").Replace(" ", ""), pdf);
    }

    /// <summary>
    /// A saved cycle log is listed, opened, shared and deleted; the tool's cycle log is cleared, so the next one read
    /// is empty.
    /// </summary>
    [Fact]
    public async Task SavedCycleLogsAreOpenedSharedAndDeletedAndTheToolsLogIsCleared()
    {
        using var app = await AppSession.ConnectAsync("rts");
        app.Tool!.Send("eor");
        await app.ShowUntilAsync("ToolLifeCycle=1,");
        var path = await RetrieveCycleLogAsync(app, "first", "CSV");
        Assert.Equal(2, File.ReadAllLines(path).Length);

        await app.ShowUntilAsync("Name=first.csv");
        await app.DoAsync("run LogSelected first.csv", "4) Cancel");
        await app.DoAsync("1", "[open] " + path);
        await app.DoAsync("run LogSelected first.csv", "4) Cancel");
        await app.DoAsync("2", "[open] share " + path);
        await app.DoAsync("run LogSelected first.csv", "4) Cancel");
        await app.DoAsync("3", "1) Yes");
        await app.DoAsync("1", "-> Yes");
        await app.ShowUntilAsync("CycleLogs = []");
        Assert.False(File.Exists(path));

        await app.DoAsync("run Toolbar", "3) Cancel");
        await app.DoAsync("2", "1) Yes");
        await app.DoAsync("1", "[toast] Clear cycle log successful");
        Assert.Single(File.ReadAllLines(await RetrieveCycleLogAsync(app, "second", "CSV")));
    }

    /// <summary>
    /// The app log, reached by tapping the version five times, is switched off and on again (the running logger and the
    /// stored preference follow), and its file is shared.
    /// </summary>
    [Fact]
    public async Task AppLogIsSwitchedOffAndOnAndShared()
    {
        using var app = await AppSession.StartAsync(null);
        var preferences = Path.Combine(app.DataFolder, "preferences.json");
        await OpenAppLoggerAsync(app, "IsAppLogEnabled = True");
        await app.DoAsync("set IsAppLogEnabled False", "= False");
        Assert.Contains("\"IsLogEnabled\":false", File.ReadAllText(preferences));

        await app.DoAsync("go ///DashboardPage", "(DashboardPage)");
        await OpenAppLoggerAsync(app, "IsAppLogEnabled = False");
        await app.DoAsync("set IsAppLogEnabled True", "= True");
        Assert.Contains("\"IsLogEnabled\":true", File.ReadAllText(preferences));

        var log = Directory.GetFiles(Path.Combine(app.DataFolder, "AppData", "InsightConnectLog")).Single();
        await app.DoAsync("run Share", "[open] share " + log);
    }

    private static async Task OpenAppLoggerAsync(AppSession app, string shown)
    {
        await app.DoAsync("go ///AboutPage", "(AboutPage)");
        for (var tap = 0; tap < 5; tap++)
            app.Send("run NavigateAppLogger");
        await app.WaitForAsync("(AppLoggerPage)");
        await app.ShowUntilAsync(shown);
    }

    private static async Task BackUpAsync(AppSession app, string name)
    {
        await app.DoAsync("go ///ClonePage", "(CloneLandingPage)");
        await app.DoAsync("run BackupSelected", "(BackupPage)");
        await app.DoAsync($"set FileName.Value {name}", $"= {name}");
        await app.DoAsync("run Save", "[toast] Save successful");
    }

    /// <summary>
    /// Opens pset 1 (on QX its common settings) and waits until it shows the batch count.
    /// </summary>
    private static async Task OpenPsetAsync(AppSession app, string route, string page, int batchCount)
    {
        await app.DoAsync($"go ///{route}", page);
        if (route == "ActivePsetPage")
        {
            await app.ShowUntilAsync("Title=Pset common");
            await app.DoAsync("run StepSelected 0", "(CommonSettingPage)");
        }
        await app.ShowUntilAsync($"BatchCount={{ErrorMessage=null, Value={batchCount},");
    }

    /// <summary>
    /// Saves the shown tool log as the file type answered; returns where the save put it.
    /// </summary>
    private static async Task<string> SaveToolLogAsync(AppSession app, string fileType)
    {
        await app.DoAsync("run DownloadToolLog", "3) Cancel");
        await app.DoAsync(fileType, "[saved] ");
        var path = (await app.WaitForAsync("\n")).Trim();
        await app.WaitForAsync("[toast] Save successful");
        return path;
    }

    /// <summary>
    /// Retrieves the tool's cycle log from the cycle log page into a file of the given name and type, with the columns
    /// at the given positions switched off; returns the file.
    /// </summary>
    private static async Task<string> RetrieveCycleLogAsync(AppSession app, string name, string fileType, params int[] columnsOff)
    {
        if (!(await app.DoAsync("show", "  commands:")).Contains("(CycleLogPage)"))
        {
            await app.DoAsync("go ///ToolLogLandingPage", "(ToolLogLandingPage)");
            await app.DoAsync("run SectionSelected 0", "(CycleLogPage)");
        }
        await app.DoAsync("run Toolbar", "3) Cancel");
        await app.DoAsync("1", "(RetrieveCycleLogPage)");
        await app.DoAsync($"set SelectedFileType {fileType}", $"Title={fileType}");
        foreach (var column in columnsOff)
            await app.DoAsync($"set EorParameters.{column}.SwitchValue False", "= False");
        await app.DoAsync($"set FileName.Value {name}", $"= {name}");
        await app.DoAsync("run Save", "[toast] Save successful");
        await app.ShowUntilAsync("(CycleLogPage)");
        return Path.Combine(app.DataFolder, "AppData", "ToolLog", $"{name}.{fileType.ToLowerInvariant()}");
    }

    /// <summary>
    /// The text the PDF's pages show (its text operators in its deflated content streams), in order and without
    /// spaces, as the renderer breaks words in narrow cells.
    /// </summary>
    private static string ReadPdfText(string path)
    {
        var pdf = File.ReadAllBytes(path);
        var text = Encoding.Latin1.GetString(pdf);
        var words = new List<string>();
        foreach (Match stream in Regex.Matches(text, "stream\r?\n"))
        {
            using var inflater = new ZLibStream(new MemoryStream(pdf, stream.Index + stream.Length, pdf.Length - stream.Index - stream.Length), CompressionMode.Decompress);
            using var reader = new StreamReader(inflater, Encoding.Latin1);
            try
            {
                words.AddRange(Regex.Matches(reader.ReadToEnd(), @"\((.*?)\) Tj").Select(m => m.Groups[1].Value));
            }
            catch (InvalidDataException)
            {
                // Not a deflated stream (an image).
            }
        }
        return string.Concat(words).Replace(" ", "");
    }
}
