// Drives the windows as a person would: the main window's tabs and pages, the results page's
// ticking rules and row actions, the details window, forking a recipe, the explore page's
// loading, and the report page.
using System.Reflection;
using Newtonsoft.Json;

namespace Bloatynosy.Tests;

/// <summary>
/// Each test gets a new Sandbox, disposed after it, while the AiServerFixture instance is shared by
/// every test in the class and supplies the endpoint used by the details test.
/// </summary>
public sealed class UiTests(AiServerFixture ai) : IDisposable, IClassFixture<AiServerFixture>
{
    private readonly Sandbox _box = new();

    public void Dispose() => _box.Dispose();

    /// <summary>
    /// Walks the whole tree depth first and returns every control of type T in Controls order, each
    /// parent before its descendants. Matches nested inside other matches are included, but root
    /// itself never is.
    /// </summary>
    private static List<T> All<T>(Control root) where T : Control =>
        [.. root.Controls.Cast<Control>().SelectMany(child => (child is T found ? [found] : new List<T>()).Concat(All<T>(child)))];

    /// <summary>Raises a control's Click as a mouse click would, shown or not.</summary>
    private static void Click(Control control) =>
        typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(control, [EventArgs.Empty]);

    /// <summary>
    /// Invokes a private instance event handler by name, passing a null sender and EventArgs.Empty.
    /// The name must match exactly one non-public instance method, or the reflection call fails.
    /// </summary>
    private static void Call(object target, string method) =>
        target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(target, [null, EventArgs.Empty]);

    /// <summary>
    /// Keeps the message loop running in 20 ms steps until the condition holds or 40 seconds pass.
    /// The final assert turns a timeout into a test failure instead of a hang.
    /// </summary>
    private static void Pump(Func<bool> done)
    {
        var until = DateTime.Now.AddSeconds(40);
        while (!done() && DateTime.Now < until) { Application.DoEvents(); Thread.Sleep(20); }
        Assert.True(done());
    }

    /// <summary>
    /// Builds a finding around a new Privacy tweak; an empty group means the tweak shares no group
    /// with others.
    /// </summary>
    private static Finding Finding(string name, string group = "") =>
        new() { Tweak = new Tweak { Name = name, Group = group, Category = "Privacy" } };

    [Fact]
    public void MainWindowOpensOnHomeWithItsTabsAndComesBackAtItsSize()
    {
        // The stored size is set before the form is built, and the client area is then expected to
        // match it exactly.
        AppSettings.Current.WindowWidth = 1000;
        AppSettings.Current.WindowHeight = 700;
        using (var form = new MainForm())
        {
            form.Show();
            Application.DoEvents();
            Assert.Equal((1000, 700), (form.ClientSize.Width, form.ClientSize.Height));
            var tabs = All<TopTab>(form);
            Assert.Equal(["Home", "Explore", "Settings", "About"], tabs.Select(tab => tab.Text));
            Assert.Single(All<HomeView>(form));

            // Tab indexes follow the order asserted above: 3 is About, 2 is Settings, 1 is
            // Explore.
            Click(tabs[3]);
            var about = Assert.Single(All<AboutView>(form));
            var texts = All<Label>(about).Select(label => label.Text).ToList();
            Assert.Contains($"{AppInfo.Name} v{AppInfo.Version}", texts);
            Assert.Contains(AppInfo.Windows, texts);
            Click(tabs[2]);
            Assert.Single(All<SettingsView>(form));
            Click(tabs[1]);
            // Explore loads its cards in the background, so the loop waits for three cards and an
            // enabled check button.
            Pump(() => All<TweakCard>(form).Count == 3 && All<AppButton>(form).Any(button => button.Text == Loc.Get("Main_Check") && button.Enabled));

            // A language chosen in Settings reaches the open window at once.
            Loc.Choose("de");
            Assert.Equal(Loc.Get("Nav_Home"), tabs[0].Text);
            Assert.NotEqual("Home", tabs[0].Text);
            form.Close();
        }
        // Settings.json is read only after the form has closed, and it must hold both the window
        // size and the language chosen while the form was open.
        var saved = JsonConvert.DeserializeObject<AppSettings>(File.ReadAllText(Path.Combine(AppInfo.DataFolder, "Settings.json")))!;
        Assert.Equal((1000, 700, "de"), (saved.WindowWidth, saved.WindowHeight, saved.Language));
    }

    [Fact]
    public void TickingKeepsOneChoicePerGroupAndSkipsProtectedApps()
    {
        // Left and Center share the Align group, and Other has none, which makes it the control
        // case for the one-choice-per-group rule.
        Finding left = Finding("Left", "Align"), center = Finding("Center", "Align"), other = Finding("Other");
        var news = new InstalledApp { Name = "News", Family = "news_1", Safety = AppSafety.Candidate };
        var store = new InstalledApp { Name = "Store", Family = "store_1", Safety = AppSafety.Protected };
        var mine = new InstalledApp { Name = "Mine", Family = "mine_1", Safety = AppSafety.Personal };
        // The scan carries an error, so the first node is expected to show the scan-failed text
        // rather than an app.
        using var view = new ResultView([left, center, other], new AppScan { Apps = [news, store, mine], Error = "listing failed" });
        view.ShowCategory("all", "");
        var tree = All<TreeView>(view).Single();
        // Finds the top-level node whose Tag is this exact row object, compared by reference.
        TreeNode Node(object row) => tree.Nodes.Cast<TreeNode>().Single(node => node.Tag == row);

        Assert.Equal(Loc.Get("Apps_ScanFailed"), tree.Nodes[0].Text);
        Node(left).Checked = true;
        Node(center).Checked = true;
        Node(store).Checked = true;
        // Ticking Center after Left leaves only Center wanted. Ticking the protected Store app
        // leaves it unselected.
        Assert.Equal((false, true, false), (left.Wanted, center.Wanted, store.Selected));

        var buttons = All<AppButton>(view);
        Click(buttons.Single(button => button.Text == Loc.Get("Menu_MarkAll")));
        // Mark all selects the candidate app but neither the personal nor the protected one.
        Assert.True(other.Wanted && news.Selected && !mine.Selected && !store.Selected);
        Assert.Equal(1, new[] { left, center }.Count(finding => finding.Wanted));
        // Worked count: one Align choice plus Other gives 2 to apply, and News alone gives 1
        // removal.
        Assert.Equal((2, 1), (view.ApplyCount, view.RemovalCount));
        Click(buttons.Single(button => button.Text == Loc.Get("Menu_UnmarkAll")));
        Assert.Equal(0, view.ApplyCount + view.RemovalCount);
    }

    [Fact]
    public void ApplyNowUndoNowAndIgnoreActOnTheHighlightedRow()
    {
        // The catalogue entry recommends 0 and defaults to 1, so the two actions below leave
        // different values behind.
        _box.Catalogue("[Row tweak]\nValueName=Flag\nPath=ROOT\\Row\nRecommendedValue=0\nDefaultValue=1\n");
        var findings = Scanner.Scan();
        var row = findings.Single(finding => finding.Tweak.Name == "Row tweak");
        using var view = new ResultView(findings, new AppScan());
        view.ShowCategory("all", "");
        var tree = All<TreeView>(view).Single();
        tree.SelectedNode = tree.Nodes.Cast<TreeNode>().Single(node => node.Tag == row);

        // Applying writes the recommended 0, marks the row done and clears its tick. Undoing
        // writes the default 1 back.
        Call(view, "ApplyNow");
        Assert.Equal((0, true, false), (Sandbox.Get("Row", "Flag"), row.Done, row.Wanted));
        Call(view, "UndoNow");
        Assert.Equal((1, false), (Sandbox.Get("Row", "Flag"), row.Done));

        // Ignore records the name in settings and drops the row from the current list. Only the
        // ignored category shows it again, which Restore needs in order to have a selected row.
        Call(view, "Ignore");
        Assert.Contains("Row tweak", AppSettings.Current.Ignored);
        Assert.DoesNotContain(tree.Nodes.Cast<TreeNode>(), node => node.Tag == row);
        view.ShowCategory("ignored", "");
        tree.SelectedNode = tree.Nodes.Cast<TreeNode>().Single(node => node.Tag == row);
        Call(view, "Restore");
        Assert.DoesNotContain("Row tweak", AppSettings.Current.Ignored);
    }

    [Fact]
    public void DetailsFollowTheRowAndDropAnAnswerLeftPending()
    {
        var settings = AppSettings.Current;
        (settings.AiProvider, settings.Endpoint, settings.Model, settings.AiEnabled) = ("OpenAI-compatible", ai.Endpoint, "tiny", true);
        settings.ApiKeys["OpenAI-compatible"] = AiServerFixture.ApiKey;
        Finding first = Finding("First"), second = Finding("Second");
        first.Tweak.Entries.Add(new Entry { Path = Sandbox.Key, ValueName = "One" });
        second.Tweak.Entries.Add(new Entry { Path = Sandbox.Key, ValueName = "Two" });
        using var window = new DetailWindow();
        var answer = All<RichTextBox>(window).Single(box => box.Name == "answerBox");
        var explain = All<AppButton>(window).Single(button => button.Text == Loc.Get("Explain_Action"));

        // The answer for the first entry is left pending while the second is shown. After two
        // seconds the box must still hold the hint, so the late answer was dropped.
        window.ShowEntry(first, "first");
        window.Ask();
        window.ShowEntry(second, "second");
        var until = DateTime.Now.AddSeconds(2);
        while (DateTime.Now < until) { Application.DoEvents(); Thread.Sleep(20); }
        Assert.Equal(Loc.Get("Explain_Hint"), answer.Text);

        window.Ask();
        // The answer for the second entry is expected to mention its value name, Two, after a
        // backslash.
        Pump(() => answer.Text.Contains(@"\Two"));
        settings.AiEnabled = false;
        // With AI turned off, showing any entry disables the explain button.
        window.ShowEntry(first, "first");
        Assert.False(explain.Enabled);
    }

    [Fact]
    public void ForkSavesTheTickedEntriesUnderANewName()
    {
        // The recipe has two changes and one app. Node 1 is change B, and unticking it should
        // leave it out of the fork.
        var shared = new Recipe { Name = "Shared", Changes = [new RecipeChange { Name = "A" }, new RecipeChange { Name = "B", Reset = true }], Apps = ["news_1"] };
        using var dialog = new RecipeDialog(shared);
        All<TreeView>(dialog).Single().Nodes[1].Checked = false;

        var fork = dialog.CreateFork();
        fork.Save();

        // The fork's name comes from the fork-name format applied to the original name, and it
        // records the name it was forked from.
        Assert.Equal((Loc.Format("Recipe_ForkName", "Shared"), "Shared"), (fork.Name, fork.ForkedFrom));
        var saved = Assert.Single(Recipe.Saved()).Recipe!;
        Assert.Equal((fork.Name, "A", "news_1"), (saved.Name, Assert.Single(saved.Changes).Name, Assert.Single(saved.Apps)));
        // The original recipe keeps both changes, so forking works on its own set of changes.
        Assert.Equal(2, shared.Changes.Count);
    }

    [Fact]
    public void ExploreHoldsTheWindowOnlyWhileItsIndexLoads()
    {
        using var form = new Form();
        var view = new RecipeView { Dock = DockStyle.Fill };
        var busy = new List<bool>();
        Recipe? previewed = null;
        view.BusyChanged += (_, value) => busy.Add(value);
        view.PreviewRequested += (_, recipe) => previewed = recipe;
        form.Controls.Add(view);
        form.Show();
        // Loading the index should raise busy exactly twice, first true and then false.
        Pump(() => busy.Count == 2);
        Assert.Equal([true, false], busy);
        var cards = All<TweakCard>(view);
        Assert.Equal(3, cards.Count);

        Click(cards[0]);
        Pump(() => previewed is not null);
        Assert.Equal(((CommunityRecipe)cards[0].Tag!).Name, previewed!.Name);
        // Previewing a card must not mark the window busy again.
        Assert.Equal(2, busy.Count);
        view.OnSearch("zzz-nothing");
        // A search that matches nothing hides every card.
        Assert.All(cards, card => Assert.False(card.Visible));
    }

    [Fact]
    public void ReportNamesFailuresAndRestartsExplorerWhenAsked()
    {
        var log = Path.Combine(_box.Temp, "explorer.log");
        // The test expects an explorer restart to create this log file, so the file appearing
        // confirms that the restart ran.
        _box.Env("EXPLORER_LOG", log);
        var report = new Report { Fixed = 2, NeedsAdmin = true };
        report.Failed.Add(@"Policy: HKLM\SOFTWARE\Policies\X\Value");
        report.Restart.Add("explorer");
        using var form = new Form();
        var view = new ReportView(report);
        form.Controls.Add(view);
        form.Show();

        var failures = All<RichTextBox>(view).Single().Text;
        Assert.StartsWith(Loc.Get("Report_Admin"), failures);
        Assert.Contains(report.Failed[0], failures);
        var link = All<LinkLabel>(view).Single();
        Assert.True(link.Visible);
        // Raises the link's click for its first link, as a user click would.
        typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance)!
            .Invoke(link, [new LinkLabelLinkClickedEventArgs(link.Links[0])]);
        Assert.True(Sandbox.WaitFor(() => File.Exists(log)));
        // After a restart has been asked for, the link is disabled.
        Assert.False(link.Enabled);

        report.Restart.Clear();
        // With nothing left to restart, refreshing the view hides the link.
        view.RefreshLanguage();
        Assert.False(link.Visible);
    }
}
