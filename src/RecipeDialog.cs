/*
 * A dialog with three modes, chosen by which constructor runs. Saving and previewing write a
 * RecipePlan into a read-only rich-text box. Forking hides that box and shows a checkbox tree
 * built from a forked copy of the recipe. NameChanged recomputes whether the accept button is
 * enabled when the name is edited, when a box is ticked, and after a bulk tick. After an OK
 * result, callers read RecipeName or, in fork mode, CreateFork.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Bloatynosy;

// One dialog serves both directions. Saving names the selection and lets the person
// take back individual choices; opening shows the same plan read-only, so no button
// ever describes two different outcomes.
sealed class RecipeDialog : Form
{
    /// <summary>
    /// Only the fork constructor sets this. NameChanged uses null to mean ticks don't matter, and
    /// CreateFork dereferences it without a check.
    /// </summary>
    Recipe? _fork;

    IContainer? components = null;
    TableLayoutPanel layout = null!;
    TextBox nameBox = null!;
    Label hintLabel = null!;
    RichTextBox previewBox = null!;
    Panel contentPanel = null!;
    TreeView forkTree = null!;
    FlowLayoutPanel forkActions = null!;
    AppButton markAllButton = null!;
    AppButton clearAllButton = null!;
    FlowLayoutPanel buttons = null!;
    AppButton cancelButton = null!;
    AppButton acceptButton = null!;

    public string RecipeName { get { return nameBox.Text.Trim(); } }

    public Recipe CreateFork()
    {
        // Each node's Tag is either a RecipeChange or an app name string. OfType splits the
        // checked nodes into the two lists and keeps tree order.
        return new Recipe
        {
            Name = RecipeName,
            ForkedFrom = _fork!.ForkedFrom,
            Changes = forkTree.Nodes.Cast<TreeNode>()
                .Where(node => node.Checked).Select(node => node.Tag)
                .OfType<RecipeChange>().ToList(),
            Apps = forkTree.Nodes.Cast<TreeNode>()
                .Where(node => node.Checked).Select(node => node.Tag)
                .OfType<string>().ToList()
        };
    }

    public RecipeDialog() { InitializeComponent(); }

    public RecipeDialog(Recipe recipe, RecipePlan plan, bool saving) : this()
    {
        Text = Loc.Get(saving ? "Recipe_Save" : "Recipe_Preview");
        nameBox.ReadOnly = !saving;
        nameBox.Text = recipe.Name;
        nameBox.AccessibleName = Loc.Get("Recipe_Name");
        hintLabel.Text = Loc.Get(saving ? "Recipe_SaveHint" : "Recipe_PreviewHint");
        ShowSource(recipe);
        Fill(plan);
        previewBox.AccessibleName = Loc.Get("Recipe_Preview");
        cancelButton.Text = Loc.Get("Recipe_Cancel");
        acceptButton.Text = Loc.Get(saving ? "Recipe_Save" : "Recipe_Select");
        // Preview mode makes the name read-only, so NameChanged never touches this value again.
        acceptButton.Enabled = saving ? ValidName : plan.CanSelect && plan.Count > 0;
        if (!saving)
        {
            // Focus returns false on a disabled accept button, so focus falls back to cancel.
            Shown += (_, _) => { if (!acceptButton.Focus()) cancelButton.Focus(); };
        }
    }

    public RecipeDialog(Recipe recipe) : this()
    {
        _fork = recipe.Fork();
        Text = Loc.Get("Recipe_Fork");
        var name = Loc.Format("Recipe_ForkName", recipe.Name);
        // MaxLength doesn't limit text set from code, so the formatted name is cut to 100
        // characters here.
        nameBox.Text = name[..Math.Min(name.Length, nameBox.MaxLength)];
        nameBox.AccessibleName = Loc.Get("Recipe_Name");
        hintLabel.Text = Loc.Get("Recipe_ForkHint");
        ShowSource(_fork);
        previewBox.Visible = false;
        forkTree.Visible = true;
        forkTree.BringToFront();
        forkTree.AccessibleName = Loc.Get("Recipe_ForkEntries");
        forkActions.Visible = true;
        markAllButton.Text = Loc.Get("Menu_MarkAll");
        clearAllButton.Text = Loc.Get("Menu_UnmarkAll");
        // Rows are the font height plus 10 logical units, but never shorter than 30 logical units.
        forkTree.ItemHeight = Math.Max(forkTree.Font.Height + this.LogicalToDeviceUnits(10), this.LogicalToDeviceUnits(30));
        foreach (var change in _fork.Changes)
            forkTree.Nodes.Add(new TreeNode(Loc.Get(change.Reset ? "Recipe_Reset" : "Recipe_Apply") + ": " + Loc.Tweak("Name", change.Name, change.Name)) { Tag = change, Checked = true });
        foreach (var app in _fork.Apps)
            forkTree.Nodes.Add(new TreeNode(Loc.Get("Recipe_Remove") + ": " + app) { Tag = app, Checked = true });
        cancelButton.Text = Loc.Get("Recipe_Cancel");
        acceptButton.Text = Loc.Get("Recipe_ForkSave");
        // Setting the name above ran NameChanged while the tree was still empty, which left accept
        // disabled. This call re-evaluates now that the ticked nodes exist.
        NameChanged(this, EventArgs.Empty);
    }

    void ShowSource(Recipe recipe)
    {
        // Appends to the hint, so it must run after hintLabel.Text is assigned or the source line
        // would be overwritten.
        if (!string.IsNullOrEmpty(recipe.ForkedFrom)) hintLabel.Text += Environment.NewLine + Loc.Format("Recipe_Source", recipe.ForkedFrom);
    }

    void ForkChecked(object? sender, TreeViewEventArgs e) { NameChanged(sender, e); }
    void MarkAllClicked(object? sender, EventArgs e) { CheckAll(true); }
    void ClearAllClicked(object? sender, EventArgs e) { CheckAll(false); }

    void CheckAll(bool ticked)
    {
        // Detaching the handler stops each tick from rescanning every node. A single NameChanged
        // call follows the bulk change instead.
        forkTree.AfterCheck -= ForkChecked;
        forkTree.BeginUpdate();
        foreach (TreeNode node in forkTree.Nodes) node.Checked = ticked;
        forkTree.EndUpdate();
        forkTree.AfterCheck += ForkChecked;
        NameChanged(this, EventArgs.Empty);
    }

    void Fill(RecipePlan plan)
    {
        // The box keeps drawing with these fonts, so they live as long as the dialog.
        var heading = new Font(previewBox.Font.FontFamily, previewBox.Font.Size + 1, FontStyle.Bold);
        var keys = new Font("Consolas", previewBox.Font.Size - 1.5f);
        Disposed += (_, _) => { heading.Dispose(); keys.Dispose(); };
        previewBox.Clear();
        foreach (var problem in plan.Problems) Append(problem, Theme.Warn, heading);
        Section(true, "Recipe_PendingCount", Theme.Text);
        Section(false, "Recipe_SkippedCount", Theme.Faint);
        // The most actionable text belongs at the top, which the box won't show on its own.
        previewBox.SelectionStart = 0;
        previewBox.SelectionLength = 0;
        previewBox.ScrollToCaret();

        void Append(string text, Color ink, Font font, int step = 0)
        {
            // A zero-length selection at the end makes the colour, font and indent set next apply
            // to the text appended after them.
            previewBox.SelectionStart = previewBox.TextLength;
            previewBox.SelectionLength = 0;
            previewBox.SelectionColor = ink;
            previewBox.SelectionFont = font;
            // Each step indents 16 logical units: step 1 for line names, step 2 for their keys.
            previewBox.SelectionIndent = this.LogicalToDeviceUnits(step * 16);
            previewBox.AppendText(text + Environment.NewLine);
        }

        void Section(bool pending, string countKey, Color ink)
        {
            // An empty Message marks a line as pending. A skipped line carries its reason, shown
            // after a dash, for example "Name — reason".
            var lines = plan.Lines.Where(line => (line.Message.Length == 0) == pending).ToList();
            if (lines.Count == 0) return;
            // The blank separator only goes in when text precedes it, so the box never starts with
            // an empty line.
            if (previewBox.TextLength > 0) Append("", ink, previewBox.Font);
            Append(Loc.Format(countKey, lines.Count), pending ? Theme.Link : Theme.Faint, heading);
            foreach (var line in lines)
            {
                Append(line.Name + (line.Message.Length > 0 ? " — " + line.Message : ""), ink, previewBox.Font, 1);
                foreach (var key in line.Keys) Append(key, Theme.Faint, keys, 2);
            }
        }
    }

    bool ValidName
    {
        get
        {
            var name = RecipeName;
            // After trimming, the name must be 1 to nameBox.MaxLength (100) characters long with no
            // control characters.
            return name.Length > 0 && name.Length <= nameBox.MaxLength && !name.Any(char.IsControl);
        }
    }

    void NameChanged(object? sender, EventArgs e)
    {
        // A read-only name means preview mode, where the constructor's enabled state stands. Fork
        // mode also requires at least one ticked entry.
        if (!nameBox.ReadOnly) acceptButton.Enabled = ValidName && (_fork is null || forkTree.Nodes.Cast<TreeNode>().Any(n => n.Checked));
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null) components.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// contentPanel holds both the preview box and the fork tree with its action row, and the
    /// constructors toggle which ones are visible. The buttons flow right to left, so cancel, added
    /// first, sits rightmost.
    /// </summary>
    void InitializeComponent()
    {
        layout = new TableLayoutPanel();
        nameBox = new TextBox();
        hintLabel = new Label();
        previewBox = new RichTextBox();
        contentPanel = new Panel();
        forkTree = new TreeView();
        forkActions = new FlowLayoutPanel();
        markAllButton = new AppButton();
        clearAllButton = new AppButton();
        buttons = new FlowLayoutPanel();
        cancelButton = new AppButton();
        acceptButton = new AppButton();
        layout.SuspendLayout();
        buttons.SuspendLayout();
        SuspendLayout();

        layout.ColumnCount = 1;
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        layout.RowCount = 4;
        layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
        layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        layout.Controls.Add(nameBox, 0, 0);
        layout.Controls.Add(hintLabel, 0, 1);
        layout.Controls.Add(contentPanel, 0, 2);
        layout.Controls.Add(buttons, 0, 3);
        layout.Dock = DockStyle.Fill;
        layout.Name = "layout";
        layout.Location = new Point(20, 20);
        layout.Size = new Size(680, 440);
        layout.TabIndex = 0;

        nameBox.BackColor = SystemColors.Window;
        nameBox.ForeColor = SystemColors.ControlText;
        nameBox.Dock = DockStyle.Top;
        nameBox.Margin = new Padding(0, 0, 0, 12);
        nameBox.MaxLength = 100;
        nameBox.Name = "nameBox";
        nameBox.Size = new Size(680, 25);
        nameBox.TabIndex = 0;
        nameBox.Text = "My Windows";
        nameBox.TextChanged += NameChanged;

        hintLabel.AutoSize = true;
        hintLabel.Dock = DockStyle.Top;
        hintLabel.ForeColor = SystemColors.GrayText;
        hintLabel.Margin = new Padding(0, 0, 0, 12);
        hintLabel.Name = "hintLabel";
        hintLabel.TabIndex = 1;
        hintLabel.Text = "Preview the actions before using this selection.";

        previewBox.BackColor = SystemColors.Window;
        previewBox.ForeColor = SystemColors.ControlText;
        previewBox.BorderStyle = BorderStyle.None;
        previewBox.DetectUrls = false;
        previewBox.Dock = DockStyle.Fill;
        previewBox.Name = "previewBox";
        previewBox.ReadOnly = true;
        previewBox.ScrollBars = RichTextBoxScrollBars.Vertical;
        previewBox.TabIndex = 2;

        contentPanel.Name = "contentPanel";
        contentPanel.Dock = DockStyle.Fill;
        contentPanel.Margin = new Padding(3);
        contentPanel.Controls.Add(previewBox);
        contentPanel.Controls.Add(forkTree);
        contentPanel.Controls.Add(forkActions);
        contentPanel.TabIndex = 2;

        forkTree.Name = "forkTree";
        forkTree.Dock = DockStyle.Fill;
        forkTree.BackColor = SystemColors.Window;
        forkTree.ForeColor = SystemColors.ControlText;
        forkTree.BorderStyle = BorderStyle.None;
        forkTree.CheckBoxes = true;
        forkTree.ShowLines = false;
        forkTree.ShowPlusMinus = false;
        forkTree.ShowRootLines = false;
        forkTree.HideSelection = false;
        forkTree.Visible = false;
        forkTree.TabIndex = 0;
        forkTree.AfterCheck += ForkChecked;

        forkActions.Name = "forkActions";
        forkActions.Dock = DockStyle.Top;
        forkActions.AutoSize = true;
        forkActions.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        forkActions.WrapContents = false;
        forkActions.Padding = new Padding(0, 0, 0, 8);
        forkActions.Visible = false;
        forkActions.TabIndex = 1;
        forkActions.Controls.Add(markAllButton);
        forkActions.Controls.Add(clearAllButton);

        markAllButton.Name = "markAllButton";
        markAllButton.AutoSize = true;
        markAllButton.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        markAllButton.Font = new Font("Segoe UI", 9f);
        markAllButton.Padding = new Padding(6, 0, 6, 0);
        markAllButton.Margin = new Padding(0, 0, 6, 0);
        markAllButton.MinimumSize = new Size(0, 26);
        markAllButton.TabIndex = 0;
        markAllButton.Text = "Select all";
        markAllButton.Click += MarkAllClicked;

        clearAllButton.Name = "clearAllButton";
        clearAllButton.AutoSize = true;
        clearAllButton.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        clearAllButton.Font = new Font("Segoe UI", 9f);
        clearAllButton.Padding = new Padding(6, 0, 6, 0);
        clearAllButton.Margin = new Padding(0);
        clearAllButton.MinimumSize = new Size(0, 26);
        clearAllButton.TabIndex = 1;
        clearAllButton.Text = "Deselect all";
        clearAllButton.Click += ClearAllClicked;

        buttons.AutoSize = true;
        buttons.Dock = DockStyle.Fill;
        buttons.FlowDirection = FlowDirection.RightToLeft;
        buttons.Margin = new Padding(0, 12, 0, 0);
        buttons.Name = "buttons";
        buttons.TabIndex = 3;
        buttons.Controls.Add(cancelButton);
        buttons.Controls.Add(acceptButton);

        cancelButton.AutoSize = true;
        cancelButton.DialogResult = DialogResult.Cancel;
        cancelButton.Name = "cancelButton";
        cancelButton.TabIndex = 1;
        cancelButton.Text = "Cancel";

        acceptButton.AutoSize = true;
        acceptButton.DialogResult = DialogResult.OK;
        acceptButton.Filled = true;
        acceptButton.Name = "acceptButton";
        acceptButton.TabIndex = 0;
        acceptButton.Text = "Use selection";

        AcceptButton = acceptButton;
        CancelButton = cancelButton;
        AutoScaleDimensions = new SizeF(96f, 96f);
        AutoScaleMode = AutoScaleMode.Dpi;
        BackColor = SystemColors.Control;
        ForeColor = SystemColors.ControlText;
        Font = new Font("Segoe UI", 10f);
        ClientSize = new Size(720, 480);
        MinimumSize = new Size(560, 380);
        Padding = new Padding(20);
        StartPosition = FormStartPosition.CenterParent;
        ShowInTaskbar = false;
        ShowIcon = false;
        MinimizeBox = false;
        MaximizeBox = false;
        Name = "RecipeDialog";
        Text = "Preview recipe";
        Controls.Add(layout);
        layout.ResumeLayout(false);
        layout.PerformLayout();
        buttons.ResumeLayout(false);
        buttons.PerformLayout();
        ResumeLayout(false);
    }
}
