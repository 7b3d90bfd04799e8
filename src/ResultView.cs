/*
 * Shows scan results as a flat, checkable TreeView whose node tags are the live Finding and
 * InstalledApp objects, so ticking a row writes straight into Wanted or Selected on the lists
 * passed in. ShowCategory, OnSearch, language changes and ignore or restore all lead to Fill,
 * which clears ticks on ignored items, rebuilds the rows through Rows and ShowRows, then raises
 * CountsChanged. ShowRows ends by calling Picked, which refreshes SummaryText and DetailText and
 * raises SelectionChanged, so the action buttons update. The _filling flag stops AfterCheck from
 * writing back while nodes are rebuilt or resynced. The ignore list lives in AppSettings.Current
 * and is saved on every change.
 */
using System.ComponentModel;

namespace Bloatynosy;

internal class ResultView : UserControl, ITranslated, ISearchablePage
{
    /// <summary>
    /// Held by reference, not copied: the view flips Wanted on these same findings, and
    /// ApplySelectionAsync passes this list on, so ticks made here are what gets applied.
    /// </summary>
    private readonly List<Finding> _findings;
    private readonly List<InstalledApp> _apps;
    /// <summary>
    /// Empty when the app scan succeeded; a non-empty message adds an error row in the "all" and
    /// "apps" categories and fills DetailText when that row is picked.
    /// </summary>
    private readonly string _appError;
    /// <summary>
    /// True while ShowRows or Sync set node.Checked themselves, so Ticked ignores the AfterCheck
    /// events those writes raise instead of writing them back.
    /// </summary>
    private bool _filling;

    private IContainer? components;
    private TableLayoutPanel surface = null!;
    private Panel listPanel = null!;
    private Panel separator = null!;
    private FlowLayoutPanel actions = null!;
    private AppButton selectButton = null!;
    private AppButton clearButton = null!;
    private AppButton recipeButton = null!;
    private Panel backRow = null!;
    private AppButton backButton = null!;
    private Label titleLabel = null!;
    private Label subtitleLabel = null!;
    private TreeView tree = null!;
    private ContextMenuStrip menu = null!;
    private ToolStripMenuItem detailsItem = null!;
    private ToolStripMenuItem explainItem = null!;
    private ToolStripSeparator detailsSeparator = null!;
    private ToolStripMenuItem applyItem = null!;
    private ToolStripMenuItem undoItem = null!;
    private ToolStripSeparator markSeparator = null!;
    private ToolStripMenuItem markItem = null!;
    private ToolStripMenuItem unmarkItem = null!;
    private ToolStripSeparator ignoreSeparator = null!;
    private ToolStripMenuItem ignoreItem = null!;
    private ToolStripMenuItem restoreItem = null!;

    /// <summary>
    /// Null for the error and placeholder rows, since they are added without a Tag.
    /// </summary>
    public object? SelectedEntry => tree.SelectedNode?.Tag;

    public event EventHandler? SelectionChanged;
    public event EventHandler? CountsChanged;
    public event EventHandler? DetailsWanted;
    public event EventHandler? ExplainWanted;
    public event EventHandler? RecipeSaveWanted;
    public event EventHandler? BackWanted;

    /// <summary>
    /// A wanted finding that is already Done counts as a reset, not an apply, so ApplyCount plus
    /// ResetCount covers every wanted finding; apps that can't be removed are never counted.
    /// </summary>
    public int ApplyCount => _findings.Count(f => f.Wanted && !f.Done);
    public int ResetCount => _findings.Count(f => f.Wanted && f.Done);
    public int RemovalCount => _apps.Count(a => a.Selected && a.CanRemove);

    public List<InstalledApp> SelectedApps => _apps.Where(a => a.Selected && a.CanRemove).ToList();

    /// <summary>
    /// Passes the whole lists, not just the listed rows, so ticks made under other categories or
    /// searches are included.
    /// </summary>
    public Task<Report> ApplySelectionAsync(IProgress<WorkProgress>? progress = null) =>
        ChangeRunner.ApplyAsync(_findings, _apps, progress);

    /// <summary>
    /// The main constructor chains here, so InitializeComponent and the SelectionChanged hook run
    /// before it replaces the empty lists.
    /// </summary>
    public ResultView()
    {
        InitializeComponent();
        _findings = [];
        _apps = [];
        _appError = "";
        // Every tick or highlight change, including the one raised at the end of each rebuild,
        // re-evaluates button labels and enablement.
        SelectionChanged += (_, _) => UpdateActions();
    }

    public ResultView(List<Finding> findings, AppScan? apps = null) : this()
    {
        _findings = findings;
        _apps = apps?.Apps ?? [];
        _appError = apps?.Error ?? "";

        // Vetoes a tick before it happens on ignored items, non-removable apps and tagless rows,
        // so Ticked only sees allowed changes.
        tree.BeforeCheck += (_, e) => e.Cancel = !CanTick(e.Node?.Tag);
        UpdateDpiMetrics();
        // RefreshLanguage ends in Fill, so this also builds the first list, for the default "open"
        // category.
        RefreshLanguage();
    }

    public string SummaryText { get; private set; } = Loc.Get("Result_Hint");

    public string DetailText { get; private set; } =
        Loc.Get("Result_Hint") + Environment.NewLine + Loc.Get("Result_SearchHint");

    public void RefreshLanguage()
    {
        recipeButton.Text = Loc.Get("Recipe_SaveShort");
        subtitleLabel.Text = Loc.Get("Result_Subtitle");
        backButton.Text = "\uE72B";
        backButton.AccessibleName = Loc.Get("Result_Back");

        Fill();
    }

    private void UpdateActions()
    {
        // In the ignored category the two buttons change meaning: select restores the highlighted
        // entry and clear opens its details, matching the branches in SelectAction and
        // ClearAction.
        bool ignored = _category == "ignored";

        selectButton.Text = Loc.Get(ignored ? "Menu_Restore" : "Menu_MarkAll");
        clearButton.Text = Loc.Get(ignored ? "Main_ShowDetails" : "Menu_UnmarkAll");
        subtitleLabel.Text = Loc.Get(ignored ? "Result_IgnoredHint" : "Result_Subtitle");
        // Restore is enabled only for a highlighted entry that is on the ignore list; placeholder
        // rows give a null key and leave it disabled.
        selectButton.Enabled = ignored ? Key(SelectedEntry) is { } entry && Hidden(entry) : true;
        clearButton.Enabled = !ignored || SelectedEntry is not null;
        recipeButton.Visible = !ignored;
        // Needs at least one wanted finding or selected removable app, counted across all
        // categories, not just the listed rows.
        recipeButton.Enabled = ApplyCount + ResetCount + RemovalCount > 0;
    }

    private void SelectAction(object? sender, EventArgs e)
    {
        if (_category == "ignored")
            Restore(sender, e);
        else
            MarkAll(sender, e);
    }

    private void ClearAction(object? sender, EventArgs e)
    {
        if (_category == "ignored")
            ShowDetails(sender, e);
        else
            UnmarkAll(sender, e);
    }

    private void SaveRecipeClicked(object? sender, EventArgs e) =>
        RecipeSaveWanted?.Invoke(this, EventArgs.Empty);

    private void GoBack(object? sender, EventArgs e) =>
        BackWanted?.Invoke(this, EventArgs.Empty);

    private void UpdateDpiMetrics()
    {
        if (tree is null)
            return;

        // Windows scaling also scales tree rows; keep enough clearance for the current UI font.
        int textHeight = TextRenderer.MeasureText("Ag", tree.Font).Height;
        // At 100% scaling LogicalToDeviceUnits(38) is 38; if "Ag" measures 19 pixels, row height
        // is max(38, 29) = 38 and indent is max(20, 21) = 21.
        tree.ItemHeight = Math.Max(this.LogicalToDeviceUnits(38), textHeight + this.LogicalToDeviceUnits(10));
        tree.Indent = Math.Max(this.LogicalToDeviceUnits(20), textHeight + this.LogicalToDeviceUnits(2));
    }

    // Which part of the results this screen is showing, what's typed into search, and which
    // generated recipe it is, if any.
    private string _category = "open";
    private string _search = "";
    private string _recipe = "";
    private HashSet<object>? _recipeRows;

    public void ShowCategory(string key, string search, string recipe = "")
    {
        // Keys are "open", "apps", "ignored", "all", or any other value, which Rows treats as a
        // Tweak.Category.
        _category = key;
        _search = search;
        _recipe = recipe;
        // Snapshots what is wanted or selected right now; later ticks change flags but not this
        // set, so the recipe keeps its rows. An empty recipe name leaves the normal category
        // filters in charge.
        _recipeRows = recipe.Length == 0 ? null : [.. _findings.Where(f => f.Wanted).Cast<object>(), .. _apps.Where(a => a.Selected)];
        Fill();
    }

    public string SearchHintKey => "Result_Search";

    public void OnSearch(string text)
    {
        // Clearing the search in the plain "all" view leaves the screen; inside a recipe or
        // another category it only removes the filter.
        if (text.Length == 0 && _category == "all" && _recipe.Length == 0)
        {
            GoBack(this, EventArgs.Empty);
            return;
        }

        _search = text;
        Fill();
    }

    // How many rows each part of the results would have right now.
    public Dictionary<string, int> Counts()
    {
        // Apps count only when removable, not ignored and rated Candidate, the same set the "open"
        // rows use; unlike Rows, none of these counts apply the search text.
        var installed = _apps.Where(a => !Hidden(Id(a)) && a.CanRemove && a.Safety == AppSafety.Candidate).ToList();
        // Keys are each Tweak.Category of unfinished, not-ignored findings; the fixed keys below
        // overwrite any category with the same name.
        var counts = _findings.Where(f => !Hidden(f.Tweak.Name) && !f.Done)
            .GroupBy(f => f.Tweak.Category).ToDictionary(g => g.Key, g => g.Count());

        counts["open"] = _findings.Count(f => !Hidden(f.Tweak.Name) && !f.Done) + installed.Count;
        counts["apps"] = installed.Count;
        // Ignored counts include done findings and every ignored app, whatever its removability.
        counts["ignored"] = _findings.Count(f => Hidden(f.Tweak.Name)) + _apps.Count(a => Hidden(Id(a)));
        return counts;
    }

    /// <summary>
    /// Any key other than the four fixed ones is a tweak category, localized under "Where_" plus
    /// the key.
    /// </summary>
    private static string Caption(string key) => key switch
    {
        "open" => Loc.Get("Result_Open"),
        "apps" => Loc.Get("Result_Apps"),
        "ignored" => Loc.Get("Result_Ignored"),
        "all" => Loc.Get("Result_All"),
        _ => Loc.Get("Where_" + key),
    };

    private void Fill()
    {
        // Ignoring an item drops it from the selection so it can't be applied while hidden;
        // restoring it later leaves it unticked.
        foreach (var f in _findings.Where(f => Hidden(f.Tweak.Name)))
            f.Wanted = false;
        foreach (var a in _apps.Where(a => Hidden(Id(a))))
            a.Selected = false;

        tree.CheckBoxes = _category != "ignored";
        titleLabel.Text = _recipe.Length > 0 ? Loc.Format("Result_Recipe", _recipe) : Caption(_category);
        tree.AccessibleName = titleLabel.Text;

        ShowRows();
        CountsChanged?.Invoke(this, EventArgs.Empty);
    }

    // Rebuilds the visible rows, keeping whatever was highlighted.
    private void ShowRows()
    {
        // Set before clearing so the Checked assignments in Add don't reach Ticked.
        _filling = true;
        // Rows are matched back by reference to the same object, so the highlight survives a
        // rebuild while that row is still listed.
        var keep = tree.SelectedNode?.Tag;
        tree.BeginUpdate();
        try
        {
            tree.Nodes.Clear();
            if (_appError.Length > 0 && (_category == "all" || _category == "apps"))
                tree.Nodes.Add("apps:error", Loc.Get("Apps_ScanFailed"));
            foreach (var row in Rows())
                Add(row);
            // The placeholder has no Tag, so it can't be ticked, ignored or acted on; "Apps_None"
            // is used only when the app list itself is empty.
            if (tree.Nodes.Count == 0)
                tree.Nodes.Add("empty", Loc.Get(_category == "apps" && _apps.Count == 0 ? "Apps_None" : "Result_Empty"));
            foreach (TreeNode node in tree.Nodes)
                if (keep is not null && node.Tag == keep) tree.SelectedNode = node;
        }
        finally { tree.EndUpdate(); _filling = false; }
        // Runs even when nothing is highlighted, so the texts fall back to the hint and
        // SelectionChanged fires once per rebuild.
        Picked(this, new TreeViewEventArgs(tree.SelectedNode));
    }

    private void Add(object row)
    {
        // Key is non-null here because Rows yields only findings and apps.
        var node = tree.Nodes.Add(Key(row)!, Label(row));
        node.Tag = row;
        node.Checked = IsTicked(row);
        // Dimmed (not removed) whenever it can't be ticked or it's already been done.
        if (_category != "ignored" && (!CanTick(row) || (row as Finding)?.Done == true))
            node.ForeColor = SystemColors.GrayText;
    }

    /// <summary>
    /// A Personal app shows name and type only, since empty parts are dropped; other ratings add
    /// "Apps_Summary" plus the rating, and removed apps show the removed label instead.
    /// </summary>
    private static string Label(object row) => row switch
    {
        Finding f => f.Tweak.Title,
        InstalledApp a => string.Join(" · ", new[]
        {
            a.Name,
            Loc.Get(a.IsProgram ? "Apps_Win32" : "Apps_Store"),
            a.Removed ? Loc.Get("Apps_SummaryRemoved")
                : a.Safety == AppSafety.Personal ? "" : Loc.Get("Apps_Summary" + a.Safety),
        }.Where(part => part.Length > 0)),
        _ => "",
    };

    private List<object> Rows()
    {
        // Search applies to title, text and Where for findings and to name, family and publisher
        // for apps, so every category and recipe is filtered by it.
        var findings = _findings.Where(f => Matches(f.Tweak.Title, f.Tweak.Text, f.Tweak.Where));
        var apps = _apps.Where(a => Matches(a.Name, a.Family, a.Publisher));

        // The ignored view is the only one listing hidden items; every later branch starts without
        // them.
        if (_category == "ignored")
            return [.. Sorted(findings.Where(f => Hidden(f.Tweak.Name))), .. Sorted(apps.Where(a => Hidden(Id(a))))];

        findings = findings.Where(f => !Hidden(f.Tweak.Name));
        apps = apps.Where(a => !Hidden(Id(a)));

        // A recipe shows exactly what was selected when it was opened.
        if (_recipeRows is not null)
            return [.. Sorted(findings.Where(_recipeRows.Contains)), .. Sorted(apps.Where(_recipeRows.Contains))];

        if (_category == "open")
            return [.. Sorted(findings.Where(f => !f.Done)), .. Sorted(apps.Where(a => a.CanRemove && a.Safety == AppSafety.Candidate))];
        // Lists every non-hidden app, including removed and non-removable ones, which Add dims.
        if (_category == "apps")
            return Sorted(apps);

        // Any other key matches findings by exact Tweak.Category and shows no apps.
        if (_category != "all")
            findings = findings.Where(f => f.Tweak.Category == _category);

        return _category == "all" ? [.. Sorted(findings), .. Sorted(apps)] : Sorted(findings);
    }

    // Open ones first, then by title; apps by removal state, safety and name.
    private static List<object> Sorted(IEnumerable<Finding> findings) =>
        findings.OrderBy(f => f.Done).ThenBy(f => f.Tweak.Title, StringComparer.CurrentCulture).Cast<object>().ToList();
    /// <summary>
    /// Removed apps sort last; among the rest Candidate comes first (0), Personal second (1), any other
    /// rating after (2).
    /// </summary>
    private static List<object> Sorted(IEnumerable<InstalledApp> apps) =>
        apps.OrderBy(a => a.Removed).ThenBy(a => a.Safety == AppSafety.Candidate ? 0 : a.Safety == AppSafety.Personal ? 1 : 2)
            .ThenBy(a => a.Name, StringComparer.CurrentCulture).Cast<object>().ToList();

    /// <summary>
    /// An empty search matches everything; otherwise one field containing the text,
    /// case-insensitively in the current culture, is enough, and null fields never match.
    /// </summary>
    private bool Matches(params string?[] values) =>
        _search.Length == 0 || values.Any(value => value?.IndexOf(_search, StringComparison.CurrentCultureIgnoreCase) >= 0);

    // An installed app isn't a registry setting, so it gets its own key: "app:" plus its family.
    private static string Id(InstalledApp app) => "app:" + app.Family;

    private static string? Key(object? tag) => tag switch
    {
        Finding f => f.Tweak.Name,
        InstalledApp a => Id(a),
        _ => null,
    };

    /// <summary>
    /// Matched case-insensitively; the same list holds tweak names and "app:" keys.
    /// </summary>
    private static bool Hidden(string id) =>
        AppSettings.Current.Ignored.Contains(id, StringComparer.OrdinalIgnoreCase);

    private void Ticked(object? sender, TreeViewEventArgs e)
    {
        if (_filling || e.Node is null) return;

        if (e.Node.Tag is Finding finding)
        {
            finding.Wanted = e.Node.Checked;
            // Settling may untick other findings in the same group; Sync then shows that on their
            // rows.
            Settle(finding);
        }
        if (e.Node.Tag is InstalledApp app) app.Selected = e.Node.Checked;

        Sync();
        SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    // Only one finding per group stays wanted; the one just ticked wins.
    private void Settle(Finding? origin)
    {
        // If A and B of group G are both wanted and the user just ticked B, B stays and A is
        // unticked; with no origin in the group, as from Mark, the first in list order wins.
        foreach (var choices in _findings.Where(f => f.Wanted && f.Tweak.Group.Length > 0)
                     .GroupBy(f => f.Tweak.Group).Where(g => g.Count() > 1))
        {
            var winner = choices.FirstOrDefault(f => f == origin) ?? choices.First();
            foreach (var other in choices.Where(f => f != winner)) other.Wanted = false;
        }
    }

    private void Sync()
    {
        _filling = true;
        try
        {
            // Touches only listed nodes; findings changed by Settle that aren't listed have no row
            // to update.
            foreach (TreeNode node in tree.Nodes) node.Checked = IsTicked(node.Tag);
        }
        finally { _filling = false; }
    }

    private static bool IsTicked(object? row) => row switch
    {
        Finding f => f.Wanted,
        InstalledApp a => a.Selected,
        _ => false,
    };

    // Ignored rows, and apps that can't be removed, can't be ticked.
    private static bool CanTick(object? row) => row switch
    {
        Finding f => !Hidden(f.Tweak.Name),
        InstalledApp a => a.CanRemove && !Hidden(Id(a)),
        _ => false,
    };

    // What else a finding's group would do instead.
    private string Alternatives(Finding finding)
    {
        if (finding.Tweak.Group.Length == 0) return "";
        var others = _findings.Where(other => other != finding && other.Tweak.Group == finding.Tweak.Group)
            .Select(other => other.Tweak.Title).ToList();

        // Names every other finding in the group, wanted or not, on a new line; a group of one
        // yields nothing.
        return others.Count > 0 ? Environment.NewLine + Loc.Format("Detail_Alternative", string.Join(", ", others)) : "";
    }

    private void Picked(object? sender, TreeViewEventArgs e)
    {
        if (e.Node?.Tag is InstalledApp app)
        {
            SummaryText = Label(app);
            // Removed apps, programs not rated Protected, and the rest each get their own
            // explanation; programs show the uninstall command and Store apps their family.
            DetailText = app.Name + Environment.NewLine
                + Loc.Get(app.Removed ? app.IsProgram ? "Apps_RemovedProgram" : "Apps_RemovedDetail"
                    : app.IsProgram && app.Safety != AppSafety.Protected ? "Apps_DetailProgram" : "Apps_Detail" + app.Safety) + Environment.NewLine
                + (app.IsProgram ? Loc.Format("Apps_Command", app.Uninstall) : Loc.Format("Apps_Family", app.Family))
                + Environment.NewLine + Loc.Format("Apps_Publisher", app.Publisher);
        }
        else if (e.Node?.Name == "apps:error")
        {
            SummaryText = Loc.Get("Apps_ScanFailed");
            DetailText = Loc.Get("Apps_ScanFailed") + Environment.NewLine + _appError;
        }
        else if (e.Node?.Tag is Finding finding)
        {
            SummaryText = finding.Tweak.Text;
            // Done findings describe the reset and list each entry's Default; open ones list
            // Recommended, one Path\ValueName = value line per entry.
            DetailText = Loc.Get(finding.Done ? "Detail_Reset" : "Detail_Apply") + Environment.NewLine
                + finding.Tweak.Text + (finding.Tweak.NeedsAdmin ? Environment.NewLine + Loc.Get("Detail_Admin") : "")
                + Alternatives(finding) + Environment.NewLine
                + string.Join(Environment.NewLine, finding.Tweak.Entries.Select(entry =>
                    $"{entry.Path}\\{entry.ValueName} = {(finding.Done ? entry.Default : entry.Recommended)}"));
        }
        else
        {
            SummaryText = Loc.Get("Result_Hint");
            DetailText = SummaryText + Environment.NewLine + Loc.Get("Result_SearchHint");
        }
        SelectionChanged?.Invoke(this, EventArgs.Empty);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
            components.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new Container();
        var exampleNode = new TreeNode("Example setting");
        var appliedNode = new TreeNode("Example setting · applied");
        menu = new ContextMenuStrip(components);
        detailsItem = new ToolStripMenuItem();
        explainItem = new ToolStripMenuItem();
        detailsSeparator = new ToolStripSeparator();
        applyItem = new ToolStripMenuItem();
        undoItem = new ToolStripMenuItem();
        markSeparator = new ToolStripSeparator();
        markItem = new ToolStripMenuItem();
        unmarkItem = new ToolStripMenuItem();
        ignoreSeparator = new ToolStripSeparator();
        ignoreItem = new ToolStripMenuItem();
        restoreItem = new ToolStripMenuItem();
        backRow = new Panel();
        titleLabel = new Label();
        backButton = new AppButton();
        subtitleLabel = new Label();
        tree = new TreeView();
        surface = new TableLayoutPanel();
        listPanel = new Panel();
        separator = new Panel();
        actions = new FlowLayoutPanel();
        selectButton = new AppButton();
        clearButton = new AppButton();
        recipeButton = new AppButton();
        surface.SuspendLayout();
        listPanel.SuspendLayout();
        actions.SuspendLayout();
        menu.SuspendLayout();
        backRow.SuspendLayout();
        SuspendLayout();

        // menu
        menu.Items.AddRange(new ToolStripItem[]
        {
            detailsItem, explainItem, detailsSeparator, applyItem, undoItem, markSeparator,
            markItem, unmarkItem, ignoreSeparator, ignoreItem, restoreItem,
        });
        menu.Name = "menu";
        menu.Size = new Size(152, 198);
        menu.Opening += Opening;

        // detailsItem
        detailsItem.Font = new Font("Segoe UI", 9F, FontStyle.Bold);
        detailsItem.Name = "detailsItem";
        detailsItem.Size = new Size(151, 22);
        detailsItem.Text = "Show details";
        detailsItem.Click += ShowDetails;

        // explainItem
        explainItem.Name = "explainItem";
        explainItem.Size = new Size(151, 22);
        explainItem.Text = "Explain with AI";
        explainItem.Click += ExplainEntry;

        // detailsSeparator
        detailsSeparator.Name = "detailsSeparator";
        detailsSeparator.Size = new Size(148, 6);

        // applyItem
        applyItem.Name = "applyItem";
        applyItem.Size = new Size(151, 22);
        applyItem.Text = "Apply now";
        applyItem.Click += ApplyNow;

        // undoItem
        undoItem.Name = "undoItem";
        undoItem.Size = new Size(151, 22);
        undoItem.Text = "Undo now";
        undoItem.Click += UndoNow;

        // markSeparator
        markSeparator.Name = "markSeparator";
        markSeparator.Size = new Size(148, 6);

        // markItem
        markItem.Name = "markItem";
        markItem.Size = new Size(151, 22);
        markItem.Text = "Select all";
        markItem.Click += MarkAll;

        // unmarkItem
        unmarkItem.Name = "unmarkItem";
        unmarkItem.Size = new Size(151, 22);
        unmarkItem.Text = "Deselect all";
        unmarkItem.Click += UnmarkAll;

        // ignoreSeparator
        ignoreSeparator.Name = "ignoreSeparator";
        ignoreSeparator.Size = new Size(148, 6);

        // ignoreItem
        ignoreItem.Name = "ignoreItem";
        ignoreItem.Size = new Size(151, 22);
        ignoreItem.Text = "Ignore";
        ignoreItem.Click += Ignore;

        // restoreItem
        restoreItem.Name = "restoreItem";
        restoreItem.Size = new Size(151, 22);
        restoreItem.Text = "Stop ignoring";
        restoreItem.Click += Restore;

        // backRow
        backRow.Controls.Add(titleLabel);
        backRow.Controls.Add(backButton);
        backRow.Dock = DockStyle.Fill;
        backRow.Location = new Point(28, 20);
        backRow.Margin = new Padding(28, 20, 28, 0);
        backRow.Name = "backRow";
        backRow.Size = new Size(756, 40);
        backRow.TabIndex = 3;

        // titleLabel
        titleLabel.Dock = DockStyle.Fill;
        titleLabel.Font = new Font("Segoe UI Variable Display Semib", 15F);
        titleLabel.ForeColor = SystemColors.ControlText;
        titleLabel.Location = new Point(40, 0);
        titleLabel.Name = "titleLabel";
        titleLabel.Padding = new Padding(10, 0, 0, 0);
        titleLabel.Size = new Size(716, 40);
        titleLabel.TabIndex = 1;
        titleLabel.Text = "Check results";
        titleLabel.TextAlign = ContentAlignment.MiddleLeft;

        // backButton
        backButton.AccessibleRole = AccessibleRole.PushButton;
        backButton.BackColor = SystemColors.Window;
        backButton.Bare = true;
        backButton.Dock = DockStyle.Left;
        backButton.FlatAppearance.BorderColor = SystemColors.ControlDark;
        backButton.FlatAppearance.BorderSize = 0;
        backButton.FlatAppearance.MouseDownBackColor = SystemColors.ControlDark;
        backButton.FlatAppearance.MouseOverBackColor = SystemColors.ControlLight;
        backButton.FlatStyle = FlatStyle.Flat;
        backButton.Font = new Font("Segoe Fluent Icons", 12F);
        backButton.ForeColor = SystemColors.GrayText;
        backButton.Location = new Point(0, 0);
        backButton.Name = "backButton";
        backButton.Size = new Size(40, 40);
        backButton.TabIndex = 0;
        backButton.UseVisualStyleBackColor = false;
        backButton.Click += GoBack;

        // subtitleLabel
        subtitleLabel.Dock = DockStyle.Fill;
        subtitleLabel.Font = new Font("Segoe UI Variable Text Semiligh", 10F);
        subtitleLabel.ForeColor = SystemColors.GrayText;
        subtitleLabel.Location = new Point(28, 60);
        subtitleLabel.Margin = new Padding(28, 0, 28, 0);
        subtitleLabel.Name = "subtitleLabel";
        subtitleLabel.Padding = new Padding(0, 0, 0, 12);
        subtitleLabel.Size = new Size(756, 32);
        subtitleLabel.TabIndex = 2;
        subtitleLabel.Text = "Select what you want to change or uninstall.";

        // tree
        tree.BackColor = SystemColors.Window;
        tree.BorderStyle = BorderStyle.None;
        tree.CheckBoxes = true;
        tree.ContextMenuStrip = menu;
        tree.Dock = DockStyle.Fill;
        tree.Font = new Font("Segoe UI Variable Text", 10F);
        tree.ForeColor = SystemColors.ControlText;
        tree.FullRowSelect = true;
        tree.HideSelection = false;
        tree.HotTracking = true;
        tree.Indent = 20;
        tree.Location = new Point(28, 92);
        tree.Margin = new Padding(0);
        tree.Name = "tree";
        exampleNode.Name = "example";
        exampleNode.Text = "Example setting";
        appliedNode.Name = "example2";
        appliedNode.Text = "Example setting · applied";
        tree.Nodes.AddRange(new[] { exampleNode, appliedNode });
        tree.ShowLines = false;
        tree.ShowPlusMinus = false;
        tree.ShowRootLines = false;
        tree.Size = new Size(756, 318);
        tree.TabIndex = 1;
        tree.AfterCheck += Ticked;
        tree.AfterSelect += Picked;
        tree.NodeMouseDoubleClick += Doubled;
        tree.MouseDown += Pointed;

        // surface
        surface.BackColor = SystemColors.Window;
        surface.ColumnCount = 1;
        surface.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        surface.Controls.Add(backRow, 0, 0);
        surface.Controls.Add(subtitleLabel, 0, 1);
        surface.Controls.Add(actions, 0, 2);
        surface.Controls.Add(separator, 0, 3);
        surface.Controls.Add(listPanel, 0, 4);
        surface.Dock = DockStyle.Fill;
        surface.Margin = new Padding(0);
        surface.Name = "surface";
        surface.RowCount = 5;
        surface.RowStyles.Add(new RowStyle(SizeType.Absolute, 60F));
        surface.RowStyles.Add(new RowStyle(SizeType.Absolute, 32F));
        surface.RowStyles.Add(new RowStyle(SizeType.Absolute, 40F));
        surface.RowStyles.Add(new RowStyle(SizeType.Absolute, 1F));
        surface.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));

        // actions
        actions.Controls.Add(selectButton);
        actions.Controls.Add(clearButton);
        actions.Controls.Add(recipeButton);
        actions.Dock = DockStyle.Fill;
        actions.Margin = new Padding(28, 0, 12, 8);
        actions.Name = "actions";
        actions.WrapContents = false;

        // selectButton
        selectButton.AutoSize = true;
        selectButton.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        selectButton.Filled = true;
        selectButton.Font = new Font("Segoe UI", 9F);
        selectButton.Margin = new Padding(0, 0, 6, 0);
        selectButton.MinimumSize = new Size(0, 26);
        selectButton.Name = "selectButton";
        selectButton.Padding = new Padding(6, 0, 6, 0);
        selectButton.Text = "Select all";
        selectButton.Click += SelectAction;

        // clearButton
        clearButton.AutoSize = true;
        clearButton.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        clearButton.Filled = true;
        clearButton.Font = new Font("Segoe UI", 9F);
        clearButton.Margin = new Padding(0, 0, 6, 0);
        clearButton.MinimumSize = new Size(0, 26);
        clearButton.Name = "clearButton";
        clearButton.Padding = new Padding(6, 0, 6, 0);
        clearButton.Text = "Deselect all";
        clearButton.Click += ClearAction;

        // recipeButton
        recipeButton.AutoSize = true;
        recipeButton.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        recipeButton.Enabled = false;
        recipeButton.Filled = true;
        recipeButton.Font = new Font("Segoe UI", 9F);
        recipeButton.Margin = new Padding(0, 0, 6, 0);
        recipeButton.MinimumSize = new Size(0, 26);
        recipeButton.Name = "recipeButton";
        recipeButton.Padding = new Padding(6, 0, 6, 0);
        recipeButton.Text = "Save recipe";
        recipeButton.Click += SaveRecipeClicked;

        // separator
        separator.BackColor = SystemColors.ControlDark;
        separator.Dock = DockStyle.Fill;
        separator.Margin = new Padding(0);
        separator.Name = "separator";

        // listPanel
        listPanel.Controls.Add(tree);
        listPanel.Dock = DockStyle.Fill;
        listPanel.Margin = new Padding(0);
        listPanel.Name = "listPanel";
        listPanel.Padding = new Padding(28, 12, 0, 22);

        // ResultView
        AutoScaleDimensions = new SizeF(96F, 96F);
        AutoScaleMode = AutoScaleMode.Dpi;
        BackColor = SystemColors.ControlDark;
        Controls.Add(surface);
        ForeColor = SystemColors.ControlText;
        Name = "ResultView";
        Padding = new Padding(1);
        Size = new Size(784, 432);

        surface.ResumeLayout(false);
        listPanel.ResumeLayout(false);
        actions.ResumeLayout(false);
        actions.PerformLayout();
        menu.ResumeLayout(false);
        backRow.ResumeLayout(false);
        ResumeLayout(false);
    }

    private void Ignore(object? sender, EventArgs e) => Set(true);
    private void Restore(object? sender, EventArgs e) => Set(false);

    /// <summary>
    /// Removes every case-insensitive copy of the key before adding it back, so repeated ignores
    /// never duplicate it and restore clears it fully; Fill then unticks the item if it is now
    /// hidden.
    /// </summary>
    private void Set(bool ignored)
    {
        var id = Key(tree.SelectedNode?.Tag);
        if (id is null) return;

        AppSettings.Current.Ignored.RemoveAll(entry => string.Equals(entry, id, StringComparison.OrdinalIgnoreCase));
        if (ignored) AppSettings.Current.Ignored.Add(id);
        AppSettings.Current.Save();
        Fill();
    }

    // A right-click highlights the row under the pointer first, so the menu acts on it.
    private void Pointed(object? sender, MouseEventArgs e)
    {
        // Clicking empty space gives null and clears the highlight, so the menu then acts on every
        // listed row through Hot.
        if (e.Button == MouseButtons.Right && sender is TreeView view)
            view.SelectedNode = view.GetNodeAt(e.Location);
    }

    private void ShowDetails(object? sender, EventArgs e) => DetailsWanted?.Invoke(this, EventArgs.Empty);
    private void ExplainEntry(object? sender, EventArgs e) => ExplainWanted?.Invoke(this, EventArgs.Empty);

    private void Doubled(object? sender, TreeNodeMouseClickEventArgs e) => ShowDetails(sender, e);

    // Keeps it shut when there's nothing here it could act on (e.g. the placeholder row),
    // instead of opening an empty menu.
    private void Opening(object? sender, CancelEventArgs e)
    {
        var key = Key(tree.SelectedNode?.Tag);

        // Labels are localized on every opening, so a language change reaches the menu without
        // RefreshLanguage touching it.
        detailsItem.Text = Loc.Get("Main_ShowDetails");
        explainItem.Text = Loc.Get("Explain_Action");
        applyItem.Text = Loc.Get("Menu_Apply");
        undoItem.Text = Loc.Get("Menu_Undo");
        markItem.Text = Loc.Get("Menu_MarkAll");
        unmarkItem.Text = Loc.Get("Menu_UnmarkAll");
        ignoreItem.Text = Loc.Get("Menu_Ignore");
        restoreItem.Text = Loc.Get("Menu_Restore");

        var markable = Markable();
        detailsItem.Available = tree.SelectedNode is not null;
        explainItem.Available = Explainer.CanExplain(SelectedEntry);
        // Shown only if the highlighted row, or with nothing highlighted all listed rows, holds a
        // not-ignored finding that is open for apply or done for undo.
        applyItem.Available = Scope(false).Count > 0;
        undoItem.Available = Scope(true).Count > 0;
        markItem.Available = markable.Any(row => !IsTicked(row));
        unmarkItem.Available = markable.Any(IsTicked);
        ignoreItem.Available = key is not null && !Hidden(key);
        restoreItem.Available = key is not null && Hidden(key);

        // A separator only shows between two groups that each offer something.
        var items = menu.Items.OfType<ToolStripItem>().ToList();
        // Remembers that a menu item was offered since the last shown separator; with only Details
        // and Ignore offered, the menu becomes Details, one separator, Ignore.
        bool pending = false;
        foreach (var item in items)
        {
            if (item is not ToolStripSeparator line) pending |= Offered(item);
            else
            {
                // The separator itself is among the remaining items but never counts, since
                // Offered accepts only menu items.
                line.Available = pending && items.SkipWhile(other => other != line).Any(Offered);
                if (line.Available) pending = false;
            }
        }

        e.Cancel = !items.Any(Offered);
    }

    private static bool Offered(ToolStripItem item) => item.Available && item is ToolStripMenuItem;

    // What a right-click acts on: the highlighted entry if there is one, otherwise everything
    // listed under the current category and search.
    private List<object> Hot() => tree.SelectedNode is { } node ? [node.Tag!] : Rows();

    /// <summary>
    /// Apps in the scope are dropped; only findings can be applied or undone from here.
    /// </summary>
    private List<Finding> Scope(bool reset) =>
        Hot().OfType<Finding>().Where(finding => finding.Done == reset && !Hidden(finding.Tweak.Name)).ToList();

    private void ApplyNow(object? sender, EventArgs e) => Run(false);
    private void UndoNow(object? sender, EventArgs e) => Run(true);

    private void Run(bool reset)
    {
        var scope = Scope(reset);
        if (scope.Count == 0) return;

        // Applying from here doesn't need the rows ticked first; they're unticked again afterwards.
        foreach (var finding in scope) finding.Wanted = true;
        // Called synchronously, so the screen waits until it returns.
        var report = Applier.Apply(scope, null, 0);
        // This also clears ticks the user had placed on these findings before, since every one in
        // scope was set wanted above.
        foreach (var finding in scope.Where(f => f.Wanted)) finding.Wanted = false;
        Fill();

        // Only failures are reported; a NeedsAdmin report swaps the headline for the admin
        // message, followed by each failed entry on its own line.
        if (report.Failed.Count > 0)
            MessageBox.Show(this, Loc.Get(report.NeedsAdmin ? "Report_Admin" : "Report_Failed")
                + Environment.NewLine + Environment.NewLine + string.Join(Environment.NewLine, report.Failed), Loc.Get("Result_Title"),
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
    }

    // What "Mark all" would tick: tickable rows, and of the apps only the removal candidates.
    private List<object> Markable() => Rows().Where(row => CanTick(row) && (row is not InstalledApp app || app.Safety == AppSafety.Candidate)).ToList();

    private void MarkAll(object? sender, EventArgs e) => Mark(true);
    private void UnmarkAll(object? sender, EventArgs e) => Mark(false);

    private void Mark(bool wanted)
    {
        // Unmark clears every tickable listed row, including apps that aren't Candidates, while
        // mark skips those apps; both act only on rows listed under the current category and
        // search.
        var rows = wanted ? Markable() : Rows().Where(CanTick);
        foreach (var row in rows)
        {
            if (row is Finding finding) finding.Wanted = wanted;
            if (row is InstalledApp app) app.Selected = wanted;
        }

        // With no origin, each group keeps its first wanted finding in list order, so Mark all
        // never leaves two choices of one group wanted.
        Settle(null);
        Sync();
        SelectionChanged?.Invoke(this, EventArgs.Empty);
    }
}
