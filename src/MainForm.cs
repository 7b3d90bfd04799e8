/*
 * Runs the main window: one page at a time sits in a ViewHost inside hostPanel, and the tabs, the
 * home page and the recipe menu all move between pages through Navigate. The last check is kept in
 * _findings and _apps. CheckAsync fills them before Open builds a results page from them,
 * ApplyAsync drops them once changes are made, and Leaving drops them when the settings or
 * catalogue page is left. While a check, apply or catalogue refresh runs, _busy and the disabled
 * controls hold the window still, and every entry point returns early. After each page change or
 * piece of work, Follow brings the heading, search row, footer and action button in line with the
 * current page.
 */
using System.ComponentModel;

namespace Bloatynosy;

// The whole app lives here: picking a place, checking, applying and reports.
internal class MainForm : Form
{
    /// <summary>
    /// Current is the page on screen, and its Changed event calls Follow, so the window's controls
    /// are only brought in line after the host has swapped pages.
    /// </summary>
    private readonly ViewHost _host;
    private readonly List<TopTab> _tabs = new();
    /// <summary>
    /// The order here is the order of the tabs, and Names pairs Places[i] with _tabs[i], so both
    /// lists must keep the same order.
    /// </summary>
    private static readonly (string Key, char Glyph, string TextKey)[] Places =
    {
        ("home", '\uE80F', "Nav_Home"), ("explore", '\uECAA', "Nav_Explore"), ("settings", '\uE713',  "Main_Settings"), ("about", '\uE946', "Nav_About"),
    };
    /// <summary>
    /// Null means no check has run, or the last one was dropped. Navigate and SearchCatalogue test
    /// for null to run a check first, and Open relies on it being set.
    /// </summary>
    private List<Finding> _findings;
    private AppScan _apps;
    /// <summary>
    /// The counts from the last results page, which the home page shows. An apply replaces the
    /// dictionary and Leaving empties it.
    /// </summary>
    private Dictionary<string, int> _counts = new();
    /// <summary>
    /// Set only through SetBusy, and tested at every entry point that could start work or change
    /// the page.
    /// </summary>
    private bool _busy;
    private IContainer components;

    public MainForm()
    {
        InitializeComponent();
        // In the designer the constructor stops once the layout is built, so no settings are read,
        // no tabs are made and _host stays null.
        if (LicenseManager.UsageMode == LicenseUsageMode.Designtime) return;
        Restore();
        markBox.Image = Mark.Small(markBox.Width);
        // The image is made here for the box, so it is disposed here when the box goes.
        markBox.Disposed += (_, _) => { markBox.Image?.Dispose(); };
        _host = new ViewHost(hostPanel);
        foreach (var (key, glyph, _) in Places)
        {
            var tab = new TopTab
            {
                Key = key, Glyph = glyph,
                Margin = new Padding(0, 0, this.LogicalToDeviceUnits(10), 0),
            };
            tab.Click += (_, _) => Navigate(tab.Key);
            tabStrip.Controls.Add(tab);
            _tabs.Add(tab);
        }
        // Names indexes _tabs, so it has to run after the loop has added every tab.
        Names();
        _host.Changed += (_, _) => Follow();
        searchField.Changed += Searched;
        Loc.Changed += LanguageChanged;
        // Loc.Changed is static. Unhooking it on dispose stops it calling into a closed window.
        Disposed += (_, _) => { Loc.Changed -= LanguageChanged; };
        FormClosing += (_, e) =>
        {
            // Leaving here takes the scan with it, so a running check or
            // apply has to finish first or it would work on a dead window.
            if (_busy) { e.Cancel = true; return; }
            Leaving();
        };
        // Clearing the active control once the window is shown keeps the first
        // activation from putting a focus highlight around a real control.
        Shown += (_, _) => ActiveControl = null;
        // This runs last, so the first page appears with every handler already hooked up.
        Navigate("home");
    }

    // Moving between places wipes the search box, and the new place
    // decides where it points and what the button does next.
    private async void Navigate(string key)
    {
        if (_busy) return;
        // This runs before the new page is shown, while _host.Current is still the page being
        // left, which is the page Leaving has to inspect.
        Leaving();
        ClearSearch();
        if (key is "home" or "explore" or "settings" or "about") Choose(key);
        if (key == "explore")
        {
            var browser = new RecipeView();
            browser.PreviewRequested += (_, recipe) => PreviewRecipe(recipe);
            browser.ForkRequested += (_, recipe) => ForkRecipe(recipe);
            browser.BusyChanged += CatalogueBusy;
            _host.Show(browser);
        }
        else if (key == "settings")
        {
            var settings = new SettingsView();
            settings.BusyChanged += CatalogueBusy;
            _host.Show(settings);
        }
        else if (key == "about") _host.Show(new AboutView());
        else if (key == "home") ShowHome();
        else
        {
            // Any other key is a result category picked on the home page. With no check yet, one
            // runs first. If it fails, the window goes back home instead of opening results
            // without findings.
            if (_findings is null && !await CheckAsync()) { Navigate("home"); return; }
            Open(key);
        }
    }

    // The choices list before anything has been checked, so it asks for
    // nothing and changes nothing.
    private void ShowHome()
    {
        var page = new HomeView();
        page.Picked += (_, key) => Navigate(key);
        page.SearchWanted += SearchCatalogue;
        _host.Show(page);
        page.ShowCounts(_counts);
    }

    private void Choose(string key)
    {
        // Exactly one tab is marked for a known key, and none for any other key.
        foreach (var tab in _tabs) tab.Chosen = tab.Key == key;
    }

    // Every change of text goes straight to the page, so the list narrows as
    // the words are typed. The box belongs to the window, shared by both pages.
    // A running scan or apply owns the results grid, so a keystroke then must not
    // reach it. Leaving is guarded the same way.
    private void Searched(object? sender, EventArgs e)
    {
        if (_busy) return;
        (_host.Current as ISearchablePage)?.OnSearch(searchField.Text.Trim());
    }

    // Each page has its own words, so a page of its own starts empty.
    private void ClearSearch()
    {
        // Changed is unhooked around the wipe, so clearing the box does not send an empty search
        // to the page being left.
        searchField.Changed -= Searched;
        searchField.Wipe();
        searchField.Changed += Searched;
    }

    private async void SearchCatalogue(object? sender, string text)
    {
        // The home page can only look things up once a check has run. When
        // nothing has been checked yet, run one first and then search, so
        // the box does something instead of being ignored.
        var restoreFocus = searchField.ContainsFocus;
        // If the check fails, the typed text stays in the box and the page does not change.
        if (_findings is null && !await CheckAsync()) return;
        Open("all", text);
        if (restoreFocus) searchField.Pick(search: false);
    }

    private void Open(string key, string search = "", string recipe = "")
    {
        // A fresh results page is built from the current check each time, so _findings must be set
        // before this is called.
        var page = new ResultView(_findings!, _apps);
        page.ShowCategory(key, search, recipe);
        // The home page shows the counts of the last list, so they follow
        // the page while it is open.
        page.CountsChanged += (_, _) => _counts = page.Counts();
        page.DetailsWanted += (_, _) => OpenDetails();
        page.ExplainWanted += (_, _) => OpenDetails()?.Ask();
        page.RecipeSaveWanted += SaveRecipe;
        page.BackWanted += (_, _) => Navigate("home");
        _counts = page.Counts();
        // Results are reached from the home page, so its tab stays marked.
        Choose("home");
        _host.Show(page);
    }

    // The search box keeps what it had when the user moves away, so the
    // keys have to work wherever the focus is. Ctrl+F picks the box up;
    // Esc wipes what is there.
    protected override bool ProcessCmdKey(ref Message message, Keys key)
    {
        // A scan or apply owns the window: its results list keeps the SPACE bar
        // and its focus, so the search box must not pick up keystrokes meant for it.
        if (_busy || _host.Current is not ISearchablePage) return base.ProcessCmdKey(ref message, key);
        // Returning true stops Ctrl+F from reaching the focused control.
        if (key == (Keys.Control | Keys.F)) { searchField.Pick(search: true); return true; }
        // Esc is taken only when there is text to wipe. Otherwise it goes on to the normal
        // handling.
        if (key == Keys.Escape && searchField.Text.Length > 0) { searchField.Wipe(); return true; }
        return base.ProcessCmdKey(ref message, key);
    }

    /// <summary>
    /// The single action button applies the selection on a results page. On any other page it runs
    /// a check and opens the "open" category.
    /// </summary>
    private async void Action(object? sender, EventArgs e)
    {
        if (_busy) return;
        if (_host.Current is ResultView results) { await ApplyAsync(results); return; }
        if (await CheckAsync()) Open("open");
    }

    /// <summary>
    /// Returns true only when both scans succeed. _findings and _apps are assigned only after both
    /// scans finish, so a failure leaves the previous check as it was.
    /// </summary>
    private async Task<bool> CheckAsync()
    {
        SetBusy(true);
        try
        {
            // The scan reports to the window through a progress object; the
            // findings and the installed apps are kept together.
            var progress = new Progress<WorkProgress>(ShowProgress);
            ShowProgress(new WorkProgress(0, 0, Loc.Get("Apps_Scanning"), true));
            // Let the window paint the progress panel before the work starts.
            await Task.Yield();
            // Progress was created on the UI thread, so reports from the scan on the pool thread
            // are posted back to ShowProgress on the UI thread.
            var findings = await Task.Run(() => Scanner.Scan(progress));
            var apps = await PackageService.ScanAsync(progress);
            _findings = findings;
            _apps = apps;
            return true;
        }
        catch (Exception error) { Failed(error); return false; }
        finally { SetBusy(false); Follow(); }
    }

    private async Task ApplyAsync(ResultView results)
    {
        // A cancelled confirmation returns before SetBusy, so the window and the selection stay
        // untouched.
        if (results.RemovalCount > 0)
        {
            using (var confirmation = new AppRemovalDialog(results.SelectedApps))
                if (Shade.ShowDialog(this, confirmation) != DialogResult.OK) return;
        }

        SetBusy(true);
        try
        {
            // There is no count to show at the start, so the bar marks the work instead.
            var progress = new Progress<WorkProgress>(ShowProgress);
            ShowProgress(new WorkProgress(0, 0, Loc.Get("Main_Working"), true));
            // Let the window paint the progress panel before the work starts.
            await Task.Yield();
            var report = await results.ApplySelectionAsync(progress);
            // After changes are made, the old check no longer describes the PC. Dropping it makes
            // the next action run a new check.
            _findings = null;
            _apps = null;
            _counts = new Dictionary<string, int>();
            // The report page replaces the results. The Follow call in finally then turns the
            // button back into a check button.
            _host.Show(new ReportView(report));
        }
        catch (Exception error) { Failed(error); }
        finally { SetBusy(false); Follow(); }
    }

    /// <summary>
    /// Only shows the message. Each caller decides what state to keep after a failure.
    /// </summary>
    private void Failed(Exception error) =>
        MessageBox.Show(this, error.Message, Loc.Get("Main_Error"),
            MessageBoxButtons.OK, MessageBoxIcon.Error);

    private void Leaving()
    {
        if (_host.Current is SettingsView settings) settings.Save();
        // Settings and the catalogue can change what a check finds, so
        // leaving them drops the last check and its counts.
        if (_host.Current is SettingsView or RecipeView) { _findings = null; _apps = null; _counts.Clear(); }
    }

    // A catalogue refresh holds the window the same way a scan does.
    private void CatalogueBusy(object? sender, bool busy)
    {
        SetBusy(busy);
        if (busy) ShowProgress(new WorkProgress(0, 0, Loc.Get("Main_Working"), true));
        else Follow();
    }

    private void SetBusy(bool busy)
    {
        _busy = busy;
        // Holding still while a scan or apply owns this window, so the whole
        // column of controls follows; not even the tabs can change the page.
        hostPanel.Enabled = tabStrip.Enabled = actionButton.Enabled = searchRow.Enabled = !busy;
        // The fresh list appears when the work is done, so the window opens
        // up again then instead of showing the list it was working on.
        if (!busy) return;
        // Follow hides the footer on some pages, such as settings and the catalogue. These parts
        // are forced visible here so progress can show on any page.
        statusStack.Visible = statusLabel.Visible = workBar.Visible = cardGap.Visible = bottomCard.Visible = true;
        // The bar moves without a count until a report arrives that carries totals.
        workBar.Style = ProgressBarStyle.Marquee;
    }

    private void Names()
    {
        homeHeading.Text = Loc.Get("Home_Title");
        searchField.RefreshLanguage();
        recipeButton.AccessibleName = Loc.Get("Recipe_Title");
        toolTip.SetToolTip(recipeButton, Loc.Get("Recipe_Title"));
        saveRecipeItem.Text = Loc.Get("Recipe_Save");
        importRecipeItem.Text = Loc.Get("Recipe_Import");
        emptyRecipeItem.Text = Loc.Get("Recipe_Empty");
        // Each tab's label comes from the Places entry at the same index.
        for (var i = 0; i < _tabs.Count; i++) _tabs[i].Text = Loc.Get(Places[i].TextKey);
        workBar.AccessibleName = Loc.Get("Progress_Label");
    }

    private void LanguageChanged(object? sender, EventArgs e)
    {
        Names();
        (_host.Current as ITranslated)?.RefreshLanguage();
        // Follow runs last, so the button and hint texts are also fetched again in the new
        // language.
        Follow();
    }

    private void Restore()
    {
        var saved = AppSettings.Current;
        // The saved size is used only when both sides are positive, so a missing or zero value
        // keeps the default size.
        if (saved.WindowWidth > 0 && saved.WindowHeight > 0) ClientSize = new Size(saved.WindowWidth, saved.WindowHeight);
        // The saved position is used only if its top-left corner falls inside some screen's
        // working area. If that monitor is gone, the window opens centred instead.
        if (Screen.AllScreens.Any(screen => screen.WorkingArea.Contains(saved.WindowX, saved.WindowY)))
        {
            StartPosition = FormStartPosition.Manual;
            Location = new Point(saved.WindowX, saved.WindowY);
        }
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        // The window keeps its place and size for the next launch; a maximized or minimized
        // window keeps those it had in the normal state.
        var saved = AppSettings.Current;
        var normal = WindowState == FormWindowState.Normal;
        var bounds = normal ? Bounds : RestoreBounds;
        var client = normal ? ClientSize : bounds.Size - SizeFromClientSize(Size.Empty);
        saved.WindowX = bounds.X;
        saved.WindowY = bounds.Y;
        saved.WindowWidth = client.Width;
        saved.WindowHeight = client.Height;
        saved.Save();
        base.OnFormClosed(e);
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing) components?.Dispose();
        base.Dispose(disposing);
    }

#region Interface builder
    private Label homeHeading;
    private TableLayoutPanel rootTable;
    private FlowLayoutPanel topBar;
    private FlowLayoutPanel brandPanel;
    private PictureBox markBox;
    private Label wordLabel;
    private FlowLayoutPanel tabStrip;
    private SearchField searchField;
    private TableLayoutPanel searchRow;
    private AppButton recipeButton;
    private ToolTip toolTip;
    /// <summary>
    /// The first four items are fixed. RecipeMenuOpening removes anything after them and adds the
    /// saved recipes each time the menu opens.
    /// </summary>
    private ContextMenuStrip recipeMenu;
    private ToolStripMenuItem saveRecipeItem;
    private ToolStripMenuItem importRecipeItem;
    private ToolStripSeparator recipeSeparator;
    private ToolStripMenuItem emptyRecipeItem;
    private Panel contentPanel;
    private Panel topCard;
    private Panel hostPanel;
    private Panel cardGap;
    private Panel bottomCard;
    private TableLayoutPanel footerPanel;
    private Label hintLabel;
    private TableLayoutPanel statusStack;
    private Label statusLabel;
    private ProgressBar workBar;
    private AppButton actionButton;

    /// <summary>
    /// rootTable stacks four rows: the top bar, the heading, the search row and the content, where
    /// the content row takes the rest. In the content panel, hostPanel fills the space above
    /// cardGap and the footer card, which are both docked to the bottom.
    /// </summary>
    private void InitializeComponent()
    {
        components = new Container();
        toolTip = new ToolTip(components);
        recipeMenu = new ContextMenuStrip(components);
        saveRecipeItem = new ToolStripMenuItem();
        importRecipeItem = new ToolStripMenuItem();
        recipeSeparator = new ToolStripSeparator();
        emptyRecipeItem = new ToolStripMenuItem();
        homeHeading = new Label();
        rootTable = new TableLayoutPanel();
        topBar = new FlowLayoutPanel();
        brandPanel = new FlowLayoutPanel();
        markBox = new PictureBox();
        wordLabel = new Label();
        tabStrip = new FlowLayoutPanel();
        searchRow = new TableLayoutPanel();
        searchField = new SearchField();
        recipeButton = new AppButton();
        contentPanel = new Panel();
        topCard = new Panel();
        hostPanel = new Panel();
        cardGap = new Panel();
        bottomCard = new Panel();
        footerPanel = new TableLayoutPanel();
        hintLabel = new Label();
        statusStack = new TableLayoutPanel();
        statusLabel = new Label();
        workBar = new ProgressBar();
        actionButton = new AppButton();
        recipeMenu.SuspendLayout();
        rootTable.SuspendLayout();
        topBar.SuspendLayout();
        brandPanel.SuspendLayout();
        ((System.ComponentModel.ISupportInitialize)markBox).BeginInit();
        searchRow.SuspendLayout();
        contentPanel.SuspendLayout();
        topCard.SuspendLayout();
        bottomCard.SuspendLayout();
        footerPanel.SuspendLayout();
        statusStack.SuspendLayout();
        SuspendLayout();
        // recipeMenu
        recipeMenu.Items.AddRange(new ToolStripItem[] { saveRecipeItem, importRecipeItem, recipeSeparator, emptyRecipeItem });
        recipeMenu.Name = "recipeMenu";
        recipeMenu.Size = new Size(207, 76);
        recipeMenu.Opening += RecipeMenuOpening;
        // saveRecipeItem
        saveRecipeItem.Name = "saveRecipeItem";
        saveRecipeItem.Size = new Size(206, 22);
        saveRecipeItem.Text = "Save selection as recipe…";
        saveRecipeItem.Click += SaveRecipe;
        // importRecipeItem
        importRecipeItem.Name = "importRecipeItem";
        importRecipeItem.Size = new Size(206, 22);
        importRecipeItem.Text = "Import recipe…";
        importRecipeItem.Click += ImportRecipe;
        // recipeSeparator
        recipeSeparator.Name = "recipeSeparator";
        recipeSeparator.Size = new Size(203, 6);
        // emptyRecipeItem
        emptyRecipeItem.Enabled = false;
        emptyRecipeItem.Name = "emptyRecipeItem";
        emptyRecipeItem.Size = new Size(206, 22);
        emptyRecipeItem.Text = "No saved recipes yet";
        // homeHeading
        homeHeading.AutoSize = true;
        homeHeading.Dock = DockStyle.Fill;
        homeHeading.Font = new Font("Segoe UI", 14F, FontStyle.Bold);
        homeHeading.ForeColor = SystemColors.ControlText;
        homeHeading.Location = new Point(20, 97);
        homeHeading.Margin = new Padding(20, 4, 20, 16);
        homeHeading.Name = "homeHeading";
        homeHeading.Size = new Size(866, 25);
        homeHeading.TabIndex = 1;
        homeHeading.Text = "Customize Windows";
        // rootTable
        rootTable.BackColor = SystemColors.Control;
        rootTable.ColumnCount = 1;
        rootTable.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        rootTable.Controls.Add(topBar, 0, 0);
        rootTable.Controls.Add(homeHeading, 0, 1);
        rootTable.Controls.Add(searchRow, 0, 2);
        rootTable.Controls.Add(contentPanel, 0, 3);
        rootTable.Dock = DockStyle.Fill;
        rootTable.Location = new Point(0, 0);
        rootTable.Margin = new Padding(0);
        rootTable.Name = "rootTable";
        rootTable.RowCount = 4;
        rootTable.RowStyles.Add(new RowStyle());
        rootTable.RowStyles.Add(new RowStyle());
        rootTable.RowStyles.Add(new RowStyle());
        rootTable.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
        rootTable.Size = new Size(906, 532);
        rootTable.TabIndex = 0;
        // topBar
        topBar.AutoSize = true;
        topBar.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        topBar.Controls.Add(brandPanel);
        topBar.Controls.Add(tabStrip);
        topBar.Dock = DockStyle.Fill;
        topBar.Location = new Point(0, 0);
        topBar.Margin = new Padding(0);
        topBar.Name = "topBar";
        topBar.Padding = new Padding(20);
        topBar.Size = new Size(906, 93);
        topBar.TabIndex = 0;
        // brandPanel
        brandPanel.Anchor = AnchorStyles.Left;
        brandPanel.AutoSize = true;
        brandPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        brandPanel.Controls.Add(markBox);
        brandPanel.Controls.Add(wordLabel);
        brandPanel.Location = new Point(20, 20);
        brandPanel.Margin = new Padding(0, 0, 74, 8);
        brandPanel.Name = "brandPanel";
        brandPanel.Size = new Size(233, 45);
        brandPanel.TabIndex = 0;
        brandPanel.WrapContents = false;
        // markBox
        markBox.Anchor = AnchorStyles.Left;
        markBox.BackColor = Color.Transparent;
        markBox.Location = new Point(0, 0);
        markBox.Margin = new Padding(0, 0, 10, 0);
        markBox.Name = "markBox";
        markBox.Size = new Size(44, 44);
        markBox.SizeMode = PictureBoxSizeMode.Zoom;
        markBox.TabIndex = 0;
        markBox.TabStop = false;
        // wordLabel
        wordLabel.Anchor = AnchorStyles.Left;
        wordLabel.AutoSize = true;
        wordLabel.Font = new Font("Segoe UI Semibold", 24F);
        wordLabel.ForeColor = SystemColors.ControlText;
        wordLabel.Location = new Point(54, 0);
        wordLabel.Margin = new Padding(0);
        wordLabel.Name = "wordLabel";
        wordLabel.Size = new Size(179, 45);
        wordLabel.TabIndex = 1;
        wordLabel.Text = "Bloatynosy";
        // tabStrip
        tabStrip.Anchor = AnchorStyles.Left;
        tabStrip.AutoSize = true;
        tabStrip.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        tabStrip.BackColor = SystemColors.Control;
        tabStrip.Location = new Point(327, 45);
        tabStrip.Margin = new Padding(0, 6, 0, 8);
        tabStrip.Name = "tabStrip";
        tabStrip.Size = new Size(0, 0);
        tabStrip.TabIndex = 2;
        tabStrip.WrapContents = false;
        // searchRow
        searchRow.AutoSize = true;
        searchRow.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        searchRow.ColumnCount = 2;
        searchRow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        searchRow.ColumnStyles.Add(new ColumnStyle());
        searchRow.Controls.Add(searchField, 0, 0);
        searchRow.Controls.Add(recipeButton, 1, 0);
        searchRow.Dock = DockStyle.Fill;
        searchRow.Location = new Point(20, 138);
        searchRow.Margin = new Padding(20, 0, 20, 10);
        searchRow.Name = "searchRow";
        searchRow.RowCount = 1;
        searchRow.RowStyles.Add(new RowStyle());
        searchRow.Size = new Size(866, 32);
        searchRow.TabIndex = 1;
        // searchField
        searchField.Anchor = AnchorStyles.Left | AnchorStyles.Right;
        searchField.BackColor = Color.Transparent;
        searchField.Font = new Font("Segoe UI Variable Text", 10F);
        searchField.ForeColor = SystemColors.ControlText;
        searchField.HintKey = "Result_Search";
        searchField.Location = new Point(0, 0);
        searchField.Margin = new Padding(0);
        searchField.Name = "searchField";
        searchField.Padding = new Padding(3);
        searchField.Size = new Size(816, 32);
        searchField.TabIndex = 1;
        // recipeButton
        recipeButton.Anchor = AnchorStyles.Right;
        recipeButton.BackColor = SystemColors.Window;
        recipeButton.ContextMenuStrip = recipeMenu;
        recipeButton.Cursor = Cursors.Hand;
        recipeButton.Font = new Font("Segoe Fluent Icons", 12F);
        recipeButton.ForeColor = SystemColors.ControlText;
        recipeButton.Location = new Point(826, 0);
        recipeButton.Margin = new Padding(10, 0, 0, 0);
        recipeButton.Name = "recipeButton";
        recipeButton.Size = new Size(40, 32);
        recipeButton.TabIndex = 2;
        recipeButton.Text = "\uE8FD";
        recipeButton.UseVisualStyleBackColor = false;
        recipeButton.Click += RecipesClicked;
        // contentPanel
        contentPanel.BackColor = SystemColors.Control;
        contentPanel.Controls.Add(topCard);
        contentPanel.Controls.Add(cardGap);
        contentPanel.Controls.Add(bottomCard);
        contentPanel.Dock = DockStyle.Fill;
        contentPanel.Location = new Point(0, 180);
        contentPanel.Margin = new Padding(0);
        contentPanel.Name = "contentPanel";
        contentPanel.Padding = new Padding(16, 8, 0, 8);
        contentPanel.Size = new Size(906, 352);
        contentPanel.TabIndex = 2;
        // topCard
        topCard.BackColor = SystemColors.Control;
        topCard.Controls.Add(hostPanel);
        topCard.Dock = DockStyle.Fill;
        topCard.Location = new Point(16, 8);
        topCard.Name = "topCard";
        topCard.Size = new Size(890, 230);
        topCard.TabIndex = 0;
        // hostPanel
        hostPanel.BackColor = SystemColors.Control;
        hostPanel.Dock = DockStyle.Fill;
        hostPanel.Location = new Point(0, 0);
        hostPanel.Margin = new Padding(0);
        hostPanel.Name = "hostPanel";
        hostPanel.Size = new Size(890, 230);
        hostPanel.TabIndex = 0;
        // cardGap
        cardGap.BackColor = SystemColors.Control;
        cardGap.Dock = DockStyle.Bottom;
        cardGap.Location = new Point(16, 238);
        cardGap.Name = "cardGap";
        cardGap.Size = new Size(890, 16);
        cardGap.TabIndex = 1;
        // bottomCard
        bottomCard.AutoSize = true;
        bottomCard.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        bottomCard.BackColor = SystemColors.Control;
        bottomCard.Controls.Add(footerPanel);
        bottomCard.Dock = DockStyle.Bottom;
        bottomCard.Location = new Point(16, 254);
        bottomCard.Name = "bottomCard";
        bottomCard.Padding = new Padding(0, 0, 16, 0);
        bottomCard.Size = new Size(890, 90);
        bottomCard.TabIndex = 2;
        // footerPanel
        footerPanel.AutoSize = true;
        footerPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        footerPanel.BackColor = SystemColors.Control;
        footerPanel.ColumnCount = 2;
        footerPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        footerPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 150F));
        footerPanel.Controls.Add(hintLabel, 0, 0);
        footerPanel.Controls.Add(statusStack, 0, 1);
        footerPanel.Controls.Add(actionButton, 1, 0);
        footerPanel.Dock = DockStyle.Top;
        footerPanel.Location = new Point(0, 0);
        footerPanel.Margin = new Padding(0);
        footerPanel.Name = "footerPanel";
        footerPanel.Padding = new Padding(20, 6, 20, 6);
        footerPanel.RowCount = 2;
        footerPanel.RowStyles.Add(new RowStyle());
        footerPanel.RowStyles.Add(new RowStyle());
        footerPanel.Size = new Size(874, 90);
        footerPanel.TabIndex = 2;
        // hintLabel
        hintLabel.AutoEllipsis = true;
        hintLabel.Dock = DockStyle.Fill;
        hintLabel.Font = new Font("Segoe UI Variable Text", 9F);
        hintLabel.ForeColor = SystemColors.GrayText;
        hintLabel.Location = new Point(20, 6);
        hintLabel.Margin = new Padding(0);
        hintLabel.Name = "hintLabel";
        hintLabel.Size = new Size(684, 40);
        hintLabel.TabIndex = 0;
        hintLabel.Text = "Checking does not change anything on your PC.";
        hintLabel.TextAlign = ContentAlignment.MiddleLeft;
        // statusStack
        statusStack.AutoSize = true;
        statusStack.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        statusStack.ColumnCount = 1;
        footerPanel.SetColumnSpan(statusStack, 2);
        statusStack.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        statusStack.Controls.Add(statusLabel, 0, 0);
        statusStack.Controls.Add(workBar, 0, 1);
        statusStack.Dock = DockStyle.Fill;
        statusStack.Location = new Point(20, 46);
        statusStack.Margin = new Padding(0);
        statusStack.Name = "statusStack";
        statusStack.RowCount = 2;
        statusStack.RowStyles.Add(new RowStyle());
        statusStack.RowStyles.Add(new RowStyle());
        statusStack.Size = new Size(834, 38);
        statusStack.TabIndex = 1;
        // statusLabel
        statusLabel.AutoEllipsis = true;
        statusLabel.Dock = DockStyle.Fill;
        statusLabel.Font = new Font("Segoe UI Variable Text Semiligh", 10F);
        statusLabel.ForeColor = SystemColors.GrayText;
        statusLabel.Location = new Point(0, 0);
        statusLabel.Margin = new Padding(0);
        statusLabel.Name = "statusLabel";
        statusLabel.Size = new Size(834, 34);
        statusLabel.TabIndex = 0;
        statusLabel.Text = "Nothing selected";
        statusLabel.TextAlign = ContentAlignment.MiddleCenter;
        // workBar
        workBar.BackColor = SystemColors.ControlLight;
        workBar.Dock = DockStyle.Fill;
        workBar.Style = ProgressBarStyle.Marquee;
        workBar.Location = new Point(0, 34);
        workBar.Margin = new Padding(0);
        workBar.Maximum = 1;
        workBar.MaximumSize = new Size(0, 4);
        workBar.Name = "workBar";
        workBar.Size = new Size(834, 4);
        workBar.TabIndex = 1;
        workBar.Value = 0;
        workBar.Visible = false;
        // actionButton
        actionButton.AccessibleRole = AccessibleRole.PushButton;
        actionButton.Anchor = AnchorStyles.Right;
        actionButton.Cursor = Cursors.Hand;
        actionButton.Filled = true;
        actionButton.Font = new Font("Segoe UI Variable Text", 10F);
        actionButton.Location = new Point(734, 10);
        actionButton.Margin = new Padding(16, 4, 0, 4);
        actionButton.MinimumSize = new Size(0, 32);
        actionButton.Name = "actionButton";
        actionButton.Size = new Size(120, 32);
        actionButton.TabIndex = 2;
        actionButton.Text = "Check PC";
        actionButton.UseVisualStyleBackColor = false;
        actionButton.Click += Action;
        // MainForm
        AutoScaleDimensions = new SizeF(96F, 96F);
        AutoScaleMode = AutoScaleMode.Dpi;
        BackColor = SystemColors.Control;
        ClientSize = new Size(906, 532);
        Controls.Add(rootTable);
        Font = new Font("Segoe UI Variable Text", 9F);
        ForeColor = SystemColors.ControlText;
        MinimumSize = new Size(560, 460);
        Name = "MainForm";
        ShowIcon = false;
        StartPosition = FormStartPosition.CenterScreen;
        Text = "Bloatynosy";
        recipeMenu.ResumeLayout(false);
        rootTable.ResumeLayout(false);
        rootTable.PerformLayout();
        topBar.ResumeLayout(false);
        topBar.PerformLayout();
        brandPanel.ResumeLayout(false);
        brandPanel.PerformLayout();
        ((System.ComponentModel.ISupportInitialize)markBox).EndInit();
        searchRow.ResumeLayout(false);
        contentPanel.ResumeLayout(false);
        contentPanel.PerformLayout();
        topCard.ResumeLayout(false);
        bottomCard.ResumeLayout(false);
        bottomCard.PerformLayout();
        footerPanel.ResumeLayout(false);
        footerPanel.PerformLayout();
        statusStack.ResumeLayout(false);
        ResumeLayout(false);
    }
#endregion

    // The window does none of the reading or the writing, so most of this
    // is about telling the page and the buttons where the user now is.

    // Each page brings its own heading, so the fixed one over the search
    // box shows on the home page only. The box shows on pages that can be
    // searched, and what each page filters stays the page's own business.
    private void Follow()
    {
        var page = _host.Current;
        homeHeading.Visible = page is HomeView;
        searchRow.Visible = page is ISearchablePage;
        recipeButton.Visible = page is HomeView or ResultView;
        // Moving to a page that cannot be searched also wipes the box.
        if (page is ISearchablePage sp) { searchField.HintKey = sp.SearchHintKey; searchField.RefreshLanguage(); } else ClearSearch();
        var results = page is ResultView;
        // The details window belongs to the results page, so it closes once another page is
        // showing.
        if (!results) _details?.Close();
        bottomCard.Visible = cardGap.Visible = page is HomeView or ResultView or ReportView;
        statusStack.Visible = statusLabel.Visible = results;
        // The bar only shows during work. SetBusy shows it again when the next job starts.
        workBar.Visible = false;
        if (page is ResultView r)
        {
            r.SelectionChanged -= ResultSelectionChanged;
            // Removing the handler before adding it keeps repeated Follow calls on the same page
            // from hooking the handler twice.
            r.SelectionChanged += ResultSelectionChanged;
            UpdateSelection();
        }
        else
        {
            actionButton.Text = Loc.Get("Main_Check");
            actionButton.Enabled = true;
            hintLabel.Text = Loc.Get(page is ReportView ? "Main_ReportHint" : "Main_CheckHint");
        }
    }

    // The panel lives in the footer because that space always exists, so the
    // window never has to grow or shrink while a long scan runs.
    private void ShowProgress(WorkProgress progress)
    {
        // Progress posts its reports asynchronously, so one can arrive after the work has ended.
        // It is ignored so it does not overwrite the selection text.
        if (!_busy) return;
        statusLabel.Text = progress.Text;
        workBar.Style = progress.Indeterminate ? ProgressBarStyle.Marquee : ProgressBarStyle.Continuous;
        if (progress.Indeterminate) return;
        // Maximum never drops below 1, and the value is clamped into range. A report with Total 0
        // and Completed 3 gives Maximum 1 and Value 1.
        workBar.Maximum = Math.Max(1, progress.Total);
        workBar.Value = Math.Min(workBar.Maximum, Math.Max(0, progress.Completed));
    }

    private void UpdateSelection()
    {
        if (_host.Current is not ResultView results || _busy) return;
        actionButton.Enabled = results.ApplyCount + results.ResetCount + results.RemovalCount > 0;
        statusLabel.Text = Loc.Format("Main_Selection", results.ApplyCount, results.ResetCount, results.RemovalCount);
        // Only removals gives the uninstall label, and only resets gives the reset label. Any mix
        // gives the apply label: 0 applies, 2 resets and 0 removals gives reset, while 1 apply and
        // 2 resets gives apply.
        actionButton.Text = Loc.Get(results.RemovalCount > 0 && results.ApplyCount + results.ResetCount == 0 ? "Apps_Uninstall" :
            results.ResetCount > 0 && results.ApplyCount + results.RemovalCount == 0 ? "Main_Reset" : "Main_Apply");
        hintLabel.Text = results.SummaryText;
        // An open details window follows the selection as it changes.
        _details?.ShowEntry(results.SelectedEntry, results.DetailText);
    }
    private void ResultSelectionChanged(object? sender, EventArgs e) => UpdateSelection();

    // A running scan or apply leaves the result rows' focus and SPACE bar alone,
    // so neither a button nor a second details dialog can reach them in that state.
    private DetailWindow OpenDetails()
    {
        // Returns null when busy or away from the results page, which is why ExplainWanted calls
        // Ask through ?.
        if (_busy || _host.Current is not ResultView results) return null;
        if (_details is null)
        {
            _details = new DetailWindow();
            // Clearing the field on close makes the next request build a new window, so there is
            // at most one details window.
            _details.FormClosed += (_, _) => _details = null;
            Shade.Show(this, _details);
        }
        else _details.Activate();
        _details.ShowEntry(results.SelectedEntry, results.DetailText);
        return _details;
    }
    private DetailWindow _details;

    private void RecipesClicked(object? sender, EventArgs e)
    {
        if (_busy) return;
        // Anchored at the button's lower-right corner and opening below-left, so the menu lines up
        // with the button's right edge.
        recipeMenu.Show(recipeButton, new Point(recipeButton.Width, recipeButton.Height), ToolStripDropDownDirection.BelowLeft);
    }

    // Also handles a menu request from keyboard or accessibility tools, where
    // the click-time suppression check does not run.
    private void RecipeMenuOpening(object? sender, CancelEventArgs e)
    {
        if (_busy) { e.Cancel = true; return; }
        // This runs as it does before a page change, so settings are saved and a check those pages
        // may have outdated is dropped before the save item is judged.
        Leaving();
        // Recipe items from the last opening are removed and disposed, and everything after the
        // four fixed items is built again.
        while (recipeMenu.Items.Count > 4)
        {
            var item = recipeMenu.Items[4];
            recipeMenu.Items.Remove(item);
            item.Dispose();
        }
        // Saving is offered only when a check exists with a ticked finding or a selected app that
        // can be removed.
        saveRecipeItem.Enabled = _findings?.Any(f => f.Wanted) == true || _apps?.Apps.Any(a => a.Selected && a.CanRemove) == true;
        try
        {
            var recipes = Recipe.Saved();
            emptyRecipeItem.Available = recipes.Count == 0;
            foreach (var (path, recipe) in recipes)
            {
                // A null recipe is a saved file that could not be read. It is listed by file name,
                // disabled.
                if (recipe is null)
                {
                    recipeMenu.Items.Add(new ToolStripMenuItem(Path.GetFileName(path) + " — " +
                        Loc.Get("Recipe_Invalid")) { Enabled = false });
                    continue;
                }
                // A single & in a menu text marks a mnemonic, so it is doubled to show the name as
                // written.
                var item = new ToolStripMenuItem(recipe.Name.Replace("&", "&&")) { AutoToolTip = false };
                item.DropDownItems.Add(Loc.Get("Recipe_Preview"), null, (_, _) => PreviewRecipe(recipe));
                item.DropDownItems.Add(Loc.Get("Recipe_Fork"), null, (_, _) => ForkRecipe(recipe));
                item.DropDownItems.Add(Loc.Get("Recipe_Export"), null, (_, _) => ExportRecipe(recipe));
                recipeMenu.Items.Add(item);
            }
        }
        catch (Exception error)
        {
            // If the saved recipes cannot be listed, the menu stays closed and the error is shown.
            e.Cancel = true;
            Failed(error);
        }
    }

    private void SaveRecipe(object? sender, EventArgs e)
    {
        // Without a check there is nothing to capture, so the call does nothing.
        if (_findings is null) return;
        try
        {
            // The app list may be missing, and an empty list lets the recipe capture only the
            // findings.
            var inventory = _apps?.Apps ?? new List<InstalledApp>();
            var recipe = Recipe.Capture(_findings, inventory);
            recipe.Name = Loc.Get("Recipe_DefaultName");
            using (var dialog = new RecipeDialog(recipe, recipe.Review(_findings, inventory), saving: true))
            {
                if (Shade.ShowDialog(this, dialog) != DialogResult.OK) return;
                // The name typed in the dialog replaces the default name before the recipe is
                // saved.
                recipe.Name = dialog.RecipeName;
                recipe.Save();
            }
        }
        catch (Exception error) { Failed(error); }
    }

    private void ImportRecipe(object? sender, EventArgs e)
    {
        using (var dialog = new OpenFileDialog { Filter = Loc.Get("Recipe_Filter") })
        {
            if (dialog.ShowDialog(this) != DialogResult.OK) return;
            try
            {
                // The imported recipe is saved among the user's own, so it appears the next time
                // the recipe menu opens.
                var recipe = Recipe.Read(dialog.FileName);
                recipe.Save();
                MessageBox.Show(this, Loc.Format("Recipe_Imported", recipe.Name), Loc.Get("Recipe_Title"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
            catch (Exception error) { Failed(error); }
        }
    }

    // Preview runs a fresh check first, so the recipe is measured against
    // this PC as it is now.
    private async void PreviewRecipe(Recipe recipe)
    {
        if (_busy) return;
        try
        {
            // A failed or aborted check restores the saved check, if there was one.
            var previousFindings = _findings;
            var previousApps = _apps;
            if (!await CheckAsync()) { _findings = previousFindings; _apps = previousApps; return; }

            // The fresh check is held in locals and the earlier one is put back, so cancelling the
            // dialog leaves the previous check in place.
            var findings = _findings!;
            var apps = _apps!;
            _findings = previousFindings;
            _apps = previousApps;
            var plan = recipe.Review(findings, apps.Apps);
            // A non-empty Error means the app scan had trouble. It is shown as a problem in the
            // plan rather than stopping the preview.
            if (apps.Error.Length > 0) plan.Problems.Add(Loc.Get("Apps_ScanFailed") + ": " + apps.Error);
            using (var dialog = new RecipeDialog(recipe, plan, saving: false))
            {
                if (Shade.ShowDialog(this, dialog) != DialogResult.OK) return;
                // The plan ticks what the recipe asks for in the fresh check,
                // which then becomes the current one.
                plan.Select(findings, apps.Apps);
                _findings = findings;
                _apps = apps;
                // The search box is wiped before the results open, so they show the whole recipe
                // selection unfiltered.
                ClearSearch();
                Open("all", "", recipe.Name);
            }
        }
        catch (Exception error) { Failed(error); }
    }

    // A copy of someone else's recipe becomes the starting point of your
    // own, saved as yours to rename and change.
    private void ForkRecipe(Recipe recipe)
    {
        if (_busy) return;
        try
        {
            using (var dialog = new RecipeDialog(recipe))
            {
                if (Shade.ShowDialog(this, dialog) != DialogResult.OK) return;
                // Only the fork built from the dialog is saved. The recipe passed in is never
                // changed.
                dialog.CreateFork().Save();
                MessageBox.Show(this, Loc.Get("Recipe_ForkSaved"), Loc.Get("Recipe_Fork"),
                    MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
        catch (Exception error) { Failed(error); }
    }

    private void ExportRecipe(Recipe recipe)
    {
        using (var dialog = new SaveFileDialog { Filter = Loc.Get("Recipe_Filter"), FileName = "recipe.json" })
        {
            if (dialog.ShowDialog(this) != DialogResult.OK) return;
            // A failed write shows its error, and the dialog closes either way.
            try { recipe.Write(dialog.FileName); }
            catch (Exception error) { Failed(error); }
        }
    }
}
