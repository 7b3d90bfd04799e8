/*
 * Names the app, its version and its data folder, and describes the Windows it runs on from the
 * CurrentVersion key, falling back to the runtime's OS version when that key is missing.
 */
using Microsoft.Win32;

namespace Bloatynosy;

internal static class AppInfo
{
    public static string Name => typeof(AppInfo).Assembly.GetName().Name;

    public static string Version => typeof(AppInfo).Assembly.GetName().Version.ToString(3);

    /// <summary>Tweak INI files, Recipes/ and Settings.json live here.</summary>
    public static string DataFolder => Path.Combine(AppContext.BaseDirectory, "Data");

    private const string CurrentVersion = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion";

    /// <summary>
    /// Windows 11 still calls itself 10 in places; its builds start at 22000. Read once, since every
    /// tweak of every check asks.
    /// </summary>
    public static bool IsEleven { get; } = Build() >= 22000;

    /// <summary>One line for the About page, such as "Windows 11 Pro 23H2 (build 22631)".</summary>
    public static string Windows
    {
        get
        {
            using var key = Registry.LocalMachine.OpenSubKey(CurrentVersion);
            if (key is null)
                return Environment.OSVersion.VersionString;
            var product = key.GetValue("ProductName") as string ?? "Windows";
            // ProductName keeps saying Windows 10 on Windows 11, so the build decides.
            if (IsEleven) product = product.Replace("Windows 10", "Windows 11");
            return $"{product} {key.GetValue("DisplayVersion")} (build {key.GetValue("CurrentBuildNumber")})".Replace("  ", " ");
        }
    }

    private static int Build()
    {
        using var key = Registry.LocalMachine.OpenSubKey(CurrentVersion);
        return int.TryParse(key?.GetValue("CurrentBuildNumber") as string, out var build) ? build : Environment.OSVersion.Version.Build;
    }
}
