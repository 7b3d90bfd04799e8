/*
 * Defines the three app safety groups and the page contracts for search and language refresh.
 * Also holds the plain records a check and a run pass around: catalogue entries and tweaks, the
 * findings of a check, installed apps, progress reports and the report of a run.
 */
namespace Bloatynosy;

internal enum AppSafety { Personal, Candidate, Protected }

internal interface ISearchablePage { string SearchHintKey { get; } void OnSearch(string text); }
internal interface ITranslated { void RefreshLanguage(); }

/// <summary>One registry value of a tweak; values travel as strings, as RegistryService takes them.</summary>
internal sealed class Entry
{
    public string Path { get; set; } = "";
    public string ValueName { get; set; } = "";
    public string ValueType { get; set; } = "DWORD";
    public string Recommended { get; set; } = "";
    public string Default { get; set; } = "";
}

/// <summary>One section of the catalogue, with the texts the pages show in the chosen language.</summary>
internal sealed class Tweak
{
    public string Name { get; set; } = "";
    public string Category { get; set; } = "";
    public string Description { get; set; } = "";
    public string Restart { get; set; } = "";
    public string OsVersion { get; set; } = "";
    public string Requires { get; set; } = "";
    public string Group { get; set; } = "";
    public bool Recommended { get; set; }
    public List<Entry> Entries { get; } = [];

    public string Title => Loc.Tweak("Name", Name, Name);
    public string Text => Loc.Tweak("Description", Name, Description);
    public string Where => Loc.Get("Where_" + Category);
    /// <summary>Writing under HKLM needs administrator rights.</summary>
    public bool NeedsAdmin => Entries.Any(entry => entry.Path.StartsWith("HKLM\\", StringComparison.OrdinalIgnoreCase)
        || entry.Path.StartsWith("HKEY_LOCAL_MACHINE\\", StringComparison.OrdinalIgnoreCase));
}

/// <summary>A tweak as the last check found it: Done when every entry holds, Wanted when ticked.</summary>
internal sealed class Finding
{
    public Tweak Tweak { get; set; } = new();
    public bool Done { get; set; }
    public bool Wanted { get; set; }
}

internal sealed record WorkProgress(int Completed, int Total, string Text, bool Indeterminate);

/// <summary>A program from the Uninstall keys or a Store app; Family is its key name or package family.</summary>
internal sealed class InstalledApp
{
    public string Name { get; set; } = "";
    public string Family { get; set; } = "";
    public string Publisher { get; set; } = "";
    /// <summary>The uninstall command of a program, or the full package name of a Store app.</summary>
    public string Uninstall { get; set; } = "";
    public bool IsProgram { get; set; }
    public AppSafety Safety { get; set; }
    public bool Removed { get; set; }
    public bool Selected { get; set; }
    public bool CanRemove => !Removed && Safety != AppSafety.Protected;
}

/// <summary>The apps a check found; Error is empty unless the Store listing failed.</summary>
internal sealed class AppScan
{
    public List<InstalledApp> Apps { get; set; } = [];
    public string Error { get; set; } = "";
}

/// <summary>What one run did, for the report page.</summary>
internal sealed class Report
{
    public int Fixed { get; set; }
    public int Reset { get; set; }
    public int Removed { get; set; }
    public int Started { get; set; }
    public List<string> Failed { get; } = [];
    public bool NeedsAdmin { get; set; }
    public List<string> Restart { get; } = [];
}
