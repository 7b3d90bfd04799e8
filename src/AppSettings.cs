/*
 * The user's settings, kept as Settings.json in the data folder. Current reads the file once; a
 * missing or unreadable file gives the defaults. Save writes every value back.
 */
using Newtonsoft.Json;

namespace Bloatynosy;

internal sealed class AppSettings
{
    private static string File => Path.Combine(AppInfo.DataFolder, "Settings.json");

    private static AppSettings? _current;

    public static AppSettings Current => _current ??= Load();

    /// <summary>Tweak names, and "app:" plus a family for apps, that the results leave aside.</summary>
    public List<string> Ignored { get; set; } = [];
    public int WindowX { get; set; }
    public int WindowY { get; set; }
    public int WindowWidth { get; set; }
    public int WindowHeight { get; set; }
    public bool DarkMode { get; set; }
    public bool AiEnabled { get; set; }
    public string AiProvider { get; set; } = Explainer.Providers[0];
    public Dictionary<string, string> ApiKeys { get; set; } = new(StringComparer.OrdinalIgnoreCase);
    public string Endpoint { get; set; } = "";
    public string Model { get; set; } = "";
    /// <summary>A language code such as "de"; empty follows the system.</summary>
    public string Language { get; set; } = "";
    /// <summary>The folder address that CatalogueUpdate reads WinRules.ini from.</summary>
    public string CatalogueSource { get; set; } = CatalogueUpdate.Remote;

    /// <summary>The saved key of a provider, or "".</summary>
    public string Key(string provider) =>
        ApiKeys.FirstOrDefault(pair => pair.Key.Equals(provider, StringComparison.OrdinalIgnoreCase)).Value ?? "";

    private static AppSettings Load()
    {
        try
        {
            if (System.IO.File.Exists(File))
                return JsonConvert.DeserializeObject<AppSettings>(System.IO.File.ReadAllText(File)) ?? new AppSettings();
        }
        catch
        {
            // A damaged file gives the defaults; the next Save writes a good one.
        }
        return new AppSettings();
    }

    public void Save()
    {
        Directory.CreateDirectory(AppInfo.DataFolder);
        System.IO.File.WriteAllText(File, JsonConvert.SerializeObject(this, Formatting.Indented));
    }
}
