// Apply: writing and resetting tweaks, removing Store apps, starting uninstallers, restarting the shell.
using Microsoft.Win32;
using static Bloatynosy.Tests.Sandbox;

namespace Bloatynosy.Tests;

/// <summary>
/// Each test gets a fresh instance and so its own Sandbox, whose Dispose puts back the registry
/// branch, the catalogue files, the settings and the environment variables that the test changed.
/// </summary>
public sealed class ApplyTests : IDisposable
{
    private readonly Sandbox _box = new();

    public void Dispose() => _box.Dispose();

    /// <summary>
    /// Builds a finding that is already Wanted, with one entry "V" whose default is
    /// "&lt;deletevalue&gt;". A first Apply writes the value, and a second Apply, once Done is set,
    /// deletes it again. The tweak name "T " + value is what a Failed line reports, as in "T abc:
    /// HKLM\...\V".
    /// </summary>
    private static Finding Wanted(string path, string value, string type = "DWORD") => new()
    {
        Wanted = true,
        Tweak = new Tweak { Name = "T " + value, Entries = { new Entry { Path = path, ValueName = "V", ValueType = type, Recommended = value, Default = "<deletevalue>" } } },
    };

    [Fact]
    public void ApplyWritesRecommendedValuesAndResetsDoneOnes()
    {
        // A\V=5 gives "T value" something to delete, A\R=1 already matches "T reset" so it scans
        // as Done, and Sub\X makes the key that "T key" deletes exist.
        Set("A", "V", 5);
        Set("A", "R", 1);
        Set("Sub", "X", 1);
        // The Restart values "explorer", "Explorer" and "system" must come back as ["explorer",
        // "system"]: case-insensitive duplicates are dropped and first-seen order is kept. "T
        // skipped" has no DefaultSelected, so it is never written.
        _box.Catalogue(
            Section("T dword", "D", "1", "DefaultValue=0", "DefaultSelected=true", "Restart=explorer"),
            Section("T string", "S", "hello", "ValueType=STRING", "DefaultValue=bye", "DefaultSelected=true", "Restart=Explorer"),
            Section("T value", "V", "<deletevalue>", "DefaultValue=5", "DefaultSelected=true", "Restart=system"),
            Section("T key", "X", "<delete>", @"Path=ROOT\Sub", "DefaultValue=1", "DefaultSelected=true"),
            Section("T reset", "R", "1", "DefaultValue=0"),
            Section("T skipped", "K", "1"));
        var findings = Scanner.Scan().Where(f => f.Tweak.Name.StartsWith("T ")).ToList();
        // T reset is Done, so marking it Wanted asks for its default (0) to be written back; this
        // is the one Reset in the expected (4, 1).
        findings.Single(f => f.Tweak.Name == "T reset").Wanted = true;

        var report = Applier.Apply(findings, null, 0);

        Assert.Equal((4, 1), (report.Fixed, report.Reset));
        Assert.Empty(report.Failed);
        Assert.Equal(new[] { "explorer", "system" }, report.Restart);
        // Expected state: D=1, S="hello", V and K absent (null), R reset to 0. The last item is
        // Get("Sub") without a value name, which reports whether the key exists: false after the
        // "<delete>".
        Assert.Equal(new object?[] { 1, "hello", null, 0, null, false }, new[] { "D", "S", "V", "R", "K" }.Select(name => Get("A", name)).Append(Get("Sub")));
        var done = findings.Where(f => f.Done).Select(f => f.Tweak.Name).OrderBy(n => n).ToList();
        Assert.Equal(new[] { "T dword", "T key", "T string", "T value" }, done);
        // A fresh scan of the registry must agree with the Done flags that Apply set on the
        // findings in place.
        Assert.Equal(done, Scanner.Scan().Where(f => f.Done && f.Tweak.Name.StartsWith("T ")).Select(f => f.Tweak.Name).OrderBy(n => n));
    }

    /// <summary>
    /// Covers each value type. DWORD accepts a 0x hex form, and 4294967295 and 18446744073709551615
    /// are the largest unsigned 32- and 64-bit values. An empty STRING is still written.
    /// </summary>
    [Theory]
    [InlineData("DWORD", "0x10", RegistryValueKind.DWord)]
    [InlineData("DWORD", "4294967295", RegistryValueKind.DWord)]
    [InlineData("QWORD", "18446744073709551615", RegistryValueKind.QWord)]
    [InlineData("BINARY", "01,ab", RegistryValueKind.Binary)]
    [InlineData("EXPANDSTRING", @"%TEMP%\x", RegistryValueKind.ExpandString)]
    [InlineData("STRING", "", RegistryValueKind.String)]
    public void WrittenValuesHoldUntilReset(string type, string value, RegistryValueKind kind)
    {
        var finding = Wanted(Key + @"\Types", value, type);

        Assert.Equal(1, Applier.Apply([finding], null, 0).Fixed);
        // Registry.CurrentUser is already the HKCU hive, so the relative Branch is used here,
        // while catalogue paths carry the full "HKCU\" form in Key.
        using (var key = Registry.CurrentUser.OpenSubKey(Branch + @"\Types"))
            Assert.Equal(kind, key!.GetValueKind("V"));
        Assert.True(Scanner.Holds(finding.Tweak.Entries[0]));
        Assert.Equal(1, Applier.Apply([finding], null, 0).Reset);
        Assert.False(Scanner.Holds(finding.Tweak.Entries[0]));
    }

    [Fact]
    public void InvalidValuesFailAndAskForAdminOnlyForMachineKeys()
    {
        // 0x1FFFFFFFF needs 33 bits and cannot be a DWORD; "abc" is not a number at all and is
        // written under HKLM.
        var user = Wanted(Key + @"\Bad", "0x1FFFFFFFF");
        var machine = Wanted(@"HKLM\" + Branch, "abc");

        var report = Applier.Apply([user, machine], null, 0);

        // Failed lines appear in input order, as "tweak name: full key path\value name".
        Assert.Equal(new[] { $@"T 0x1FFFFFFFF: {Key}\Bad\V", $@"T abc: HKLM\{Branch}\V" }, report.Failed);
        Assert.True(report.NeedsAdmin);
        // Get("Bad") being false shows that a failed write does not even leave the key behind.
        Assert.False(report.Fixed > 0 || user.Done || machine.Done || (bool)Get("Bad")!);
        // With only the HKCU failure, NeedsAdmin stays false, so only a machine-key failure asks
        // for admin.
        Assert.False(Applier.Apply([user], null, 0).NeedsAdmin);
    }

    [Fact]
    public async Task RunnerRemovesStoreAppsAndStartsUninstallers()
    {
        var store = _box.Packages();
        // One uninstall command quotes a path that contains spaces; the other is an unquoted path.
        // Each script appends its arguments as a line to Temp/arguments.
        _box.Program("bloatynosy-quoted", $"\"{_box.Script("my tools/un inst.sh")}\" /quiet");
        _box.Program("bloatynosy-exe", _box.Script("my tools/uninst.exe") + " /S");
        var apps = (await PackageService.ScanAsync()).Apps;
        var news = apps.Single(a => a.Name == "Microsoft.BingNews");
        // Selects BingNews, ShellExperienceHost and both programs. The expected counts are 1
        // removed and 2 started, with no failures, so ShellExperienceHost stays in the package
        // list without being counted or reported.
        foreach (var app in apps.Where(a => a == news || a.Name == "Microsoft.Windows.ShellExperienceHost" || a.Family.StartsWith("bloatynosy-")))
            app.Selected = true;

        var report = await ChangeRunner.ApplyAsync([], apps, null);

        Assert.Empty(report.Failed);
        // A removed app is flagged Removed and loses its selection.
        Assert.Equal((1, 2, true, false), (report.Removed, report.Started, news.Removed, news.Selected));
        var left = File.ReadAllText(store);
        Assert.True(!left.Contains("Microsoft.BingNews") && left.Contains("Microsoft.BingWeather") && left.Contains("ShellExperienceHost"));
        // Uninstallers are started without being awaited, so the file is polled. Lines are sorted
        // by length because their start order is not fixed. Getting only "/S" and "/quiet" shows
        // each command was split after its program path.
        Assert.True(WaitFor(() => File.Exists(_box.Temp + "/arguments") && File.ReadAllLines(_box.Temp + "/arguments").OrderBy(line => line.Length).SequenceEqual(["/S", "/quiet"])));
    }

    [Fact]
    public async Task FailedRemovalsAreReportedAndStaySelected()
    {
        _box.Packages();
        // "Ghost" names a package that is not in the list, and "Broken" points at an executable
        // that does not exist.
        var ghost = new InstalledApp { Name = "Ghost", Uninstall = "Ghost_1.0_x64__1", Selected = true };
        var broken = new InstalledApp { Name = "Broken", IsProgram = true, Uninstall = _box.Temp + "/missing.exe /S", Selected = true };

        var report = await ChangeRunner.ApplyAsync([], [ghost, broken], null);

        Assert.Equal((0, 0), (report.Removed, report.Started));
        Assert.Collection(report.Failed,
            line => Assert.StartsWith("Ghost: Remove-AppxPackage: package Ghost_1.0_x64__1 was not found", line),
            line => Assert.StartsWith("Broken: ", line));
        // Failed apps keep their selection and are not marked Removed, so the user can retry them.
        Assert.True(!ghost.Removed && ghost.Selected && broken.Selected);
    }

    [Fact]
    public void RestartExplorerStartsTheShell()
    {
        var log = Path.Combine(_box.Temp, "explorer.log");
        // The program started by RestartExplorer writes to the file named by EXPLORER_LOG; the
        // test waits for exactly one "explorer started" line.
        _box.Env("EXPLORER_LOG", log);

        WindowsActions.RestartExplorer();

        Assert.True(WaitFor(() => File.Exists(log) && File.ReadAllText(log) == "explorer started\n"));
    }
}
