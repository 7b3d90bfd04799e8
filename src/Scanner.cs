/*
 * Decides which tweaks apply to this machine and whether each already holds. Scan keeps the tweaks
 * that pass Fits, checks every entry against its recommended value in the registry, and builds one
 * Finding per tweak. Recommended tweaks that are not yet done are preselected. Progress is
 * reported before each check and once more at the end.
 */
namespace Bloatynosy;

static class Scanner
{
    /// <summary>
    /// Checks every tweak this Windows version offers.
    /// </summary>
    public static List<Finding> Scan(IProgress<WorkProgress>? progress = null)
    {
        var tweaks = TweakDatabase.All.Where(Fits).ToList();
        var findings = new List<Finding>(tweaks.Count);

        for (var index = 0; index < tweaks.Count; index++)
        {
            var tweak = tweaks[index];

            progress?.Report(new WorkProgress(index, tweaks.Count,
                Loc.Format("Progress_Checking", tweak.Title, index + 1, tweaks.Count), false));

            // A tweak counts as done only when every entry matches; a tweak with no entries counts
            // as done.
            var done = tweak.Entries.All(Holds);
            findings.Add(new Finding { Tweak = tweak, Done = done, Wanted = !done && tweak.Recommended });
            // The last report uses count of count, so a progress bar reaches full.
            if (index == tweaks.Count - 1)
                progress?.Report(new WorkProgress(tweaks.Count, tweaks.Count, Loc.Format("Progress_Checked", tweaks.Count), false));
        }

        return findings;
    }

    /// <summary>
    /// Compares the live registry value with Recommended, where a delete marker holds only when the
    /// value or key is absent.
    /// </summary>
    internal static bool Holds(Entry entry) => RegistryService.Matches(entry, entry.Recommended);

    /// <summary>
    /// A tweak fits when it is meant for this Windows version and one of the keys it
    /// requires is present.
    /// </summary>
    public static bool Fits(Tweak tweak) =>
        (tweak.OsVersion.Length == 0 || (tweak.OsVersion == "11") == AppInfo.IsEleven)
            // Any one of several keys, separated by "|"
            && (tweak.Requires.Length == 0 || tweak.Requires.Split('|').Any(RegistryService.Exists));
}
