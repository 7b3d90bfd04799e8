// Settings: the language choice and its fallbacks, saved settings, and the catalogue update.
using System.Globalization;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Bloatynosy.Tests;

/// <summary>
/// Each test has its own Sandbox, which restores Settings.json, the chosen language and any
/// language or catalogue file that it Keeps.
/// </summary>
public sealed class SettingsTests : IDisposable
{
    private static readonly string SettingsFile = Path.Combine(AppInfo.DataFolder, "Settings.json");
    private readonly Sandbox _box = new();

    public void Dispose() => _box.Dispose();

    [Fact]
    public void ChoosingALanguageSwitchesTextsWithFallbacks()
    {
        // The counter and the original UI culture let the test see each Changed event and put the
        // culture back in finally.
        var (changed, culture) = (0, CultureInfo.CurrentUICulture);
        EventHandler count = (_, _) => changed++;
        Loc.Changed += count;
        try
        {
            Loc.Choose("de");
            // One Choose raises Changed once, saves "de" as Language in Settings.json and switches
            // the texts.
            Assert.Equal((1, "de", "Deinstallieren"), (changed, (string?)JObject.Parse(File.ReadAllText(SettingsFile))["Language"], Loc.Get("Recipe_Remove")));

            CultureInfo.CurrentUICulture = new CultureInfo("fr-FR");
            // An empty choice follows the UI culture. There is no French file, so the texts fall
            // back to English.
            Loc.Choose("");
            Assert.Equal("Uninstall", Loc.Get("Recipe_Remove"));
            CultureInfo.CurrentUICulture = new CultureInfo("de-AT");
            Loc.Choose("");
            // de-AT finds the "de" file through its parent language. A count of 3 shows that every
            // Choose raised Changed.
            Assert.Equal((3, "Deinstallieren"), (changed, Loc.Get("Recipe_Remove")));
        }
        finally { Loc.Changed -= count; CultureInfo.CurrentUICulture = culture; }
        // Lists language codes with the name each file gives in its "Language" field.
        Assert.Equal(new[] { "de Deutsch", "en English" }, Loc.Languages().Select(pair => $"{pair.Key} {pair.Value}"));

        // A text missing from the chosen language comes in English, an unknown key as itself.
        var file = Path.Combine(AppContext.BaseDirectory, "Languages", "xx.json");
        _box.Keep(file);
        File.WriteAllText(file, """{ "Language": "Test", "Tweak_Name_T some tweak": "Übersetzt" }""");
        // xx.json holds only a title. A missing text falls back to English, an unknown key is
        // returned unchanged, and Tweak.Title comes from "Tweak_Name_" plus the tweak name. With
        // no translated description, Text keeps Description.
        Loc.Choose("xx");
        var tweak = new Tweak { Name = "T some tweak", Description = "As written" };
        Assert.Equal(("Uninstall", "No_Such_Key", "Übersetzt", "As written"), (Loc.Get("Recipe_Remove"), Loc.Get("No_Such_Key"), tweak.Title, tweak.Text));
    }

    [Fact]
    public void SavedSettingsReadBack()
    {
        // The real shared settings object is changed here; the Sandbox restores it afterwards.
        var settings = AppSettings.Current;
        settings.ApiKeys["Groq"] = "groq-key";
        settings.ApiKeys["OpenAI-compatible"] = "own-key";
        (settings.Endpoint, settings.Model) = ("http://127.0.0.1:1/v1/chat/completions", "tiny");
        (settings.WindowX, settings.WindowY, settings.WindowWidth, settings.WindowHeight) = (10, 20, 800, 600);

        settings.Save();

        var read = JsonConvert.DeserializeObject<AppSettings>(File.ReadAllText(SettingsFile))!;
        // Key looks up a provider regardless of case and returns "" when none is stored.
        Assert.Equal(("groq-key", "own-key", ""), (read.Key("GROQ"), read.Key("openai-COMPATIBLE"), read.Key("Anthropic")));
        Assert.Equal((settings.Endpoint, "tiny"), (read.Endpoint, read.Model));
        Assert.Equal((10, 20, 800, 600), (read.WindowX, read.WindowY, read.WindowWidth, read.WindowHeight));
    }

    [Fact]
    public async Task CatalogueUpdateAddsNewTweaksFromTheServedFolder()
    {
        var file = Path.Combine(AppInfo.DataFolder, "WinRules.ini");
        _box.Keep(file);
        var served = Directory.CreateDirectory(Path.Combine(_box.Temp, "served")).FullName;
        // The served copy is the current catalogue plus one new section, with ROOT replaced by the
        // test branch.
        File.WriteAllText(Path.Combine(served, "WinRules.ini"), File.ReadAllText(file) + Sandbox.Section("T fresh", "V", "1").Replace("ROOT", Sandbox.Key));
        // Runs python's http.server on that folder; ChildServer appends the port as the last
        // argument.
        using var server = new ChildServer($"-m http.server --bind 127.0.0.1 --directory \"{served}\"");
        AppSettings.Current.CatalogueSource = server.Url;
        // Two seconds of slack on each side allow for file time resolution.
        var started = DateTime.Now.AddSeconds(-2);

        // The first run adds one tweak. The second finds nothing new and returns 0.
        Assert.Equal((1, 0), (await CatalogueUpdate.RunAsync(), await CatalogueUpdate.RunAsync()));
        Assert.Contains(TweakDatabase.All, t => t.Name == "T fresh");
        // Stamp reports the last write time of WinRules.ini, which the update has just set.
        Assert.Equal(File.GetLastWriteTime(file), CatalogueUpdate.Stamp());
        Assert.InRange(CatalogueUpdate.Stamp()!.Value, started, DateTime.Now.AddSeconds(2));
        AppSettings.Current.CatalogueSource = $"http://127.0.0.1:{ChildServer.FreePort()}/";
        // An unreachable source surfaces as an HttpRequestException rather than a count.
        await Assert.ThrowsAnyAsync<HttpRequestException>(CatalogueUpdate.RunAsync);
    }
}
