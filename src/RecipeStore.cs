/*
 * Lists and fetches shared recipes. OfferedAsync reads an index of CommunityRecipe entries from
 * the remote folder, or from the bundled copy when the request fails or times out, and reports
 * which source answered. ParseIndex drops entries that fail Valid or repeat a file name. ReadAsync
 * loads one entry from the chosen source, parses it as a Recipe and forces the index's name onto
 * it.
 */
using Newtonsoft.Json;

namespace Bloatynosy;

/// <summary>A recipe somebody shared through the Community folder of the repository.</summary>
sealed class CommunityRecipe
{
    public string File { get; set; } = "";
    public string Name { get; set; } = "";
    public string Author { get; set; } = "";
    public string Description { get; set; } = "";

    /// <summary>
    /// A null text fails, so an index entry whose Description is JSON null is dropped.
    /// </summary>
    static bool Fits(string? text, int most) => text is not null && text.Length <= most && !text.Any(char.IsControl);

    /// <summary>
    /// File must be a bare name made of letters, digits, '-', '.' and '_', ending in .json. With no
    /// slashes, combining it with Remote or Bundled cannot leave that folder.
    /// </summary>
    public bool Valid => !string.IsNullOrWhiteSpace(Name) && Fits(Name, 100)
        && !string.IsNullOrWhiteSpace(Author) && Fits(Author, 60) && Fits(Description, 300)
        && !string.IsNullOrEmpty(File) && File.EndsWith(".json", StringComparison.OrdinalIgnoreCase)
        && File.All(c => char.IsLetterOrDigit(c) || c is '-' or '.' or '_') && !File.Contains("..");
}

/// <summary>The recipes the author offers, read from the index file in the repository.</summary>
static class RecipeStore
{
    const string Remote = "https://recipes.example/Community/Recipes/";
    static readonly string Bundled = Path.Combine(AppContext.BaseDirectory, "Community", "Recipes");
    /// <summary>
    /// One shared client: a request times out after 15 seconds, and response bodies are buffered up
    /// to 1,000,000 bytes.
    /// </summary>
    static readonly HttpClient Client = new() { Timeout = TimeSpan.FromSeconds(15), MaxResponseContentBufferSize = 1000000 };

    /// <summary>Entries that are missing their name or point outside the Community folder are left out.</summary>
    public static List<CommunityRecipe> ParseIndex(string text)
    {
        var all = JsonConvert.DeserializeObject<List<CommunityRecipe>>(text) ?? throw new InvalidDataException(Loc.Get("Recipe_Invalid"));
        var kept = new List<CommunityRecipe>();

        foreach (var entry in all)
        {
            // For a file listed twice, ignoring case, the first entry wins.
            if (entry is not null && entry.Valid && !kept.Any(k => k.File.Equals(entry.File, StringComparison.OrdinalIgnoreCase)))
                kept.Add(entry);
        }

        return kept;
    }

    /// <summary>Without a connection, the copy that shipped with the app still answers.</summary>
    public static async Task<(List<CommunityRecipe> Recipes, bool Offline)> OfferedAsync()
    {
        try
        {
            // Only request failures and timeouts fall back to the bundled index; a malformed
            // remote index throws to the caller.
            return (ParseIndex(await Client.GetStringAsync(Remote + "index.json")), false);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            // Offline true tells the caller to pass bundled true to ReadAsync, so the recipe comes
            // from the same place as the index.
            return (ParseIndex(File.ReadAllText(Path.Combine(Bundled, "index.json"))), true);
        }
    }

    public static async Task<Recipe> ReadAsync(CommunityRecipe entry, bool bundled)
    {
        // Valid is checked again here because File is about to become part of a path or URL.
        if (!entry.Valid)
            throw new InvalidDataException(Loc.Get("Recipe_Invalid"));

        var text = bundled ? File.ReadAllText(Path.Combine(Bundled, entry.File))
            : await Client.GetStringAsync(Remote + Uri.EscapeDataString(entry.File));

        var recipe = Recipe.Parse(text, entry.Name);
        // The index name replaces whatever name the file carried; Valid already limits it to 100
        // characters with no control characters.
        recipe.Name = entry.Name;
        return recipe;
    }
}
