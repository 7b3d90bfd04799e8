/*
 * Keeps a setup as a list of tweak names, each with a reset flag, plus app family names, and moves
 * it between the user's choices, JSON files and a review. Capture builds one from the current
 * findings and apps. Save validates it, reuses the file of a same-named recipe or makes a new
 * GUID-named file, and swaps in a temporary copy. Parse and Saved read recipes back. Review checks
 * each entry against the scanned findings, the installed apps and the ignore list, and returns a
 * RecipePlan whose Select pushes the accepted items back onto the findings and apps.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Bloatynosy;

/// <summary>A saved setup: which Suggested tweaks and which programs.</summary>
sealed class Recipe
{
    public string Name { get; set; } = "";
    public List<RecipeChange> Changes { get; set; } = [];
    /// <summary>
    /// App family strings, matched case-insensitively against InstalledApp.Family in Review.
    /// </summary>
    public List<string> Apps { get; set; } = [];

    /// <summary>Null is your own setup. A name means the recipe borrowed from someone.</summary>
    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public string? ForkedFrom { get; set; }

    /// <summary>Recipe is the user's copy, and it stays theirs when the current setup changes.</summary>
    public Recipe Fork() => new()
    {
        Name = Name,
        ForkedFrom = ForkedFrom ?? Name,
        Changes = [.. Changes.Select(c => new RecipeChange { Name = c.Name, Reset = c.Reset })],
        Apps = [.. Apps]
    };

    /// <summary>
    /// Save creates this folder on demand, and Saved returns an empty list while it is missing.
    /// </summary>
    public static string Folder => Path.Combine(AppInfo.DataFolder, "Recipes");

    /// <summary>The recipe that matches what the user has just chosen.</summary>
    public static Recipe Capture(IEnumerable<Finding> findings, IEnumerable<InstalledApp> apps) => new()
    {
        Changes = [.. findings.Where(f => f.Wanted).Select(f => new RecipeChange { Name = f.Tweak.Name, Reset = f.Done })],
        Apps = [.. apps.Where(a => a.Selected && a.CanRemove).Select(a => a.Family)]
    };

    /// <summary>
    /// A recipe with a blank Name takes the file name without its extension, so "ab12.json" is
    /// shown as "ab12".
    /// </summary>
    public static Recipe Read(string path) => Parse(File.ReadAllText(path), Path.GetFileNameWithoutExtension(path));

    /// <summary>Everything in the folder, the ones that were edited by hand and cannot be read too.</summary>
    public static List<(string File, Recipe? Recipe)> Saved()
    {
        var entries = new List<(string File, Recipe? Recipe)>();

        if (!Directory.Exists(Folder))
            return entries;

        foreach (var file in Directory.GetFiles(Folder, "*.json"))
        {
            try
            {
                entries.Add((file, Read(file)));
            }
            catch
            {
                // A file that fails to read or validate stays in the list with a null recipe, so
                // it can still be shown or removed.
                entries.Add((file, null));
            }
        }

        // Sorted by recipe name in the current culture; unreadable files sort by their file name
        // instead.
        return [.. entries.OrderBy(entry => entry.Recipe?.Name ?? Path.GetFileName(entry.File), StringComparer.CurrentCulture)];
    }

    public static Recipe Parse(string text, string fallbackName = "")
    {
        var json = JObject.Parse(text);

        // A document without a Changes array is refused before binding, even though binding alone
        // would leave the default empty list.
        if (json["Changes"] is not JArray)
            throw new InvalidDataException(Loc.Get("Recipe_Invalid"));

        var recipe = json.ToObject<Recipe>() ?? throw new InvalidDataException(Loc.Get("Recipe_Invalid"));

        // The fallback is applied before Validate, so a file with no name still passes when a
        // fallback is given.
        if (string.IsNullOrWhiteSpace(recipe.Name))
            recipe.Name = fallbackName;

        recipe.Validate();

        return recipe;
    }

    void Validate()
    {
        // Rules: the name is 1 to 100 characters with no control characters, ForkedFrom is at most
        // 1024 characters, there is at least one change or app, no name is blank, and no name
        // repeats ignoring case, so changes "A" and "a" fail together.
        if (string.IsNullOrWhiteSpace(Name) || Name.Length > 100 || Name.Any(char.IsControl)
            || ForkedFrom is { Length: > 1024 } || ForkedFrom?.Any(char.IsControl) == true
            || Changes is null || Apps is null || Changes.Count + Apps.Count == 0
            || Changes.Any(c => c is null || string.IsNullOrWhiteSpace(c.Name))
            || Apps.Any(string.IsNullOrWhiteSpace)
            || Changes.Select(c => c.Name).Distinct(StringComparer.OrdinalIgnoreCase).Count() != Changes.Count
            || Apps.Distinct(StringComparer.OrdinalIgnoreCase).Count() != Apps.Count)
        {
            throw new InvalidDataException(Loc.Get("Recipe_Invalid"));
        }
    }

    public void Write(string path)
    {
        Validate();
        // Validate runs first, so an invalid recipe never reaches the disk.
        File.WriteAllText(path, JsonConvert.SerializeObject(this, Formatting.Indented));
    }

    public void Save()
    {
        Validate();
        Directory.CreateDirectory(Folder);

        // A second recipe with the same name would be impossible to tell apart.
        var path = Saved().FirstOrDefault(entry => entry.Recipe?.Name.Equals(Name, StringComparison.OrdinalIgnoreCase) == true).File
            ?? Path.Combine(Folder, Guid.NewGuid().ToString("N") + ".json");

        // The temporary file sits beside the target so Replace or Move stays within one folder.
        var temporary = path + ".tmp";

        try
        {
            Write(temporary);

            // Never leave the one real recipe deleted while the app is halfway through saving.
            if (File.Exists(path))
                File.Replace(temporary, path, null);
            else
                File.Move(temporary, path);
        }
        finally
        {
            // After a successful Replace or Move the temporary file is gone; this removes only
            // what a failed attempt left behind.
            if (File.Exists(temporary))
                File.Delete(temporary);
        }
    }

    public RecipePlan Review(List<Finding> findings, List<InstalledApp> apps)
    {
        // Ignored apps are stored with an "app:" prefix, and tweak names are stored bare.
        bool Hidden(string value) => AppSettings.Current.Ignored.Contains(value, StringComparer.OrdinalIgnoreCase);

        Validate();
        var plan = new RecipePlan();

        foreach (var change in Changes)
        {
            var finding = findings.FirstOrDefault(f => f.Tweak.Name.Equals(change.Name, StringComparison.OrdinalIgnoreCase));
            // The first matching case wins. For example, Reset false on a finding with Done true
            // gives "Recipe_Done", and Reset true on a finding not yet done gives
            // "Recipe_NotApplied". An empty status means the change is accepted.
            var status = finding is null || finding.Tweak.Entries.Count == 0 ? "Recipe_Unavailable"
                : Hidden(change.Name) ? "Recipe_Ignored"
                : change.Reset && finding.Tweak.Entries.Any(entry => string.IsNullOrEmpty(entry.Default)) ? "Recipe_NoReset"
                : change.Reset != finding.Done ? change.Reset ? "Recipe_NotApplied" : "Recipe_Done"
                : !finding.Tweak.Entries.All(entry => Applier.Valid(entry, change.Reset)) ? "Recipe_InvalidValues"
                : "";

            // Only accepted findings enter the plan; the others are still listed with their
            // reason.
            if (status.Length == 0)
                plan.Findings.Add(finding!);

            // For accepted changes, the touches list each Path\ValueName with the value it will
            // get: the Default when resetting, otherwise the Recommended value.
            plan.Add($"{Loc.Get(change.Reset ? "Recipe_Reset" : "Recipe_Apply")}: {finding?.Tweak.Title ?? change.Name}", status,
                status.Length > 0 ? null : [.. finding!.Tweak.Entries.Select(entry => $@"{entry.Path}\{entry.ValueName} = {(change.Reset ? entry.Default : entry.Recommended)}")]);
        }

        foreach (var family in Apps)
        {
            var app = apps.FirstOrDefault(a => a.Family.Equals(family, StringComparison.OrdinalIgnoreCase));
            // An app that is absent or already removed counts as missing, and this is checked
            // before the ignore list and before protection.
            var status = app is null || app.Removed ? "Recipe_AppMissing"
                : Hidden("app:" + family) ? "Recipe_Ignored"
                : !app.CanRemove ? "Recipe_Protected"
                : "";

            if (status.Length == 0)
                plan.Apps.Add(app!);

            // When the app is not found, the label uses the text before the first underscore of
            // the family name.
            plan.Add($"{Loc.Get("Recipe_Remove")}: {app?.Name ?? family.Split('_')[0]}", status, status.Length > 0 ? null : [family]);
        }

        // Two accepted tweaks sharing a non-empty Group conflict. The plan then records a problem,
        // and CanSelect false makes Select do nothing.
        if (plan.Findings.Where(f => f.Tweak.Group.Length > 0).GroupBy(f => f.Tweak.Group).Any(g => g.Count() > 1))
        {
            plan.Problems.Add(Loc.Get("Recipe_Conflict"));
            plan.CanSelect = false;
        }

        return plan;
    }
}

sealed class RecipeChange
{
    public string Name { get; set; } = "";
    /// <summary>
    /// True asks for the tweak's default values to be restored; false asks for the recommended
    /// ones.
    /// </summary>
    public bool Reset { get; set; }
}

sealed class RecipePlan
{
    public int Count => Findings.Count + Apps.Count;

    /// <summary>
    /// An empty status key marks an accepted line and is kept as an empty string rather than passed
    /// to Loc.Get.
    /// </summary>
    public void Add(string text, string statusKey, List<string>? touches = null) =>
        Lines.Add((text, statusKey.Length == 0 ? "" : Loc.Get(statusKey), touches ?? []));

    /// <summary>
    /// Nothing changes when the plan conflicts or accepted nothing. Otherwise every finding and app
    /// is overwritten, so items outside the plan are cleared.
    /// </summary>
    public void Select(List<Finding> findings, List<InstalledApp> apps)
    {
        if (!CanSelect || Count == 0)
            return;

        foreach (var finding in findings)
            finding.Wanted = Findings.Contains(finding);

        foreach (var app in apps)
            app.Selected = Apps.Contains(app);
    }

    public List<Finding> Findings { get; } = [];
    public List<InstalledApp> Apps { get; } = [];
    public List<(string Name, string Message, List<string> Keys)> Lines { get; } = [];
    public List<string> Problems { get; } = [];
    public bool CanSelect { get; set; } = true;
}
