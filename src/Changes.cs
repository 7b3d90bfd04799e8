/*
 * Makes the chosen changes. Applier writes each wanted tweak's recommended values, or its defaults
 * when it is already done (a reset), and counts what worked, what failed and what must restart.
 * ChangeRunner adds the chosen apps: Store apps are removed through PowerShell, programs get their
 * own uninstaller started. WindowsActions restarts the Windows shell.
 */
using System.Diagnostics;

namespace Bloatynosy;

internal static class Applier
{
    /// <summary>
    /// Applies or resets every wanted finding and updates Done; <paramref name="more"/> is the number
    /// of steps that follow, so progress counts towards the whole run.
    /// </summary>
    public static Report Apply(IEnumerable<Finding> findings, IProgress<WorkProgress>? progress, int more)
    {
        var report = new Report();
        var wanted = findings.Where(finding => finding.Wanted).ToList();
        for (var index = 0; index < wanted.Count; index++)
        {
            var finding = wanted[index];
            var reset = finding.Done;
            progress?.Report(new WorkProgress(index, wanted.Count + more, finding.Tweak.Title, false));
            var failed = finding.Tweak.Entries.Where(entry => !Write(entry, reset)).ToList();
            foreach (var entry in failed)
                report.Failed.Add($@"{finding.Tweak.Title}: {entry.Path}\{entry.ValueName}");
            if (failed.Count > 0)
            {
                report.NeedsAdmin |= finding.Tweak.NeedsAdmin;
                continue;
            }
            finding.Done = !reset;
            if (reset) report.Reset++;
            else report.Fixed++;
            if (finding.Tweak.Restart.Length > 0 && !report.Restart.Contains(finding.Tweak.Restart, StringComparer.OrdinalIgnoreCase))
                report.Restart.Add(finding.Tweak.Restart);
        }
        return report;
    }

    /// <summary>True when the value the entry would get is a delete marker or fits its type.</summary>
    public static bool Valid(Entry entry, bool reset)
    {
        var value = reset ? entry.Default : entry.Recommended;
        return RegistryService.Deletes(value) || RegistryService.Fits(value, entry.ValueType);
    }

    private static bool Write(Entry entry, bool reset)
    {
        var value = reset ? entry.Default : entry.Recommended;
        if (!Valid(entry, reset)) return false;
        return RegistryService.DeletesKey(value) ? RegistryService.DeleteKey(entry)
            : RegistryService.Deletes(value) ? RegistryService.DeleteValue(entry)
            : RegistryService.Write(entry, value);
    }
}

internal static class ChangeRunner
{
    public static Task<Report> ApplyAsync(List<Finding> findings, List<InstalledApp> apps, IProgress<WorkProgress>? progress) => Task.Run(() =>
    {
        var removals = apps.Where(app => app.Selected && app.CanRemove).ToList();
        var first = findings.Count(finding => finding.Wanted);
        var report = Applier.Apply(findings, progress, removals.Count);
        for (var index = 0; index < removals.Count; index++)
        {
            var app = removals[index];
            progress?.Report(new WorkProgress(first + index, first + removals.Count, app.Name, false));
            try
            {
                if (app.IsProgram)
                {
                    Start(app.Uninstall);
                    report.Started++;
                }
                else
                {
                    PackageService.PowerShell($"Remove-AppxPackage -Package '{app.Uninstall}'");
                    app.Removed = true;
                    report.Removed++;
                }
                app.Selected = false;
            }
            catch (Exception error)
            {
                report.Failed.Add($"{app.Name}: {error.Message}");
            }
        }
        return report;
    });

    /// <summary>Starts an uninstall command: a quoted program or one ending in .exe, then its arguments.</summary>
    private static void Start(string command)
    {
        command = command.Trim();
        var end = command.StartsWith("\"") ? command.IndexOf('"', 1) + 1
            : command.IndexOf(".exe", StringComparison.OrdinalIgnoreCase) is >= 0 and var exe ? exe + 4
            : command.IndexOf(' ') is >= 0 and var space ? space : command.Length;
        if (end <= 0) end = command.Length;
        using var process = Process.Start(new ProcessStartInfo(command[..end].Trim('"'), command[end..].Trim()) { UseShellExecute = false });
    }
}

internal static class WindowsActions
{
    /// <summary>Ends the shell so its settings are read again, then starts it anew.</summary>
    public static void RestartExplorer()
    {
        foreach (var process in Process.GetProcessesByName("explorer"))
        {
            using (process)
            {
                process.Kill();
                process.WaitForExit(5000);
            }
        }
        using var shell = Process.Start(new ProcessStartInfo("explorer.exe") { UseShellExecute = false });
    }
}
