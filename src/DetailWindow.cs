/*
 * Shows one entry's details and, on request, an explanation from Explainer, with a marquee bar
 * while waiting. The request in flight is tracked in _cancel, so a new entry, a new request or
 * closing the form cancels it. Only the newest request may write its answer.
 */
namespace Bloatynosy;

internal class DetailWindow : Form
{
	private object? _item;
	/// <summary>
	/// Null when no request is running.
	/// </summary>
	private CancellationTokenSource? _cancel;
	private Panel content;
	private Label titleLabel;
	private Panel detailPanel;
	private RichTextBox detailBox;
	private Panel answerPanel;
	private RichTextBox answerBox;
	private Panel footer;
	private Panel footerLine;
	private TableLayoutPanel buttons;
	private ProgressBar workBar;
	private AppButton explainButton;
	private AppButton closeButton;

	public DetailWindow()
	{
		InitializeComponent();
		Text = Loc.Get("Result_Details");
		detailBox.AccessibleName = Loc.Get("Result_Details");
		answerBox.AccessibleName = Loc.Get("Explain_Action");
		explainButton.Text = Loc.Get("Explain_Action");
		closeButton.Text = Loc.Get("Explain_Close");
		// The panel grows with its text but is capped at half the content area. Example: 60 px of
		// text plus 28 px padding gives 88, below the cap of 201 when the content area is 403
		// high.
		detailBox.ContentsResized += (_, size) =>
			detailPanel.Height = Math.Min(size.NewRectangle.Height + detailPanel.Padding.Vertical, content.Height / 2);
	}

	public void ShowEntry(object? item, string detail)
	{
		// The cancelled request sees this after its await and returns without overwriting the new
		// entry.
		_cancel?.Cancel();
		_item = item;
		titleLabel.Text = item == null ? Loc.Get("Result_Hint") : Explainer.Title(item);
		detailBox.Text = detail;
		answerBox.Text = Loc.Get("Explain_Hint");
		workBar.Visible = false;
		explainButton.Enabled = Explainer.CanExplain(item);
	}

	public void Ask() => Explain(this, EventArgs.Empty);

	private async void Explain(object? sender, EventArgs e)
	{
		var item = _item;
		if (item == null || !Explainer.CanExplain(item)) return;
		var cancel = new CancellationTokenSource();
		_cancel?.Cancel();
		_cancel = cancel;
		answerBox.Text = Loc.Format("Explain_Loading", AppSettings.Current.AiProvider);
		workBar.Visible = true;
		explainButton.Enabled = false;
		try
		{
			var answer = await Explainer.ExplainAsync(item, cancel.Token);
			// The state was already reset by whatever cancelled this request.
			if (IsDisposed || cancel.IsCancellationRequested) return;
			answerBox.Text = answer;
			workBar.Visible = false;
			explainButton.Enabled = true;
		}
		finally
		{
			// A newer request may have replaced _cancel, and it must stay reachable for
			// cancelling.
			if (ReferenceEquals(_cancel, cancel)) _cancel = null;
			cancel.Dispose();
		}
	}

	private void CloseClicked(object? sender, EventArgs e) => Close();

	protected override void OnFormClosing(FormClosingEventArgs e)
	{
		_cancel?.Cancel();
		base.OnFormClosing(e);
	}

	private void InitializeComponent()
	{
		content = new Panel();
		answerPanel = new Panel();
		answerBox = new RichTextBox();
		detailPanel = new Panel();
		detailBox = new RichTextBox();
		titleLabel = new Label();
		footer = new Panel();
		buttons = new TableLayoutPanel();
		workBar = new ProgressBar();
		explainButton = new AppButton();
		closeButton = new AppButton();
		footerLine = new Panel();
		content.SuspendLayout();
		answerPanel.SuspendLayout();
		detailPanel.SuspendLayout();
		footer.SuspendLayout();
		buttons.SuspendLayout();
		SuspendLayout();
		// content
		content.BackColor = SystemColors.Window;
		content.Controls.Add(answerPanel);
		content.Controls.Add(detailPanel);
		content.Controls.Add(titleLabel);
		content.Dock = DockStyle.Fill;
		content.Location = new Point(0, 0);
		content.Name = "content";
		content.Padding = new Padding(0, 26, 0, 14);
		content.Size = new Size(560, 403);
		content.TabIndex = 0;
		// answerPanel
		answerPanel.BackColor = SystemColors.Window;
		answerPanel.Controls.Add(answerBox);
		answerPanel.Dock = DockStyle.Fill;
		answerPanel.Location = new Point(0, 190);
		answerPanel.Name = "answerPanel";
		answerPanel.Padding = new Padding(28, 16, 28, 0);
		answerPanel.Size = new Size(560, 199);
		answerPanel.TabIndex = 2;
		// answerBox
		answerBox.BackColor = SystemColors.Window;
		answerBox.BorderStyle = BorderStyle.None;
		answerBox.DetectUrls = false;
		answerBox.Dock = DockStyle.Fill;
		answerBox.Font = new Font("Segoe UI Variable Text Semiligh", 10.5f);
		answerBox.ForeColor = SystemColors.GrayText;
		answerBox.Location = new Point(28, 16);
		answerBox.Name = "answerBox";
		answerBox.ReadOnly = true;
		answerBox.ScrollBars = RichTextBoxScrollBars.Vertical;
		answerBox.Size = new Size(504, 183);
		answerBox.TabIndex = 0;
		answerBox.Text = "An explanation will appear here.";
		// detailPanel
		detailPanel.BackColor = SystemColors.Control;
		detailPanel.Controls.Add(detailBox);
		detailPanel.Dock = DockStyle.Top;
		detailPanel.Location = new Point(0, 70);
		detailPanel.Name = "detailPanel";
		detailPanel.Padding = new Padding(28, 14, 28, 14);
		detailPanel.Size = new Size(560, 120);
		detailPanel.TabIndex = 1;
		// detailBox
		detailBox.BackColor = SystemColors.Control;
		detailBox.BorderStyle = BorderStyle.None;
		detailBox.DetectUrls = false;
		detailBox.Dock = DockStyle.Fill;
		detailBox.Font = new Font("Segoe UI Variable Text Semiligh", 10f);
		detailBox.ForeColor = SystemColors.GrayText;
		detailBox.Location = new Point(28, 14);
		detailBox.Name = "detailBox";
		detailBox.ReadOnly = true;
		detailBox.ScrollBars = RichTextBoxScrollBars.Vertical;
		detailBox.Size = new Size(504, 92);
		detailBox.TabIndex = 0;
		detailBox.TabStop = false;
		detailBox.Text = "Select an entry to see its details.";
		// titleLabel
		titleLabel.Dock = DockStyle.Top;
		titleLabel.Font = new Font("Segoe UI Variable Display Semib", 15f);
		titleLabel.ForeColor = SystemColors.ControlText;
		titleLabel.Location = new Point(0, 26);
		titleLabel.Name = "titleLabel";
		titleLabel.Padding = new Padding(28, 0, 28, 0);
		titleLabel.Size = new Size(560, 44);
		titleLabel.TabIndex = 0;
		titleLabel.Text = "Selected entry";
		// footer
		footer.BackColor = SystemColors.Control;
		footer.Controls.Add(buttons);
		footer.Controls.Add(footerLine);
		footer.Dock = DockStyle.Bottom;
		footer.Location = new Point(0, 403);
		footer.Name = "footer";
		footer.Size = new Size(560, 57);
		footer.TabIndex = 1;
		// buttons
		buttons.ColumnCount = 3;
		buttons.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
		buttons.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 160f));
		buttons.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 130f));
		buttons.Controls.Add(workBar, 0, 0);
		buttons.Controls.Add(explainButton, 1, 0);
		buttons.Controls.Add(closeButton, 2, 0);
		buttons.Dock = DockStyle.Fill;
		buttons.Location = new Point(0, 1);
		buttons.Name = "buttons";
		buttons.Padding = new Padding(28, 0, 28, 0);
		buttons.RowCount = 1;
		buttons.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
		buttons.Size = new Size(560, 56);
		buttons.TabIndex = 0;
		// workBar
		workBar.Anchor = AnchorStyles.Left | AnchorStyles.Right;
		workBar.BackColor = SystemColors.ControlLight;
		workBar.Style = ProgressBarStyle.Marquee;
		workBar.Location = new Point(31, 25);
		workBar.Maximum = 1;
		workBar.Name = "workBar";
		workBar.Size = new Size(208, 6);
		workBar.TabIndex = 0;
		workBar.Value = 0;
		workBar.Visible = false;
		// explainButton
		explainButton.AccessibleRole = AccessibleRole.PushButton;
		explainButton.Dock = DockStyle.Fill;
		explainButton.Filled = true;
		explainButton.Font = new Font("Segoe UI Variable Text", 10f);
		explainButton.Location = new Point(245, 11);
		explainButton.Margin = new Padding(3, 11, 3, 11);
		explainButton.MinimumSize = new Size(0, 34);
		explainButton.Name = "explainButton";
		explainButton.Size = new Size(154, 34);
		explainButton.TabIndex = 1;
		explainButton.Text = "Explain with AI";
		explainButton.UseVisualStyleBackColor = false;
		explainButton.Click += Explain;
		// closeButton
		closeButton.AccessibleRole = AccessibleRole.PushButton;
		closeButton.BackColor = SystemColors.Control;
		closeButton.Dock = DockStyle.Fill;
		closeButton.Font = new Font("Segoe UI Variable Text", 10f);
		closeButton.ForeColor = SystemColors.ControlText;
		closeButton.Location = new Point(405, 11);
		closeButton.Margin = new Padding(3, 11, 0, 11);
		closeButton.MinimumSize = new Size(0, 34);
		closeButton.Name = "closeButton";
		closeButton.Size = new Size(127, 34);
		closeButton.TabIndex = 2;
		closeButton.Text = "Close";
		closeButton.UseVisualStyleBackColor = false;
		closeButton.Click += CloseClicked;
		// footerLine
		footerLine.BackColor = SystemColors.ControlDark;
		footerLine.Dock = DockStyle.Top;
		footerLine.Location = new Point(0, 0);
		footerLine.Name = "footerLine";
		footerLine.Size = new Size(560, 1);
		footerLine.TabIndex = 1;
		// DetailWindow
		AutoScaleDimensions = new SizeF(96f, 96f);
		AutoScaleMode = AutoScaleMode.Dpi;
		BackColor = SystemColors.Window;
		ClientSize = new Size(560, 460);
		Controls.Add(content);
		Controls.Add(footer);
		Font = new Font("Segoe UI Variable Text", 10f);
		ForeColor = SystemColors.ControlText;
		MaximizeBox = false;
		MinimizeBox = false;
		MinimumSize = new Size(500, 400);
		Name = "DetailWindow";
		ShowIcon = false;
		ShowInTaskbar = false;
		StartPosition = FormStartPosition.CenterScreen;
		Text = "Details";
		content.ResumeLayout(false);
		answerPanel.ResumeLayout(false);
		detailPanel.ResumeLayout(false);
		footer.ResumeLayout(false);
		buttons.ResumeLayout(false);
		ResumeLayout(false);
	}
}
