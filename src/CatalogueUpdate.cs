/*
 * Fetches the newest tweak catalogue: WinRules.ini from the folder address in the settings
 * replaces the one in the data folder, the catalogue is read again, and the number of tweak names
 * that were not there before is returned. Stamp gives the date of the file in use.
 */
namespace Bloatynosy;

internal static class CatalogueUpdate
{
    public const string Remote = "https://recipes.example/Data/";

    private static readonly HttpClient Client = new() { Timeout = TimeSpan.FromSeconds(30) };

    private static string File => Path.Combine(AppInfo.DataFolder, "WinRules.ini");

    public static async Task<int> RunAsync()
    {
        var source = AppSettings.Current.CatalogueSource;
        var text = await Client.GetStringAsync(source.TrimEnd('/') + "/WinRules.ini");
        var before = new HashSet<string>(TweakDatabase.All.Select(tweak => tweak.Name), StringComparer.OrdinalIgnoreCase);
        Directory.CreateDirectory(AppInfo.DataFolder);
        // Written beside the file first, so a failed write leaves the old catalogue whole.
        System.IO.File.WriteAllText(File + ".tmp", text);
        if (System.IO.File.Exists(File)) System.IO.File.Replace(File + ".tmp", File, null);
        else System.IO.File.Move(File + ".tmp", File);
        TweakDatabase.Forget();
        return TweakDatabase.All.Count(tweak => !before.Contains(tweak.Name));
    }

    public static DateTime? Stamp() => System.IO.File.Exists(File) ? System.IO.File.GetLastWriteTime(File) : null;
}
