/*
 * Builds a scrollable About page as a centred, single-column stack of labels and links, then fills
 * its texts from the localisation lookup. The constructor builds the controls, stores each link's
 * target in its Tag, hooks repaints for the support card and calls RefreshLanguage once.
 * RefreshLanguage can run again later to change the texts without rebuilding the controls. All
 * links share one click handler that opens the Tag through the shell, and the support card's
 * border comes from its Paint handler.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace Bloatynosy;

/// <summary>
/// The About page: app name and version, project links, a support card,
/// build credits and system info. Follows the language at runtime.
/// </summary>
class AboutView : UserControl, ITranslated
{
    private IContainer components = null!;
    private Panel layout = null!;
    private TableLayoutPanel stack = null!;
    private Label titleLabel = null!;
    private Label aboutLabel = null!;
    private LinkLabel authorLink = null!;
    private Label linksLabel = null!;
    private LinkLabel repoLink = null!;
    private LinkLabel issuesLink = null!;
    private LinkLabel releasesLink = null!;
    private Panel supportCard = null!;
    private Label supportTitle = null!;
    private Label supportText = null!;
    private LinkLabel donateLink = null!;
    private Label builtLabel = null!;
    private Label techLabel = null!;
    private Label osLabel = null!;

    public AboutView()
    {
        InitializeComponent();

        // LinkClicked reads the target from Tag, so a link without a string Tag does nothing when
        // clicked.
        repoLink.Tag = "https://repo.example/Bloatynosy";
        issuesLink.Tag = "https://repo.example/Bloatynosy/issues";
        releasesLink.Tag = "https://repo.example/Bloatynosy/releases";
        donateLink.Tag = "https://www.paypal.com/donate?hosted_button_id=YOUR_BUTTON_ID";
        authorLink.Tag = "https://author.example";

        // The warning border is painted in code rather than via BorderStyle: a
        // WinForms border can't take a partly transparent colour (it draws as
        // solid white over the dark background). Repaint when the card moves or
        // resizes so the border always surrounds it.
        supportCard.Resize += (_, _) => supportCard.Invalidate();
        supportCard.LocationChanged += (_, _) => supportCard.Invalidate();

        // Replaces the designer's texts with localised ones; techLabel is not touched there and
        // keeps its designer text.
        RefreshLanguage();
    }

    public void RefreshLanguage()
    {
        // The title comes from AppInfo and is the same in every language.
        titleLabel.Text = $"{AppInfo.Name} v{AppInfo.Version}";
        aboutLabel.Text = Loc.Get("About_Description");
        linksLabel.Text = Loc.Get("About_Links");
        builtLabel.Text = Loc.Get("About_BuiltWith");

        repoLink.Text = Loc.Get("Settings_Repo");
        issuesLink.Text = Loc.Get("Settings_Issues");
        releasesLink.Text = Loc.Get("Settings_Releases");

        supportTitle.Text = Loc.Get("About_Support");
        supportText.Text = Loc.Get("About_SupportText");
        donateLink.Text = Loc.Get("Settings_Donate");

        osLabel.Text = AppInfo.Windows;
    }

    /// <summary>Warning-coloured border around the support card, drawn over its edges.</summary>
    private void PaintSupport(object? sender, PaintEventArgs e)
    {
        using var pen = new Pen(Theme.Warn);
        // The outline is drawn one pixel inside the size because DrawRectangle extends one pixel
        // past it; a 711-wide card gets its right edge at x=710, inside the visible area.
        e.Graphics.DrawRectangle(pen, 0, 0, supportCard.Width - 1, supportCard.Height - 1);
    }

    private void LinkClicked(object? sender, LinkLabelLinkClickedEventArgs e)
    {
        // Ignores senders that are not LinkLabels or whose Tag is not a string.
        if (sender is not LinkLabel link || link.Tag is not string url) return;
        try
        {
            // UseShellExecute lets the shell open the address in the default handler instead of
            // running it as a program.
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            // Marked visited only after the launch succeeded.
            link.LinkVisited = true;
        }
        catch
        {
            // Any launch failure shows a localised error box owned by this view instead of letting
            // the exception escape.
            MessageBox.Show(this, Loc.Get("Settings_LinkError"), Loc.Get("Settings_App"),
                MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null) components.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Nests the controls as view → layout (fills and scrolls) → stack (eleven auto-height rows).
    /// The support card's children are added in reverse order, since among Dock Top controls the
    /// last added ends up topmost.
    /// </summary>
    private void InitializeComponent()
    {
        this.layout = new Panel();
        this.stack = new TableLayoutPanel();
        this.titleLabel = new Label();
        this.aboutLabel = new Label();
        this.authorLink = new LinkLabel();
        this.linksLabel = new Label();
        this.repoLink = new LinkLabel();
        this.issuesLink = new LinkLabel();
        this.releasesLink = new LinkLabel();
        this.supportCard = new Panel();
        this.donateLink = new LinkLabel();
        this.supportText = new Label();
        this.supportTitle = new Label();
        this.builtLabel = new Label();
        this.techLabel = new Label();
        this.osLabel = new Label();

        this.layout.SuspendLayout();
        this.stack.SuspendLayout();
        this.supportCard.SuspendLayout();
        this.SuspendLayout();

        // layout (the view's full padded area)
        this.layout.AutoScroll = true;
        this.layout.Controls.Add(this.stack);
        this.layout.Dock = DockStyle.Fill;
        this.layout.Location = new System.Drawing.Point(28, 24);
        this.layout.Name = "layout";
        this.layout.Padding = new Padding(0, 0, 28, 0);
        this.layout.Size = new System.Drawing.Size(756, 492);
        this.layout.TabIndex = 0;

        // stack (centred, vertical block)
        this.stack.AutoSize = true;
        this.stack.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        this.stack.ColumnCount = 1;
        this.stack.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
        this.stack.Controls.Add(this.titleLabel, 0, 0);
        this.stack.Controls.Add(this.aboutLabel, 0, 1);
        this.stack.Controls.Add(this.authorLink, 0, 2);
        this.stack.Controls.Add(this.linksLabel, 0, 3);
        this.stack.Controls.Add(this.repoLink, 0, 4);
        this.stack.Controls.Add(this.issuesLink, 0, 5);
        this.stack.Controls.Add(this.releasesLink, 0, 6);
        this.stack.Controls.Add(this.supportCard, 0, 7);
        this.stack.Controls.Add(this.builtLabel, 0, 8);
        this.stack.Controls.Add(this.techLabel, 0, 9);
        this.stack.Controls.Add(this.osLabel, 0, 10);
        this.stack.Dock = DockStyle.Top;
        this.stack.Location = new System.Drawing.Point(0, 0);
        this.stack.Margin = new Padding(0);
        this.stack.Name = "stack";
        // Breathing room above the block so it clears the top edge.
        this.stack.Padding = new Padding(0, 64, 0, 0);
        this.stack.RowCount = 11;
        this.stack.RowStyles.Add(new RowStyle());
        this.stack.RowStyles.Add(new RowStyle());
        this.stack.RowStyles.Add(new RowStyle());
        this.stack.RowStyles.Add(new RowStyle());
        this.stack.RowStyles.Add(new RowStyle());
        this.stack.RowStyles.Add(new RowStyle());
        this.stack.RowStyles.Add(new RowStyle());
        this.stack.RowStyles.Add(new RowStyle());
        this.stack.RowStyles.Add(new RowStyle());
        this.stack.RowStyles.Add(new RowStyle());
        this.stack.RowStyles.Add(new RowStyle());
        this.stack.Size = new System.Drawing.Size(711, 493);
        this.stack.TabIndex = 0;

        // titleLabel (big app name + version)
        this.titleLabel.AutoSize = true;
        this.titleLabel.Dock = DockStyle.Top;
        this.titleLabel.Font = new System.Drawing.Font("Segoe UI Semibold", 20F);
        this.titleLabel.ForeColor = SystemColors.ControlText;
        this.titleLabel.Location = new System.Drawing.Point(0, 0);
        this.titleLabel.Margin = new Padding(0, 0, 0, 4);
        this.titleLabel.Name = "titleLabel";
        this.titleLabel.Size = new System.Drawing.Size(711, 37);
        this.titleLabel.TabIndex = 0;
        this.titleLabel.Text = "Bloatynosy";
        this.titleLabel.TextAlign = ContentAlignment.MiddleCenter;

        // aboutLabel (one-line tagline)
        this.aboutLabel.AutoSize = true;
        this.aboutLabel.Dock = DockStyle.Top;
        this.aboutLabel.Font = new System.Drawing.Font("Segoe UI Semibold", 11F);
        this.aboutLabel.ForeColor = SystemColors.ControlText;
        this.aboutLabel.Location = new System.Drawing.Point(0, 41);
        this.aboutLabel.Margin = new Padding(0, 0, 0, 4);
        this.aboutLabel.Name = "aboutLabel";
        this.aboutLabel.Size = new System.Drawing.Size(711, 20);
        this.aboutLabel.TabIndex = 1;
        this.aboutLabel.Text = "Windows tweaking and debloating";
        this.aboutLabel.TextAlign = ContentAlignment.MiddleCenter;

        // authorLink (byline, right under the tagline)
        this.authorLink.ActiveLinkColor = Theme.Link;
        this.authorLink.AutoSize = true;
        this.authorLink.Cursor = Cursors.Hand;
        this.authorLink.Dock = DockStyle.Top;
        this.authorLink.Font = new System.Drawing.Font("Segoe UI", 10F);
        this.authorLink.ForeColor = SystemColors.ControlText;
        this.authorLink.LinkBehavior = LinkBehavior.HoverUnderline;
        this.authorLink.LinkColor = Theme.Link;
        this.authorLink.Location = new System.Drawing.Point(0, 65);
        this.authorLink.Margin = new Padding(0);
        this.authorLink.Name = "authorLink";
        this.authorLink.Size = new System.Drawing.Size(711, 19);
        this.authorLink.TabIndex = 2;
        this.authorLink.TabStop = true;
        this.authorLink.Text = "By Alex Example";
        this.authorLink.TextAlign = ContentAlignment.MiddleCenter;
        this.authorLink.VisitedLinkColor = Theme.Link;
        this.authorLink.LinkClicked += LinkClicked;

        // linksLabel
        this.linksLabel.AutoSize = true;
        this.linksLabel.Dock = DockStyle.Top;
        this.linksLabel.Font = new System.Drawing.Font("Segoe UI Semibold", 20F);
        this.linksLabel.ForeColor = SystemColors.ControlText;
        this.linksLabel.Location = new System.Drawing.Point(0, 110);
        this.linksLabel.Margin = new Padding(0, 26, 0, 4);
        this.linksLabel.Name = "linksLabel";
        this.linksLabel.Size = new System.Drawing.Size(711, 37);
        this.linksLabel.TabIndex = 3;
        this.linksLabel.Text = "Links";
        this.linksLabel.TextAlign = ContentAlignment.MiddleCenter;

        // repoLink
        this.repoLink.ActiveLinkColor = Theme.Link;
        this.repoLink.AutoSize = true;
        this.repoLink.Cursor = Cursors.Hand;
        this.repoLink.Dock = DockStyle.Top;
        this.repoLink.Font = new System.Drawing.Font("Segoe UI", 10F);
        this.repoLink.ForeColor = SystemColors.ControlText;
        this.repoLink.LinkBehavior = LinkBehavior.HoverUnderline;
        this.repoLink.LinkColor = Theme.Link;
        this.repoLink.Location = new System.Drawing.Point(0, 153);
        this.repoLink.Margin = new Padding(0, 2, 0, 2);
        this.repoLink.Name = "repoLink";
        this.repoLink.Size = new System.Drawing.Size(711, 19);
        this.repoLink.TabIndex = 4;
        this.repoLink.TabStop = true;
        this.repoLink.Text = "Source code on GitHub";
        this.repoLink.TextAlign = ContentAlignment.MiddleCenter;
        this.repoLink.VisitedLinkColor = Theme.Link;
        this.repoLink.LinkClicked += LinkClicked;

        // issuesLink
        this.issuesLink.ActiveLinkColor = Theme.Link;
        this.issuesLink.AutoSize = true;
        this.issuesLink.Cursor = Cursors.Hand;
        this.issuesLink.Dock = DockStyle.Top;
        this.issuesLink.Font = new System.Drawing.Font("Segoe UI", 10F);
        this.issuesLink.ForeColor = SystemColors.ControlText;
        this.issuesLink.LinkBehavior = LinkBehavior.HoverUnderline;
        this.issuesLink.LinkColor = Theme.Link;
        this.issuesLink.Location = new System.Drawing.Point(0, 176);
        this.issuesLink.Margin = new Padding(0, 2, 0, 2);
        this.issuesLink.Name = "issuesLink";
        this.issuesLink.Size = new System.Drawing.Size(711, 19);
        this.issuesLink.TabIndex = 5;
        this.issuesLink.TabStop = true;
        this.issuesLink.Text = "Send feedback or report an issue";
        this.issuesLink.TextAlign = ContentAlignment.MiddleCenter;
        this.issuesLink.VisitedLinkColor = Theme.Link;
        this.issuesLink.LinkClicked += LinkClicked;

        // releasesLink
        this.releasesLink.ActiveLinkColor = Theme.Link;
        this.releasesLink.AutoSize = true;
        this.releasesLink.Cursor = Cursors.Hand;
        this.releasesLink.Dock = DockStyle.Top;
        this.releasesLink.Font = new System.Drawing.Font("Segoe UI", 10F);
        this.releasesLink.ForeColor = SystemColors.ControlText;
        this.releasesLink.LinkBehavior = LinkBehavior.HoverUnderline;
        this.releasesLink.LinkColor = Theme.Link;
        this.releasesLink.Location = new System.Drawing.Point(0, 199);
        this.releasesLink.Margin = new Padding(0, 2, 0, 2);
        this.releasesLink.Name = "releasesLink";
        this.releasesLink.Size = new System.Drawing.Size(711, 19);
        this.releasesLink.TabIndex = 6;
        this.releasesLink.TabStop = true;
        this.releasesLink.Text = "Versions and updates";
        this.releasesLink.TextAlign = ContentAlignment.MiddleCenter;
        this.releasesLink.VisitedLinkColor = Theme.Link;
        this.releasesLink.LinkClicked += LinkClicked;

        // supportCard (warning-bordered)
        this.supportCard.AutoSize = true;
        this.supportCard.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        this.supportCard.BackColor = SystemColors.Window;
        this.supportCard.Controls.Add(this.donateLink);
        this.supportCard.Controls.Add(this.supportText);
        this.supportCard.Controls.Add(this.supportTitle);
        this.supportCard.Dock = DockStyle.Top;
        this.supportCard.Location = new System.Drawing.Point(0, 240);
        this.supportCard.Margin = new Padding(0, 20, 0, 4);
        this.supportCard.Name = "supportCard";
        this.supportCard.Padding = new Padding(18, 14, 18, 15);
        this.supportCard.Size = new System.Drawing.Size(711, 103);
        this.supportCard.TabIndex = 7;
        // The edges are painted (warning colour) via the Paint handler.
        this.supportCard.Paint += PaintSupport;

        // donateLink
        this.donateLink.ActiveLinkColor = Theme.Link;
        this.donateLink.Cursor = Cursors.Hand;
        this.donateLink.Dock = DockStyle.Top;
        this.donateLink.Font = new System.Drawing.Font("Segoe UI", 10F);
        this.donateLink.ForeColor = SystemColors.ControlText;
        this.donateLink.LinkBehavior = LinkBehavior.HoverUnderline;
        this.donateLink.LinkColor = Theme.Link;
        this.donateLink.Location = new System.Drawing.Point(18, 68);
        this.donateLink.Margin = new Padding(0);
        this.donateLink.Name = "donateLink";
        this.donateLink.Size = new System.Drawing.Size(675, 20);
        this.donateLink.TabIndex = 7;
        this.donateLink.TabStop = true;
        this.donateLink.Text = "Support this project";
        this.donateLink.TextAlign = ContentAlignment.MiddleCenter;
        this.donateLink.VisitedLinkColor = Theme.Link;
        this.donateLink.LinkClicked += LinkClicked;

        // supportText
        this.supportText.AutoEllipsis = true;
        this.supportText.Dock = DockStyle.Top;
        this.supportText.Font = new System.Drawing.Font("Segoe UI", 9.75F);
        this.supportText.ForeColor = SystemColors.GrayText;
        this.supportText.Location = new System.Drawing.Point(18, 40);
        this.supportText.Name = "supportText";
        this.supportText.Padding = new Padding(0, 0, 0, 10);
        this.supportText.Size = new System.Drawing.Size(675, 28);
        this.supportText.TabIndex = 1;
        this.supportText.Text = "Bloatynosy is free and stays free.";
        this.supportText.TextAlign = ContentAlignment.MiddleCenter;

        // supportTitle
        this.supportTitle.Dock = DockStyle.Top;
        this.supportTitle.Font = new System.Drawing.Font("Segoe UI Semibold", 11F);
        this.supportTitle.ForeColor = Theme.Warn;
        this.supportTitle.Location = new System.Drawing.Point(18, 14);
        this.supportTitle.Name = "supportTitle";
        this.supportTitle.Padding = new Padding(0, 0, 0, 6);
        this.supportTitle.Size = new System.Drawing.Size(675, 26);
        this.supportTitle.TabIndex = 0;
        this.supportTitle.Text = "Support Bloatynosy";
        this.supportTitle.TextAlign = ContentAlignment.MiddleCenter;

        // builtLabel
        this.builtLabel.AutoSize = true;
        this.builtLabel.Dock = DockStyle.Top;
        this.builtLabel.Font = new System.Drawing.Font("Segoe UI Semibold", 20F);
        this.builtLabel.ForeColor = SystemColors.ControlText;
        this.builtLabel.Location = new System.Drawing.Point(0, 373);
        this.builtLabel.Margin = new Padding(0, 26, 0, 4);
        this.builtLabel.Name = "builtLabel";
        this.builtLabel.Size = new System.Drawing.Size(711, 37);
        this.builtLabel.TabIndex = 8;
        this.builtLabel.Text = "Built with";
        this.builtLabel.TextAlign = ContentAlignment.MiddleCenter;

        // techLabel (libraries the app is built on)
        this.techLabel.AutoSize = true;
        this.techLabel.Dock = DockStyle.Top;
        this.techLabel.Font = new System.Drawing.Font("Segoe UI", 10F);
        this.techLabel.ForeColor = SystemColors.ControlText;
        this.techLabel.Location = new System.Drawing.Point(0, 416);
        this.techLabel.Margin = new Padding(0, 2, 0, 2);
        this.techLabel.Name = "techLabel";
        this.techLabel.Size = new System.Drawing.Size(711, 38);
        this.techLabel.TabIndex = 9;
        this.techLabel.Text = "WinForms · .NET 11\r\nNewtonsoft.Json";
        this.techLabel.TextAlign = ContentAlignment.MiddleCenter;

        // osLabel
        this.osLabel.AutoSize = true;
        this.osLabel.Dock = DockStyle.Top;
        this.osLabel.Font = new System.Drawing.Font("Segoe UI", 9F);
        this.osLabel.ForeColor = SystemColors.GrayText;
        this.osLabel.Location = new System.Drawing.Point(0, 478);
        this.osLabel.Margin = new Padding(0, 22, 0, 0);
        this.osLabel.Name = "osLabel";
        this.osLabel.Size = new System.Drawing.Size(711, 15);
        this.osLabel.TabIndex = 10;
        this.osLabel.Text = "Windows";
        this.osLabel.TextAlign = ContentAlignment.MiddleCenter;

        // AboutView (this control)
        this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
        this.AutoScaleMode = AutoScaleMode.Dpi;
        this.BackColor = SystemColors.Control;
        this.Controls.Add(this.layout);
        this.ForeColor = SystemColors.ControlText;
        this.Name = "AboutView";
        this.Padding = new Padding(28, 24, 0, 24);
        this.Size = new System.Drawing.Size(784, 540);

        this.layout.ResumeLayout(false);
        this.layout.PerformLayout();
        this.stack.ResumeLayout(false);
        this.stack.PerformLayout();
        this.supportCard.ResumeLayout(false);
        this.ResumeLayout(false);
    }
}
