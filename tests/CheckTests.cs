// Check: reading the catalogue files, which tweaks fit this PC, and which already hold.
using static Bloatynosy.Tests.Sandbox;

namespace Bloatynosy.Tests;

/// <summary>
/// Tests write their own tweaks to Tests.ini through the Sandbox and filter the scan to names
/// starting "T ", so the real catalogue entries do not interfere.
/// </summary>
public sealed class CheckTests : IDisposable
{
    private readonly Sandbox _box = new();

    public void Dispose() => _box.Dispose();

    [Fact]
    public void ScanFindsDoneOpenAndWantedTweaks()
    {
        Set("A", "On", 0);
        Set("A", "Flag", "x");
        // Done is decided by the registry alone: "<deletevalue>" is done when the value is absent
        // and "<delete>" when the key is absent. "0x1" does not equal the stored 0. A Done tweak
        // is not Wanted even with DefaultSelected=true.
        _box.Catalogue(
            Section("T done", "On", "0", "DefaultSelected=true"),
            Section("T wanted", "Off", "1", "DefaultSelected=true"),
            Section("T open", "On", "0x1"),
            Section("T value absent", "Missing", "<deletevalue>"),
            Section("T value present", "Flag", "<deletevalue>"),
            Section("T key absent", "X", "<delete>", @"Path=ROOT\Gone"),
            Section("T key present", "X", "<delete>"));

        var found = Scanner.Scan().Where(f => f.Tweak.Name.StartsWith("T ")).ToDictionary(f => f.Tweak.Name, f => (f.Done, f.Wanted));

        Assert.Equal(new Dictionary<string, (bool, bool)>
        {
            // Wanted is true only for the DefaultSelected tweak that is not yet done; tweaks
            // without DefaultSelected stay unwanted either way.
            ["T done"] = (true, false), ["T wanted"] = (false, true), ["T open"] = (false, false),
            ["T value absent"] = (true, false), ["T value present"] = (false, false),
            ["T key absent"] = (true, false), ["T key present"] = (false, false),
        }, found);
    }

    [Fact]
    public void ScanKeepsOnlyTweaksForThisWindowsWithARequiredKey()
    {
        Set("A", "On", 0);
        // Picks the Windows version this machine reports, and the other one, so that exactly one
        // OsVersion section fits.
        string here = AppInfo.IsEleven ? "11" : "10", elsewhere = AppInfo.IsEleven ? "10" : "11";
        // RequiresKey lists keys separated by '|'. "T fits" passes because ROOT\A exists although
        // ROOT\Nope does not, while "T needs key" names only the missing key and is dropped.
        _box.Catalogue(
            Section("T fits", "On", "0", "OsVersion=" + here, @"RequiresKey=ROOT\Nope|ROOT\A"),
            Section("T other windows", "On", "0", "OsVersion=" + elsewhere),
            Section("T needs key", "On", "0", @"RequiresKey=ROOT\Nope"));

        Assert.Equal(new[] { "T fits" }, Scanner.Scan().Select(f => f.Tweak.Name).Where(name => name.StartsWith("T ")));
    }

    [Fact]
    public void CatalogueFilesFollowTheParsingRules()
    {
        // The lines before the first section are ignored. In RecommendedValue, only the " ; ..."
        // tail is treated as a comment, so "a;b" survives. Numbered slots 2 and 3 become extra
        // entries, and slot 5 is not read because slot 4 is absent.
        _box.Catalogue("""
            Orphan=1
            [T slots]
            ValueName=One
            Path=ROOT\P
            ValueType=STRING
            RecommendedValue=a;b ; a comment
            DefaultValue=x
            ValueName2=Two
            RecommendedValue2=1 ; another
            ValueName3=Three
            Path3=ROOT\Q
            ValueType3=DWORD
            ValueName5=Five
            [T no entries]
            Description=Nothing to write
            []
            ValueName=Nameless
            Path=ROOT\P
            [disable ADVERTISING id]
            ValueName=Mine
            Path=ROOT\P
            """);

        var all = TweakDatabase.All;
        // Slot 2 inherits Path and ValueType from slot 1 but not DefaultValue. Slot 3 has its own
        // Path and type but no values. Substring strips the "HKCU\Software\BloatynosyTests\"
        // prefix.
        Assert.Equal(new[] { @"P\One STRING a;b x", @"P\Two STRING 1 ", @"Q\Three DWORD  " }, all.Single(t => t.Name == "T slots").Entries
            .Select(e => $@"{e.Path.Substring(Key.Length + 1)}\{e.ValueName} {e.ValueType} {e.Recommended} {e.Default}"));
        // A section with no entries is dropped, and so is one with an empty name.
        Assert.DoesNotContain(all, t => t.Name == "T no entries" || t.Name.Length == 0);
        // The test section replaces the catalogue's "Disable advertising ID" tweak, matched
        // regardless of case, leaving one tweak with only the "Mine" entry.
        var replaced = Assert.Single(all, t => t.Name.Equals("Disable advertising ID", StringComparison.OrdinalIgnoreCase));
        Assert.Equal("Mine", replaced.Entries.Single().ValueName);
    }
}
