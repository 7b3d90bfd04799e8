// Recipes: capturing and saving a setup, reviewing one against a check, and the shared recipe store.
namespace Bloatynosy.Tests;

/// <summary>
/// Every test has its own Sandbox, which deletes Recipe.Folder afterwards if it did not exist
/// before.
/// </summary>
public sealed class RecipeTests : IDisposable
{
    /// <summary>
    /// The bundled recipes sit in the test output folder next to the binaries.
    /// </summary>
    private static readonly string Bundled = Path.Combine(AppContext.BaseDirectory, "Community", "Recipes");
    private readonly Sandbox _box = new();

    public void Dispose() => _box.Dispose();

    /// <summary>
    /// A finding with one entry "V" under the test branch. "reset" becomes its Default, so "" means
    /// there is nothing to reset to.
    /// </summary>
    private static Finding F(string name, bool done = false, bool wanted = false, string value = "1", string reset = "0", string group = "") => new()
    {
        Done = done, Wanted = wanted,
        Tweak = new Tweak { Name = name, Group = group, Entries = { new Entry { Path = Sandbox.Key, ValueName = "V", Recommended = value, Default = reset } } },
    };

    /// <summary>
    /// An app whose Name and Family are the same string, which is what recipes refer to.
    /// </summary>
    private static InstalledApp A(string family, AppSafety safety = AppSafety.Candidate, bool selected = false) =>
        new() { Name = family, Family = family, Safety = safety, Selected = selected };

    private static RecipeChange C(string name, bool reset = false) => new() { Name = name, Reset = reset };

    [Fact]
    public void CaptureSavesTheChosenChangesAndApps()
    {
        // Capture keeps Wanted findings only: a wanted finding that is not yet done is applied
        // (Reset false), and a done one is undone (Reset true). Of the apps, it keeps those
        // selected and not Protected.
        var recipe = Recipe.Capture([F("T apply", wanted: true), F("T undo", done: true, wanted: true), F("T left")],
            [A("F.one", selected: true), A("F.locked", AppSafety.Protected, true), A("F.left")]);
        recipe.Name = "My setup";

        recipe.Save();

        var (file, saved) = Assert.Single(Recipe.Saved());
        Assert.Equal((Recipe.Folder, "My setup"), (Path.GetDirectoryName(file), saved!.Name));
        Assert.Equal(new[] { "T apply False", "T undo True" }, saved.Changes.Select(c => $"{c.Name} {c.Reset}"));
        Assert.Equal(new[] { "F.one" }, saved.Apps);

        // The same name in other case replaces; unreadable files are listed, nameless ones by file name.
        new Recipe { Name = "MY SETUP", Apps = ["F.two"] }.Save();
        File.WriteAllText(Path.Combine(Recipe.Folder, "broken.json"), "{ not json");
        File.WriteAllText(Path.Combine(Recipe.Folder, "ab12.json"), """{ "Changes": [], "Apps": ["F.three"] }""");
        // Ordinal order puts upper case first. An unreadable file comes back with a null Recipe
        // and is shown by its file name, while a readable file without a name takes its file name
        // without the extension.
        Assert.Equal(new[] { "MY SETUP F.two", "ab12 F.three", "broken.json " },
            Recipe.Saved().Select(e => $"{e.Recipe?.Name ?? Path.GetFileName(e.File)} {e.Recipe?.Apps.Single()}").OrderBy(n => n, StringComparer.Ordinal));
    }

    [Fact]
    public void ReviewAcceptsOnlyWhatCanBeDoneAndSelectTicksExactlyThat()
    {
        var (apply, ok) = (F("T apply"), A("F.ok"));
        // Each finding triggers one refusal below: already done, a reset without being done, done
        // but with no default, a value that is not a number, and ignored by the user.
        List<Finding> findings = [apply, F("T done", done: true, wanted: true), F("T not applied"), F("T no reset", done: true, reset: ""), F("T invalid", value: "abc"), F("T hidden")];
        // "F.other" starts selected so the test can check that Select clears it. "F.gone" is
        // already Removed, and "app:" marks an ignored app in Ignored.
        List<InstalledApp> apps = [ok, new() { Family = "F.gone", Removed = true }, A("F.locked", AppSafety.Protected), A("F.hidden"), A("F.other", selected: true)];
        AppSettings.Current.Ignored.AddRange(["T hidden", "app:F.hidden"]);
        var recipe = new Recipe
        {
            Name = "R",
            Changes = [C("T apply"), C("T done"), C("T not applied", true), C("T no reset", true), C("T invalid"), C("T hidden"), C("T nowhere")],
            Apps = ["F.ok", "F.gone", "F.locked", "F.hidden", "F.missing"],
        };

        var plan = recipe.Review(findings, apps);

        // One line per change in recipe order, then one per app. An empty message means accepted.
        // A removed app and an unknown one both get AppMissing, and "T nowhere" is Unavailable.
        Assert.Equal(new[] { "", "Recipe_Done", "Recipe_NotApplied", "Recipe_NoReset", "Recipe_InvalidValues", "Recipe_Ignored", "Recipe_Unavailable",
            "", "Recipe_AppMissing", "Recipe_Protected", "Recipe_Ignored", "Recipe_AppMissing" }.Select(key => key.Length == 0 ? "" : Loc.Get(key)),
            plan.Lines.Select(line => line.Message));
        // An accepted change lists what it will write, as "path\name = value".
        Assert.Equal(new[] { Sandbox.Key + @"\V = 1" }, plan.Lines[0].Keys);
        // Select sets exactly the accepted items and clears all others, including "T done" and
        // "F.other", which were Wanted or Selected before.
        plan.Select(findings, apps);
        Assert.Equal(new[] { apply }, findings.Where(f => f.Wanted));
        Assert.Equal(new[] { ok }, apps.Where(a => a.Selected));

        // Two accepted tweaks of one group conflict, and then Select changes nothing.
        findings.AddRange([F("T left", group: "Align"), F("T right", group: "Align")]);
        plan = new Recipe { Name = "R", Changes = [C("T left"), C("T right")] }.Review(findings, apps);
        plan.Select(findings, apps);
        // Two accepted tweaks in the same Group give a Conflict problem, CanSelect becomes false,
        // and Select leaves every flag as it was.
        Assert.False(plan.CanSelect);
        Assert.Equal(new[] { Loc.Get("Recipe_Conflict") }, plan.Problems);
        Assert.Equal(new[] { apply }, findings.Where(f => f.Wanted));
    }

    /// <summary>
    /// Parse rejects: no Changes, an empty recipe, a blank name, a control character in the name,
    /// duplicate change or app names differing only in case, and a null Apps.
    /// </summary>
    [Theory]
    [InlineData("""{ "Name": "R" }""")]
    [InlineData("""{ "Name": "R", "Changes": [] }""")]
    [InlineData("""{ "Name": " ", "Changes": [{ "Name": "T a" }] }""")]
    [InlineData("""{ "Name": "R\u0007", "Changes": [{ "Name": "T a" }] }""")]
    [InlineData("""{ "Name": "R", "Changes": [{ "Name": "T a" }, { "Name": "t A" }] }""")]
    [InlineData("""{ "Name": "R", "Changes": [], "Apps": ["F.a", "f.A"] }""")]
    [InlineData("""{ "Name": "R", "Changes": [{ "Name": "T a" }], "Apps": null }""")]
    public void ParseRejectsInvalidRecipes(string json) => Assert.Throws<InvalidDataException>(() => Recipe.Parse(json));

    [Fact]
    public async Task CommunityIndexIsCheckedAndBundledRecipesRead()
    {
        // index.json lists every other .json file in the folder, hence the count minus one.
        var offered = RecipeStore.ParseIndex(File.ReadAllText(Path.Combine(Bundled, "index.json")));
        Assert.Equal(Directory.GetFiles(Bundled, "*.json").Length - 1, offered.Count);
        foreach (var entry in offered)
        {
            var recipe = await RecipeStore.ReadAsync(entry, bundled: true);
            Assert.Equal(entry.Name, recipe.Name);
            // Every change in a bundled recipe must name a catalogue tweak, compared regardless of
            // case.
            Assert.All(recipe.Changes, change => Assert.Contains(TweakDatabase.All, t => t.Name.Equals(change.Name, StringComparison.OrdinalIgnoreCase)));
        }

        // Builds one index entry with a trailing comma. The array ends in null, so a null element
        // is tested too.
        static string E(string file, string name = "B", string author = "me", string about = "\"\"") =>
            $$"""{"File":"{{file}}","Name":"{{name}}","Author":"{{author}}","Description":{{about}}},""";
        // Only "a.json" passes. The rest are a case-only duplicate, a parent or sub path, a
        // non-.json file, an empty name, an empty author and a null description.
        var index = RecipeStore.ParseIndex($"[{E("a.json", "A")}{E("A.JSON")}{E("../b.json")}{E("c/b.json")}{E("b.txt")}{E("b.json", name: "")}{E("b.json", author: "")}{E("b.json", about: "null")}null]");
        var file = Path.Combine(Bundled, "t-renamed.json");
        _box.Keep(file);
        // Written into the bundled folder; Keep deletes it again afterwards.
        File.WriteAllText(file, """{ "Name": "In the file", "Changes": [{ "Name": "T a" }] }""");

        Assert.Equal(new[] { "a.json" }, index.Select(entry => entry.File));
        // The name from the index wins over the one inside the file.
        Assert.Equal("In the index", (await RecipeStore.ReadAsync(new() { File = "t-renamed.json", Name = "In the index", Author = "me" }, bundled: true)).Name);
        // A path that leaves the recipes folder is refused with InvalidDataException even when
        // called directly.
        await Assert.ThrowsAsync<InvalidDataException>(() => RecipeStore.ReadAsync(new() { File = "../../Data/WinRules.ini", Name = "X", Author = "me" }, bundled: true));
    }
}
