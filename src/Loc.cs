/*
 * Looks up the app's texts in Languages/<code>.json beside the program: flat key-to-text files,
 * each naming itself under "Language". A key missing from the chosen language falls back to
 * English, then to the key itself. Choose saves the language and tells every page through Changed.
 */
using System.Globalization;
using Newtonsoft.Json;

namespace Bloatynosy;

internal static class Loc
{
    private static readonly string Folder = Path.Combine(AppContext.BaseDirectory, "Languages");

    private static Dictionary<string, string>? _chosen, _english;

    public static event EventHandler? Changed;

    /// <summary>The saved language code; "" follows the system.</summary>
    public static string Chosen => AppSettings.Current.Language;

    public static string Get(string key) =>
        (_chosen ??= Read(Code())).TryGetValue(key, out var text) || (_english ??= Read("en")).TryGetValue(key, out text) ? text : key;

    public static string Format(string key, params object?[] args) =>
        string.Format(CultureInfo.CurrentCulture, Get(key), args);

    /// <summary>A tweak's Name or Description in the chosen language, when its file has one.</summary>
    public static string Tweak(string field, string name, string fallback)
    {
        var key = $"Tweak_{field}_{name}";
        var text = Get(key);
        return text == key ? fallback : text;
    }

    /// <summary>Every language file as code and its own name.</summary>
    public static List<KeyValuePair<string, string>> Languages() =>
        [.. (Directory.Exists(Folder) ? Directory.GetFiles(Folder, "*.json") : [])
            .Select(file => Path.GetFileNameWithoutExtension(file))
            .Select(code => new KeyValuePair<string, string>(code, Read(code).TryGetValue("Language", out var name) ? name : code))
            .OrderBy(pair => pair.Value, StringComparer.CurrentCulture)];

    public static void Choose(string code)
    {
        AppSettings.Current.Language = code;
        AppSettings.Current.Save();
        _chosen = null;
        Changed?.Invoke(null, EventArgs.Empty);
    }

    /// <summary>The saved code, or the system's language when a file exists for it, or English.</summary>
    private static string Code()
    {
        if (Chosen.Length > 0) return Chosen;
        var system = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
        return File.Exists(Path.Combine(Folder, system + ".json")) ? system : "en";
    }

    private static Dictionary<string, string> Read(string code)
    {
        try
        {
            return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(Path.Combine(Folder, code + ".json"))) ?? [];
        }
        catch
        {
            return [];
        }
    }
}
