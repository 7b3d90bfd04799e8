/*
 * Shows shared community recipes as cards in a wrapping panel and filters them by a
 * case-insensitive substring search over name, author and description. The list is fetched from
 * RecipeStore on the first Load, or again through ReloadAsync. Pressing a card reads the full
 * recipe and raises PreviewRequested; the fork action also records where the recipe came from,
 * then raises ForkRequested. One _working flag lets only one load or open run at a time and
 * disables the shelf while it runs. Every step after an await checks IsDisposed, because the
 * control may close while waiting.
 */
namespace Bloatynosy;

class RecipeView : UserControl, ITranslated, ISearchablePage
{
    /// <summary>
    /// _bundled keeps the flag RecipeStore returned with the list; it is passed back to ReadAsync
    /// so each recipe is read from the same source, and it adds a note to the status line.
    /// </summary>
    private bool _loaded, _working, _bundled;
    private string _search = "";
    private System.ComponentModel.IContainer? components;
    private Label introLabel = null!, statusLabel = null!;
    private LinkLabel submitLink = null!;
    private FlowLayoutPanel shelf = null!;

    public event EventHandler<Recipe>? PreviewRequested;
    public event EventHandler<Recipe>? ForkRequested;
    /// <summary>True while the index loads, so the window holds still; false once it is done.</summary>
    public event EventHandler<bool>? BusyChanged;

    /// <summary>
    /// Loading is tied to Load, so nothing is fetched until the control is first shown; the early
    /// RefreshLanguage only sets label texts because the shelf is still empty.
    /// </summary>
    public RecipeView()
    {
        InitializeComponent();
        RefreshLanguage();
        Load += async (_, _) => await LoadAsync();
    }

    public string SearchHintKey => "Explore_Search";

    public void RefreshLanguage()
    {
        introLabel.Text = Loc.Get("Community_Intro");
        submitLink.Text = Loc.Get("Community_Submit");
        foreach (TweakCard card in shelf.Controls)
        {
            card.Action = Loc.Get("Community_Preview");
            card.ExtraAction = Loc.Get("Recipe_Fork");
        }
        // Reapplies the stored filter so the localized count text is rebuilt too.
        OnSearch(_search);
    }

    public void OnSearch(string text)
    {
        _search = text;
        shelf.SuspendLayout();
        int shown = 0;
        foreach (TweakCard card in shelf.Controls)
        {
            var entry = (CommunityRecipe)card.Tag!;
            // An empty search matches every card because IndexOf with an empty string returns 0;
            // for example "edge" matches a description containing "Edge".
            bool visible = new[] { entry.Name, entry.Author, entry.Description }
                .Any(value => value.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0);
            card.Visible = visible;
            if (visible) shown++;
        }
        shelf.ResumeLayout();
        // The count is written only after a successful load, so it does not overwrite the loading
        // or failure message.
        if (_loaded) statusLabel.Text = Loc.Format("Community_Count", shown) + (_bundled ? " · " + Loc.Get("Community_Bundled") : "");
    }

    private void SubmitClicked(object? sender, LinkLabelLinkClickedEventArgs e)
    {
        try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("https://github.com/calvelio/Bloatynosy/blob/main/Community/README.md#contributing") { UseShellExecute = true }); }
        catch (Exception ex) { MessageBox.Show(this, ex.Message, AppInfo.Name); }
    }

    public Task ReloadAsync() => LoadAsync(true);

    private async Task LoadAsync(bool reload = false)
    {
        // && binds tighter than ||, so this returns while any load or open is running, or when
        // already loaded and this is not a reload.
        if (_working || _loaded && !reload)
            return;
        _working = true;
        BusyChanged?.Invoke(this, true);
        shelf.Enabled = false;
        statusLabel.Text = Loc.Get("Community_Loading");
        try
        {
            (List<CommunityRecipe> items, bool bundled) = await RecipeStore.OfferedAsync();
            if (IsDisposed)
                return;
            _bundled = bundled;
            // The controls are copied to a list first because disposing a card removes it from the
            // collection being iterated.
            foreach (Control card in shelf.Controls.Cast<Control>().ToList())
                card.Dispose();
            foreach (CommunityRecipe item in items)
            {
                var card = new TweakCard(item.File, '\uE8FD', item.Name, item.Description)
                {
                    Width = this.LogicalToDeviceUnits(360),
                    Tag = item,
                    Total = item.Author,
                    Action = Loc.Get("Community_Preview")
                };
                // Both handlers capture their own card, so OpenAsync reads that card's entry from
                // its Tag.
                card.Pressed += async (_, _) => await OpenAsync(card, fork: false);
                card.AddAction(Loc.Get("Recipe_Fork"), async (_, _) => await OpenAsync(card, fork: true));
                shelf.Controls.Add(card);
            }
            _loaded = true;
            OnSearch(_search);
        }
        catch (Exception ex)
        {
            if (!IsDisposed) statusLabel.Text = Loc.Format("Community_Failed", ex.Message);
        }
        finally
        {
            _working = false;
            if (!IsDisposed) shelf.Enabled = true;
            BusyChanged?.Invoke(this, false);
        }
    }

    private async Task OpenAsync(TweakCard card, bool fork)
    {
        if (_working)
            return;
        _working = true;
        shelf.Enabled = false;
        statusLabel.Text = Loc.Get("Community_Loading");
        try
        {
            var entry = (CommunityRecipe)card.Tag!;
            Recipe recipe = await RecipeStore.ReadAsync(entry, _bundled);
            if (IsDisposed) return;
            // Rebuilds the count text in place of the loading message.
            OnSearch(_search);
            if (fork)
            {
                // The file name is escaped so names with spaces or symbols still form a valid
                // path.
                recipe.ForkedFrom = entry.Name + " · " + entry.Author + " · https://github.com/calvelio/Bloatynosy/blob/main/Community/Recipes/" + Uri.EscapeDataString(entry.File);
                ForkRequested?.Invoke(this, recipe);
            }
            else
            {
                PreviewRequested?.Invoke(this, recipe);
            }
        }
        catch (Exception ex) { if (!IsDisposed) statusLabel.Text = Loc.Format("Community_Failed", ex.Message); }
        finally { _working = false; if (!IsDisposed) shelf.Enabled = true; }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
            components.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        introLabel = new Label();
        statusLabel = new Label();
        submitLink = new LinkLabel();
        shelf = new FlowLayoutPanel();
        SuspendLayout();
        introLabel.Dock = DockStyle.Top;
        introLabel.Height = 56;
        introLabel.Padding = new Padding(16, 8, 16, 8);
        introLabel.Text = "Preview shared recipes before selecting any changes.";
        statusLabel.Dock = DockStyle.Bottom;
        statusLabel.Height = 40;
        statusLabel.Padding = new Padding(16, 8, 16, 8);
        statusLabel.AutoEllipsis = true;
        submitLink.Name = "submitLink";
        submitLink.Dock = DockStyle.Bottom;
        submitLink.Height = 32;
        submitLink.Padding = new Padding(16, 0, 16, 8);
        submitLink.Text = "Submit a recipe on GitHub";
        submitLink.LinkBehavior = LinkBehavior.HoverUnderline;
        submitLink.LinkColor = Theme.Link;
        submitLink.ActiveLinkColor = Theme.Accent;
        submitLink.LinkClicked += SubmitClicked;
        shelf.Dock = DockStyle.Fill;
        shelf.AutoScroll = true;
        shelf.WrapContents = true;
        shelf.Padding = new Padding(6, 0, 0, 0);
        Controls.Add(shelf);
        Controls.Add(statusLabel);
        Controls.Add(submitLink);
        Controls.Add(introLabel);
        AutoScaleDimensions = new SizeF(96f, 96f);
        AutoScaleMode = AutoScaleMode.Dpi;
        BackColor = SystemColors.Window;
        ForeColor = SystemColors.GrayText;
        Font = new Font("Segoe UI", 10f);
        Size = new Size(760, 420);
        Name = "RecipeView";
        ResumeLayout(false);
    }
}
