/*
 * Builds a catalogue of registry tweaks by reading every INI file in the data folder, the built-in
 * file first, turning each bracketed section into a tweak with one or more registry entries. The
 * merged, sorted list is cached until Forget clears it. A separate host class swaps which control
 * fills a panel, disposing the control it replaces and raising an event afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Bloatynosy;

/// <summary>
/// Reads the catalogue of tweaks from the INI files in the data folder.
/// </summary>
internal static class TweakDatabase
{
    /// <summary>
    /// Null until All is first read; Forget resets it so the next access reads the files again.
    /// </summary>
    private static List<Tweak>? _all;

    /// <summary>The full catalogue; when two files share a tweak's name, the file read later wins.</summary>
    public static List<Tweak> All => _all ??= Read();

    /// <summary>Call after the data folder changes, so the next read picks up new files.</summary>
    public static void Forget() => _all = null;

    private static List<Tweak> Read()
    {
        // Names compare case-insensitively, so "Foo" and "foo" collapse into one tweak, and the
        // later file replaces the earlier one.
        var byName = new Dictionary<string, Tweak>(StringComparer.OrdinalIgnoreCase);
        // A missing folder gives an empty list, which All still caches until Forget is called.
        if (!Directory.Exists(AppInfo.DataFolder))
            return new List<Tweak>();

        foreach (var file in Files())
            foreach (var tweak in Parse(file))
                byName[tweak.Name] = tweak;

        // Tweaks with no Category have an empty string there, so they sort ahead of every named
        // category.
        return byName.Values.OrderBy(tweak => tweak.Category).ThenBy(tweak => tweak.Name).ToList();
    }

    private static IEnumerable<string> Files()
    {
        // The built-in file is read first, then the other catalogues by name; the catalogue
        // of app commands is skipped.
        string own = Path.Combine(AppInfo.DataFolder, "WinRules.ini");
        if (File.Exists(own))
            yield return own;

        // All paths share one folder, so this ordering follows file names; any later file can
        // override tweaks from the built-in file read before it.
        foreach (var file in Directory.GetFiles(AppInfo.DataFolder, "*.ini").OrderBy(name => name))
            if (!file.Equals(own, StringComparison.OrdinalIgnoreCase) && !Path.GetFileName(file).Equals("AppRules.ini", StringComparison.OrdinalIgnoreCase))
                yield return file;
    }

    private static List<Tweak> Parse(string file)
    {
        var tweaks = new List<Tweak>();
        var section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        string name = "";

        // The empty-name check drops keys that appear before the first header, and it drops
        // sections written as "[]".
        void Close()
        {
            if (name.Length == 0)
                return;
            Tweak? tweak = Build(name, section);
            if (tweak is not null)
                tweaks.Add(tweak);
        }

        foreach (string raw in SafeLines(file))
        {
            string line = raw.Trim();
            if (line.Length == 0 || line[0] == ';')
                continue;

            // Each header closes the previous section before starting a fresh dictionary, so the
            // last section needs the Close call after the loop.
            if (line[0] == '[')
            {
                Close();
                name = line.Trim('[', ']').Trim();
                section = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                continue;
            }

            int equals = line.IndexOf('=');
            // Lines without '=' or starting with it are ignored; a repeated key in one section
            // keeps its last value.
            if (equals > 0)
                section[line.Substring(0, equals).Trim()] = Clean(line.Substring(equals + 1));
        }

        Close();
        return tweaks;
    }

    private static Tweak? Build(string name, Dictionary<string, string> section)
    {
        // A key that is missing or has an empty value yields the fallback.
        string Text(string key, string fallback = "") => section.TryGetValue(key, out string? value) && value.Length > 0 ? value : fallback;

        var tweak = new Tweak
        {
            Name        = name,
            Category    = Text("Category"),
            Description = Text("Description"),
            Restart     = Text("Restart"),
            OsVersion   = Text("OsVersion"),
            Requires    = Text("RequiresKey"),
            Group       = Text("Group"),
            Recommended = Text("DefaultSelected").Equals("true", StringComparison.OrdinalIgnoreCase),
        };

        // The first slot has no number; later slots fall back to the first slot's path and type.
        for (int n = 1; ; n++)
        {
            // Slot 1 reads ValueName and Path, and slot 2 reads ValueName2 and Path2. The loop
            // stops at the first gap, so ValueName3 is never read when ValueName2 is absent.
            string suffix = n == 1 ? "" : n.ToString();
            // This is null on the first pass, so the first slot needs its own Path.
            Entry? first = tweak.Entries.FirstOrDefault();
            string valueName = Text("ValueName" + suffix);
            string path = Text("Path" + suffix, first?.Path ?? "");
            if (valueName.Length == 0 || path.Length == 0)
                break;
            tweak.Entries.Add(new Entry
            {
                Path          = path,
                ValueName     = valueName,
                ValueType     = Text("ValueType" + suffix, first?.ValueType ?? "DWORD"),
                Recommended   = Text("RecommendedValue" + suffix),
                Default       = Text("DefaultValue" + suffix),
            });
        }

        // A section with no usable entry is dropped rather than listed.
        return tweak.Entries.Count == 0 ? null : tweak;
    }

    /// <summary>Strips the trailing comments the catalogue puts after the value on the same line.</summary>
    private static string Clean(string value)
    {
        string trimmed = value.Trim();
        // Only a semicolon preceded by a space counts, so "1 ; off" becomes "1" while "a;b" stays
        // whole.
        int comment = trimmed.IndexOf(" ;", StringComparison.Ordinal);
        return comment >= 0 ? trimmed.Substring(0, comment).Trim() : trimmed;
    }

    private static string[] SafeLines(string file)
    {
        // An unreadable file counts as empty, so one bad file doesn't stop the rest of the
        // catalogue loading.
        try { return File.ReadAllLines(file); }
        catch { return Array.Empty<string>(); }
    }
}

/// <summary>
/// Swaps the page shown in the host panel, disposing the page it replaces.
/// </summary>
internal sealed class ViewHost
{
    private readonly Panel _host;

    public ViewHost(Panel host) => _host = host;

    /// <summary>The page currently shown, or null before anything has been shown.</summary>
    public Control? Current { get; private set; }

    /// <summary>Fires after the page changes, whichever control asked for it.</summary>
    public event EventHandler? Changed;

    public void Show(Control page)
    {
        // Showing the current page again does nothing: it isn't disposed and no event fires.
        if (ReferenceEquals(page, Current))
            return;

        Control? previous = Current;
        Current = page;
        _host.SuspendLayout();
        _host.Controls.Clear();
        page.Dock = DockStyle.Fill;
        _host.Controls.Add(page);
        _host.ResumeLayout();

        // The replaced page is disposed only after the new one is in place, so callers must not
        // show it again.
        previous?.Dispose();
        Changed?.Invoke(this, EventArgs.Empty);
    }
}
