/*
 * Shows a modal confirmation that lists the names of the apps passed in and reports the user's
 * choice through DialogResult. Uninstall returns OK, while Cancel or Escape returns Cancel. The
 * constructor swaps the designer text and sample list items for localized text and the real names.
 */
namespace Bloatynosy;

internal class AppRemovalDialog : Form
{
	private System.ComponentModel.IContainer components;
	private Panel card;
	private Label titleLabel;
	private Label descriptionLabel;
	private ListBox packageList;
	private FlowLayoutPanel actionsPanel;
	private AppButton removeButton;
	private AppButton cancelButton;

	public AppRemovalDialog() => InitializeComponent();

	/// <summary>
	/// The same list supplies both the count in the description and the names shown.
	/// </summary>
	public AppRemovalDialog(List<InstalledApp> apps)
		: this()
	{
		Text = titleLabel.Text = Loc.Get("Apps_ConfirmTitle");
		descriptionLabel.Text = Loc.Format("Apps_ConfirmText", apps.Count);
		packageList.Items.Clear();
		packageList.Items.AddRange(apps.Select(app => app.Name).ToArray());
		packageList.AccessibleName = Loc.Get("Apps_ConfirmTitle");
		cancelButton.Text = Loc.Get("Apps_Cancel");
		removeButton.Text = Loc.Get("Apps_Uninstall");
		// Cancel gets focus once the form is shown, so Uninstall is not the control focused at
		// start.
		Shown += (_, _) => cancelButton.Focus();
	}

	private void CancelClicked(object sender, EventArgs e)
	{
		DialogResult = DialogResult.Cancel;
		Close();
	}

	private void RemoveClicked(object sender, EventArgs e)
	{
		DialogResult = DialogResult.OK;
		Close();
	}

	protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
	{
		// No CancelButton is set on the form, so Escape is caught here and treated as Cancel.
		if (keyData == Keys.Escape) { CancelClicked(this, EventArgs.Empty); return true; }
		return base.ProcessCmdKey(ref msg, keyData);
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null) components.Dispose();
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		card = new Panel();
		titleLabel = new Label();
		descriptionLabel = new Label();
		packageList = new ListBox();
		actionsPanel = new FlowLayoutPanel();
		removeButton = new AppButton();
		cancelButton = new AppButton();
		card.SuspendLayout();
		actionsPanel.SuspendLayout();
		SuspendLayout();
		// card
		card.BackColor = SystemColors.Window;
		card.Controls.Add(packageList);
		card.Controls.Add(actionsPanel);
		card.Controls.Add(descriptionLabel);
		card.Controls.Add(titleLabel);
		card.Dock = DockStyle.Fill;
		card.Location = new Point(18, 18);
		card.Name = "card";
		card.Padding = new Padding(30, 26, 30, 24);
		card.Size = new Size(524, 384);
		card.TabIndex = 0;
		// titleLabel
		titleLabel.BackColor = SystemColors.Window;
		titleLabel.Dock = DockStyle.Top;
		titleLabel.Font = new Font("Segoe UI Variable Display Semib", 15f);
		titleLabel.ForeColor = SystemColors.ControlText;
		titleLabel.Location = new Point(30, 26);
		titleLabel.Name = "titleLabel";
		titleLabel.Size = new Size(464, 44);
		titleLabel.TabIndex = 0;
		titleLabel.Text = "Uninstall selected apps";
		// descriptionLabel
		descriptionLabel.BackColor = SystemColors.Window;
		descriptionLabel.Dock = DockStyle.Top;
		descriptionLabel.Font = new Font("Segoe UI Variable Text Semiligh", 10f);
		descriptionLabel.ForeColor = SystemColors.GrayText;
		descriptionLabel.Location = new Point(30, 70);
		descriptionLabel.Name = "descriptionLabel";
		descriptionLabel.Size = new Size(464, 104);
		descriptionLabel.TabIndex = 1;
		descriptionLabel.Text = "Selected apps will be uninstalled for this account. Local app data may be lost. Continue?";
		// packageList
		packageList.BackColor = SystemColors.Window;
		packageList.BorderStyle = BorderStyle.FixedSingle;
		packageList.Dock = DockStyle.Fill;
		packageList.Font = new Font("Segoe UI Variable Text Semiligh", 10f);
		packageList.ForeColor = SystemColors.ControlText;
		packageList.HorizontalScrollbar = true;
		packageList.IntegralHeight = false;
		packageList.Items.AddRange(new object[] { "Microsoft Clipchamp", "Example app" });
		packageList.Location = new Point(30, 174);
		packageList.Name = "packageList";
		packageList.SelectionMode = SelectionMode.None;
		packageList.Size = new Size(464, 124);
		packageList.TabIndex = 2;
		// actionsPanel
		actionsPanel.BackColor = SystemColors.Window;
		actionsPanel.Controls.Add(removeButton);
		actionsPanel.Controls.Add(cancelButton);
		actionsPanel.Dock = DockStyle.Bottom;
		actionsPanel.FlowDirection = FlowDirection.RightToLeft;
		actionsPanel.Location = new Point(30, 298);
		actionsPanel.Name = "actionsPanel";
		actionsPanel.Padding = new Padding(0, 12, 0, 0);
		actionsPanel.Size = new Size(464, 62);
		actionsPanel.TabIndex = 3;
		actionsPanel.WrapContents = false;
		// removeButton
		removeButton.BackColor = SystemColors.Window;
		removeButton.Font = new Font("Segoe UI Variable Text", 10f);
		removeButton.Filled = true;
		removeButton.Location = new Point(304, 12);
		removeButton.Margin = new Padding(8, 0, 0, 0);
		removeButton.Name = "removeButton";
		removeButton.Size = new Size(160, 44);
		removeButton.TabIndex = 1;
		removeButton.Text = "Uninstall apps";
		removeButton.Click += RemoveClicked;
		// cancelButton
		cancelButton.BackColor = SystemColors.Window;
		cancelButton.Font = new Font("Segoe UI Variable Text", 10f);
		cancelButton.Location = new Point(168, 12);
		cancelButton.Margin = new Padding(8, 0, 0, 0);
		cancelButton.Name = "cancelButton";
		cancelButton.Size = new Size(128, 44);
		cancelButton.TabIndex = 0;
		cancelButton.Text = "Cancel";
		cancelButton.Click += CancelClicked;
		// AppRemovalDialog
		AutoScaleDimensions = new SizeF(96f, 96f);
		AutoScaleMode = AutoScaleMode.Dpi;
		BackColor = SystemColors.Window;
		ForeColor = SystemColors.ControlText;
		ClientSize = new Size(560, 420);
		Controls.Add(card);
		Font = new Font("Segoe UI Variable Text", 10f);
		FormBorderStyle = FormBorderStyle.FixedDialog;
		MaximizeBox = false;
		MinimizeBox = false;
		Name = "AppRemovalDialog";
		Padding = new Padding(0);
		ShowIcon = false;
		ShowInTaskbar = false;
		StartPosition = FormStartPosition.CenterParent;
		Text = "Uninstall selected apps";
		card.ResumeLayout(false);
		card.PerformLayout();
		actionsPanel.ResumeLayout(false);
		ResumeLayout(false);
	}
}
