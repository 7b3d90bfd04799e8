/*
 * Shows the summary of one run from a Report: settings applied and restored, apps removed,
 * failures, and the restarts needed. It also shows a link that restarts Explorer, but only when
 * Explorer is among the restarts. All text is built in RefreshLanguage, so a language change
 * redraws it. The parameterless constructor keeps the designer defaults because it has no report.
 */
namespace Bloatynosy;

class ReportView : UserControl, ITranslated
{
    private Report? _report;
    private System.ComponentModel.IContainer? components;
    private Label titleLabel = null!, countLabel = null!, restartLabel = null!;
    private RichTextBox failedLabel = null!;
    private LinkLabel restartExplorerLink = null!;

    public ReportView()
    {
        InitializeComponent();
    }

    public ReportView(Report report) : this()
    {
        _report = report;
        RefreshLanguage();
    }

    public void RefreshLanguage()
    {
        Report? report = _report;
        if (report is null)
            return;
        titleLabel.Text = Loc.Get("Report_Title");
        // The started count is added only when it is above zero.
        countLabel.Text = Loc.Format("Report_Count", report.Fixed, report.Reset, report.Removed)
            + (report.Started > 0 ? " " + Loc.Format("Report_Started", report.Started) : "");
        // With failures, the header is the admin message when NeedsAdmin is set, followed by a
        // blank line and one failure per line.
        failedLabel.Text = report.Failed.Count == 0 ? Loc.Get("Report_Clean") : Loc.Get(report.NeedsAdmin ? "Report_Admin" : "Report_Failed") + Environment.NewLine + Environment.NewLine + string.Join(Environment.NewLine, report.Failed);
        // "system" and "explorer" are matched ignoring case and translated; any other entry is
        // shown as written, so ["Explorer", "driver"] gives the localized Explorer name, then
        // "driver".
        restartLabel.Text = report.Restart.Count == 0 ? "" : Loc.Format("Report_Restart", string.Join(", ", report.Restart.Select(item =>
            item.Equals("system", StringComparison.OrdinalIgnoreCase) ? Loc.Get("Restart_System")
            : item.Equals("explorer", StringComparison.OrdinalIgnoreCase) ? Loc.Get("Restart_Explorer")
            : item)));
        restartExplorerLink.Text = Loc.Get("Report_RestartExplorerNow");
        restartExplorerLink.Visible = report.Restart.Any(item => item.Equals("explorer", StringComparison.OrdinalIgnoreCase));
    }

    private void RestartExplorerClicked(object? sender, LinkLabelLinkClickedEventArgs e)
    {
        // Disabled first so the restart is triggered only once from this view.
        restartExplorerLink.Enabled = false;
        WindowsActions.RestartExplorer();
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
            components.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        titleLabel = new Label();
        countLabel = new Label();
        failedLabel = new RichTextBox();
        failedLabel.DetectUrls = false;
        failedLabel.Multiline = true;
        failedLabel.ReadOnly = true;
        failedLabel.BorderStyle = BorderStyle.None;
        failedLabel.BackColor = SystemColors.Window;
        failedLabel.ScrollBars = RichTextBoxScrollBars.Vertical;
        restartLabel = new Label();
        restartExplorerLink = new LinkLabel();
        SuspendLayout();
        titleLabel.Dock = DockStyle.Top;
        titleLabel.Font = new Font("Segoe UI Variable Display Semib", 15f);
        titleLabel.ForeColor = SystemColors.ControlText;
        titleLabel.Location = new Point(0, 0);
        titleLabel.Name = "titleLabel";
        titleLabel.Size = new Size(784, 40);
        titleLabel.TabIndex = 0;
        titleLabel.Text = "Change results";
        countLabel.Dock = DockStyle.Top;
        countLabel.Font = new Font("Segoe UI Variable Text Semiligh", 10f);
        countLabel.ForeColor = SystemColors.GrayText;
        countLabel.Location = new Point(0, 46);
        countLabel.Name = "countLabel";
        countLabel.Padding = new Padding(0, 8, 0, 0);
        countLabel.Size = new Size(784, 56);
        countLabel.TabIndex = 1;
        countLabel.Text = "0 settings applied · 0 restored\r\n0 apps uninstalled";
        failedLabel.Dock = DockStyle.Fill;
        failedLabel.Font = new Font("Segoe UI Variable Text Semiligh", 10f);
        failedLabel.ForeColor = SystemColors.GrayText;
        failedLabel.Location = new Point(0, 86);
        failedLabel.Name = "failedLabel";
        failedLabel.Padding = new Padding(0, 10, 0, 0);
        failedLabel.Size = new Size(784, 312);
        failedLabel.TabIndex = 2;
        failedLabel.Text = "All selected changes were completed successfully.";
        restartLabel.Dock = DockStyle.Bottom;
        restartLabel.Font = new Font("Segoe UI Variable Text Semiligh", 10f);
        restartLabel.ForeColor = SystemColors.GrayText;
        restartLabel.Location = new Point(0, 398);
        restartLabel.Name = "restartLabel";
        restartLabel.Size = new Size(784, 34);
        restartLabel.TabIndex = 3;
        restartLabel.Text = "Restart required when indicated.";
        restartExplorerLink.Cursor = Cursors.Hand;
        restartExplorerLink.Dock = DockStyle.Bottom;
        restartExplorerLink.Font = new Font("Segoe UI Variable Text Semiligh", 10f);
        restartExplorerLink.LinkBehavior = LinkBehavior.HoverUnderline;
        restartExplorerLink.LinkColor = Theme.Link;
        restartExplorerLink.Location = new Point(0, 432);
        restartExplorerLink.ActiveLinkColor = Theme.Link;
        restartExplorerLink.VisitedLinkColor = Theme.Link;
        restartExplorerLink.Name = "restartExplorerLink";
        restartExplorerLink.Size = new Size(784, 22);
        restartExplorerLink.TabIndex = 5;
        restartExplorerLink.TabStop = true;
        restartExplorerLink.Text = "Restart Windows Explorer now";
        restartExplorerLink.Visible = false;
        restartExplorerLink.LinkClicked += RestartExplorerClicked;
        AutoScaleDimensions = new SizeF(96f, 96f);
        AutoScaleMode = AutoScaleMode.Dpi;
        BackColor = SystemColors.Window;
        ForeColor = SystemColors.ControlText;
        Controls.Add(failedLabel);
        Controls.Add(restartLabel);
        Controls.Add(restartExplorerLink);
        Controls.Add(countLabel);
        Controls.Add(titleLabel);
        Name = "ReportView";
        Padding = new Padding(28, 20, 0, 22);
        Size = new Size(784, 432);
        ResumeLayout(false);
    }
}
