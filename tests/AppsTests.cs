// Installed apps: programs from the Uninstall keys, Store apps from the package stand-in, safety ratings.
using Newtonsoft.Json.Linq;

namespace Bloatynosy.Tests;

/// <summary>
/// Each test runs against its own Sandbox, so the Uninstall keys and APPX_PACKAGES that it sets are
/// removed afterwards.
/// </summary>
public sealed class AppsTests : IDisposable
{
    private readonly Sandbox _box = new();

    public void Dispose() => _box.Dispose();

    [Fact]
    public async Task ScanListsProgramsAndStoreAppsWithTheirSafety()
    {
        _box.Packages();
        // Creates an HKCU Uninstall key whose DisplayName is "Name of bloatynosy-test-app" and
        // whose Publisher is "Test Publisher".
        _box.Program("bloatynosy-test-app", "/opt/test/uninstall --quiet");

        var scan = await PackageService.ScanAsync();

        Assert.Equal("", scan.Error);
        var program = scan.Apps.Single(a => a.Family == "bloatynosy-test-app");
        // A program takes its Name from DisplayName, its Family from the key name and its
        // Uninstall from UninstallString, and is rated Personal.
        Assert.Equal(("Name of bloatynosy-test-app", "Test Publisher", "/opt/test/uninstall --quiet", true, AppSafety.Personal),
            (program.Name, program.Publisher, program.Uninstall, program.IsProgram, program.Safety));
        var store = scan.Apps.Where(a => !a.IsProgram).ToDictionary(a => a.Name);
        // The package list contains this entry, but the scan leaves it out.
        Assert.DoesNotContain("Microsoft.VCLibs.140.00", store.Keys);
        var news = store["Microsoft.BingNews"];
        // For a Store app, Uninstall holds the full package name, while Family holds the family
        // name.
        Assert.Equal(("Microsoft.BingNews_8wekyb3d8bbwe", "Microsoft Corporation", "Microsoft.BingNews_4.55.62231.0_x64__8wekyb3d8bbwe", AppSafety.Candidate),
            (news.Family, news.Publisher, news.Uninstall, news.Safety));
        Assert.Equal((AppSafety.Protected, AppSafety.Protected, AppSafety.Personal),
            (store["Microsoft.WindowsStore"].Safety, store["Microsoft.Windows.ShellExperienceHost"].Safety, store["SpotifyAB.SpotifyMusic"].Safety));
    }

    [Fact]
    public async Task BrokenPackageStoreKeepsTheProgramsAndReportsTheError()
    {
        // Points APPX_PACKAGES at a file that does not exist: the programs are still listed, no
        // Store app is, and Error explains why.
        _box.Env("APPX_PACKAGES", Path.Combine(_box.Temp, "missing.json"));
        _box.Program("bloatynosy-test-app", "/opt/test/uninstall");

        var scan = await PackageService.ScanAsync();

        Assert.Contains("could not be read", scan.Error);
        Assert.Contains(scan.Apps, a => a.Family == "bloatynosy-test-app");
        Assert.DoesNotContain(scan.Apps, a => !a.IsProgram);
    }

    [Fact]
    public async Task WhatCannotBeRemovedStaysProtectedWhateverTheRulesSay()
    {
        var store = _box.Packages();
        var packages = JArray.Parse(File.ReadAllText(store));
        // Marks BingNews NonRemovable in the copied package list, which otherwise rates it
        // Candidate.
        packages.Single(p => (string?)p["Name"] == "Microsoft.BingNews")["NonRemovable"] = true;
        File.WriteAllText(store, packages.ToString());
        var rules = Path.Combine(AppInfo.DataFolder, "AppRules.ini");
        _box.Keep(rules);
        // Appends a [Candidate] rule naming the program's display name. Keep restores AppRules.ini
        // afterwards.
        File.AppendAllText(rules, "\n[Candidate]\nName of bloatynosy-test-app\n");
        // An empty command leaves out UninstallString, so there is nothing to run. Both apps must
        // still come out Protected despite the rule.
        _box.Program("bloatynosy-test-app", "");

        var apps = (await PackageService.ScanAsync()).Apps;

        Assert.Equal(AppSafety.Protected, apps.Single(a => a.Family == "bloatynosy-test-app").Safety);
        Assert.Equal(AppSafety.Protected, apps.Single(a => a.Name == "Microsoft.BingNews").Safety);
    }
}
