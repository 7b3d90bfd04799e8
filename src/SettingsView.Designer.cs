using System.Drawing;
using System.Windows.Forms;

namespace Bloatynosy;

internal partial class SettingsView
{
    private System.ComponentModel.IContainer? components;
    private Label titleLabel = null!;
    private CheckBox darkMode = null!;
    private Label themeHint = null!;
    private Label generalLabel = null!;
    private Label languageLabel = null!;
    private Panel boxPanel = null!;
    private ComboBox languageBox = null!;
    private LinkLabel dataLink = null!;
    private Label catalogueHeader = null!;
    private Label catalogueLabel = null!;
    private TableLayoutPanel cataloguePanel = null!;
    private Button updateButton = null!;
    private Label catalogueStatus = null!;
    private Label aiHeader = null!;
    private TableLayoutPanel aiPanel = null!;
    private CheckBox aiEnabled = null!;
    private Label aiIntro = null!;
    private Label providerLabel = null!;
    private ComboBox providerBox = null!;
    private Label keyLabel = null!;
    private TextBox keyBox = null!;
    private LinkLabel getKeyLink = null!;
    private Label endpointLabel = null!;
    private TextBox endpointBox = null!;
    private Label modelLabel = null!;
    private TextBox modelBox = null!;
    private Button testButton = null!;
    private Label aiStatusLabel = null!;

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        darkMode = new CheckBox();
        themeHint = new Label();
        titleLabel = new Label();
        generalLabel = new Label();
        languageLabel = new Label();
        boxPanel = new Panel();
        languageBox = new ComboBox();
        aiHeader = new Label();
        aiPanel = new TableLayoutPanel();
        aiEnabled = new CheckBox();
        aiIntro = new Label();
        providerLabel = new Label();
        providerBox = new ComboBox();
        keyLabel = new Label();
        keyBox = new TextBox();
        getKeyLink = new LinkLabel();
        endpointLabel = new Label();
        endpointBox = new TextBox();
        modelLabel = new Label();
        modelBox = new TextBox();
        testButton = new Button();
        testButton.Cursor = Cursors.Hand;
        aiStatusLabel = new Label();
        dataLink = new LinkLabel();
        catalogueHeader = new Label();
        catalogueLabel = new Label();
        cataloguePanel = new TableLayoutPanel();
        updateButton = new Button();
        updateButton.Cursor = Cursors.Hand;
        catalogueStatus = new Label();
        boxPanel.SuspendLayout();
        aiPanel.SuspendLayout();
        cataloguePanel.SuspendLayout();
        SuspendLayout();
        // 
        // titleLabel
        // 
        titleLabel.Dock = DockStyle.Top;
        titleLabel.Font = new Font("Segoe UI Variable Display Semib", 15f);
        titleLabel.ForeColor = SystemColors.ControlText;
        titleLabel.Location = new Point(28, 20);
        titleLabel.Name = "titleLabel";
        titleLabel.Size = new Size(506, 40);
        titleLabel.TabIndex = 0;
        titleLabel.Text = "Settings";
        // 
        // generalLabel
        // 
        generalLabel.Dock = DockStyle.Top;
        generalLabel.Font = new Font("Segoe UI Variable Text Semibold", 10.5f);
        generalLabel.ForeColor = SystemColors.ControlText;
        generalLabel.Location = new Point(28, 60);
        generalLabel.Name = "generalLabel";
        generalLabel.Padding = new Padding(0, 10, 0, 0);
        generalLabel.Size = new Size(506, 38);
        generalLabel.TabIndex = 1;
        generalLabel.Text = "General";
        // 
        // languageLabel
        // 
        languageLabel.Dock = DockStyle.Top;
        languageLabel.Font = new Font("Segoe UI Variable Text Semiligh", 10f);
        languageLabel.ForeColor = SystemColors.GrayText;
        languageLabel.Location = new Point(28, 98);
        languageLabel.Name = "languageLabel";
        languageLabel.Padding = new Padding(0, 2, 0, 10);
        languageLabel.Size = new Size(506, 34);
        languageLabel.TabIndex = 2;
        languageLabel.Text = "Display language";
        // 
        // boxPanel
        // 
        boxPanel.Controls.Add(languageBox);
        boxPanel.Dock = DockStyle.Top;
        boxPanel.Location = new Point(28, 132);
        boxPanel.Name = "boxPanel";
        boxPanel.Size = new Size(506, 40);
        boxPanel.TabIndex = 3;
        // 
        // languageBox
        // 
        languageBox.BackColor = SystemColors.Window;
        languageBox.DisplayMember = "Value";
        languageBox.Dock = DockStyle.Left;
        languageBox.DropDownStyle = ComboBoxStyle.DropDownList;
        languageBox.Font = new Font("Segoe UI Variable Text", 10f);
        languageBox.ForeColor = SystemColors.ControlText;
        languageBox.FormattingEnabled = true;
        languageBox.Items.AddRange(new object[] { "System default", "English", "Deutsch" });
        languageBox.Location = new Point(0, 0);
        languageBox.Name = "languageBox";
        languageBox.Size = new Size(300, 25);
        languageBox.TabIndex = 0;
        languageBox.ValueMember = "Key";
        languageBox.SelectionChangeCommitted += Picked;
        // 
        // aiHeader
        // 
        aiHeader.Dock = DockStyle.Top;
        aiHeader.Font = new Font("Segoe UI Variable Text Semibold", 10.5f);
        aiHeader.Location = new Point(28, 432);
        aiHeader.Name = "aiHeader";
        aiHeader.Padding = new Padding(0, 16, 0, 0);
        aiHeader.Size = new Size(506, 44);
        aiHeader.TabIndex = 4;
        aiHeader.Text = "AI explanations";
        // 
        // aiPanel
        // 
        aiPanel.AutoSize = true;
        aiPanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        aiPanel.ColumnCount = 2;
        aiPanel.ColumnStyles.Add(new ColumnStyle());
        aiPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        aiPanel.Controls.Add(aiEnabled, 0, 0);
        aiPanel.Controls.Add(aiIntro, 0, 1);
        aiPanel.Controls.Add(providerLabel, 0, 2);
        aiPanel.Controls.Add(providerBox, 1, 2);
        aiPanel.Controls.Add(keyLabel, 0, 3);
        aiPanel.Controls.Add(keyBox, 1, 3);
        aiPanel.Controls.Add(getKeyLink, 1, 4);
        aiPanel.Controls.Add(endpointLabel, 0, 5);
        aiPanel.Controls.Add(endpointBox, 1, 5);
        aiPanel.Controls.Add(modelLabel, 0, 6);
        aiPanel.Controls.Add(modelBox, 1, 6);
        aiPanel.Controls.Add(testButton, 0, 7);
        aiPanel.Controls.Add(aiStatusLabel, 1, 7);
        aiPanel.Dock = DockStyle.Top;
        aiPanel.Location = new Point(28, 476);
        aiPanel.Name = "aiPanel";
        aiPanel.RowCount = 8;
        aiPanel.RowStyles.Add(new RowStyle());
        aiPanel.RowStyles.Add(new RowStyle());
        aiPanel.RowStyles.Add(new RowStyle());
        aiPanel.RowStyles.Add(new RowStyle());
        aiPanel.RowStyles.Add(new RowStyle());
        aiPanel.RowStyles.Add(new RowStyle());
        aiPanel.RowStyles.Add(new RowStyle());
        aiPanel.RowStyles.Add(new RowStyle());
        aiPanel.Size = new Size(506, 301);
        aiPanel.TabIndex = 5;
        // 
        // aiEnabled
        // 
        aiEnabled.Anchor = AnchorStyles.Left;
        aiEnabled.AutoSize = true;
        aiPanel.SetColumnSpan(aiEnabled, 2);
        aiEnabled.Font = new Font("Segoe UI Variable Text", 10f);
        aiEnabled.Location = new Point(3, 3);
        aiEnabled.Margin = new Padding(3, 3, 3, 8);
        aiEnabled.Name = "aiEnabled";
        aiEnabled.Size = new Size(165, 23);
        aiEnabled.TabIndex = 0;
        aiEnabled.Text = "Enable AI explanations";
        aiEnabled.CheckedChanged += AiChanged;
        // 
        // aiIntro
        // 
        aiPanel.SetColumnSpan(aiIntro, 2);
        aiIntro.Dock = DockStyle.Fill;
        aiIntro.Font = new Font("Segoe UI Variable Text Semiligh", 10f);
        aiIntro.ForeColor = SystemColors.GrayText;
        aiIntro.Location = new Point(3, 34);
        aiIntro.Name = "aiIntro";
        aiIntro.Size = new Size(500, 52);
        aiIntro.TabIndex = 1;
        aiIntro.Text = "Only the selected item's name and technical details are sent when you ask. Keys are saved locally in Settings.json.";
        // 
        // providerLabel
        // 
        providerLabel.Anchor = AnchorStyles.Left;
        providerLabel.AutoSize = true;
        providerLabel.Font = new Font("Segoe UI Variable Text Semiligh", 10f);
        providerLabel.Location = new Point(3, 92);
        providerLabel.Margin = new Padding(3, 6, 12, 6);
        providerLabel.Name = "providerLabel";
        providerLabel.Size = new Size(60, 19);
        providerLabel.TabIndex = 2;
        providerLabel.Text = "Provider";
        // 
        // providerBox
        // 
        providerBox.BackColor = SystemColors.Window;
        providerBox.Dock = DockStyle.Fill;
        providerBox.DropDownStyle = ComboBoxStyle.DropDownList;
        providerBox.Font = new Font("Segoe UI Variable Text", 10f);
        providerBox.ForeColor = SystemColors.ControlText;
        providerBox.Items.AddRange(new object[] { "Groq", "OpenAI", "Anthropic", "OpenAI-compatible" });
        providerBox.Location = new Point(147, 89);
        providerBox.Name = "providerBox";
        providerBox.Size = new Size(356, 25);
        providerBox.TabIndex = 2;
        providerBox.SelectedIndexChanged += ProviderChanged;
        // 
        // keyLabel
        // 
        keyLabel.Anchor = AnchorStyles.Left;
        keyLabel.AutoSize = true;
        keyLabel.Font = new Font("Segoe UI Variable Text Semiligh", 10f);
        keyLabel.Location = new Point(3, 123);
        keyLabel.Margin = new Padding(3, 6, 12, 6);
        keyLabel.Name = "keyLabel";
        keyLabel.Size = new Size(54, 19);
        keyLabel.TabIndex = 3;
        keyLabel.Text = "API key";
        // 
        // keyBox
        // 
        keyBox.BackColor = SystemColors.Window;
        keyBox.Dock = DockStyle.Fill;
        keyBox.Font = new Font("Segoe UI Variable Text", 10f);
        keyBox.ForeColor = SystemColors.ControlText;
        keyBox.Location = new Point(147, 120);
        keyBox.Name = "keyBox";
        keyBox.Size = new Size(356, 25);
        keyBox.TabIndex = 3;
        keyBox.UseSystemPasswordChar = true;
        keyBox.TextChanged += AiChanged;
        // 
        // getKeyLink
        // 
        getKeyLink.ActiveLinkColor = Theme.Link;
        getKeyLink.Anchor = AnchorStyles.Left;
        getKeyLink.AutoSize = true;
        getKeyLink.Font = new Font("Segoe UI Variable Text Semiligh", 10f);
        getKeyLink.LinkColor = Theme.Link;
        getKeyLink.Location = new Point(147, 150);
        getKeyLink.Margin = new Padding(3, 2, 3, 10);
        getKeyLink.Name = "getKeyLink";
        getKeyLink.Size = new Size(141, 19);
        getKeyLink.TabIndex = 4;
        getKeyLink.TabStop = true;
        getKeyLink.Text = "Where do I get a key?";
        getKeyLink.VisitedLinkColor = Theme.Link;
        getKeyLink.LinkClicked += GetKeyClicked;
        // 
        // endpointLabel
        // 
        endpointLabel.Anchor = AnchorStyles.Left;
        endpointLabel.AutoSize = true;
        endpointLabel.Font = new Font("Segoe UI Variable Text Semiligh", 10f);
        endpointLabel.Location = new Point(3, 185);
        endpointLabel.Margin = new Padding(3, 6, 12, 6);
        endpointLabel.Name = "endpointLabel";
        endpointLabel.Size = new Size(114, 19);
        endpointLabel.TabIndex = 5;
        endpointLabel.Text = "Address (custom)";
        // 
        // endpointBox
        // 
        endpointBox.BackColor = SystemColors.Window;
        endpointBox.Dock = DockStyle.Fill;
        endpointBox.Font = new Font("Segoe UI Variable Text", 10f);
        endpointBox.ForeColor = SystemColors.ControlText;
        endpointBox.Location = new Point(147, 182);
        endpointBox.Name = "endpointBox";
        endpointBox.Size = new Size(356, 25);
        endpointBox.TabIndex = 5;
        // 
        // modelLabel
        // 
        modelLabel.Anchor = AnchorStyles.Left;
        modelLabel.AutoSize = true;
        modelLabel.Font = new Font("Segoe UI Variable Text Semiligh", 10f);
        modelLabel.Location = new Point(3, 216);
        modelLabel.Margin = new Padding(3, 6, 12, 6);
        modelLabel.Name = "modelLabel";
        modelLabel.Size = new Size(103, 19);
        modelLabel.TabIndex = 6;
        modelLabel.Text = "Model (custom)";
        // 
        // modelBox
        // 
        modelBox.BackColor = SystemColors.Window;
        modelBox.Dock = DockStyle.Fill;
        modelBox.Font = new Font("Segoe UI Variable Text", 10f);
        modelBox.ForeColor = SystemColors.ControlText;
        modelBox.Location = new Point(147, 213);
        modelBox.Name = "modelBox";
        modelBox.Size = new Size(356, 25);
        modelBox.TabIndex = 6;
        // 
        // testButton
        // 
        testButton.BackColor = SystemColors.Window;
        testButton.FlatStyle = FlatStyle.System;
        testButton.Font = new Font("Segoe UI Variable Text", 10f);
        testButton.ForeColor = SystemColors.ControlText;
        testButton.Location = new Point(3, 244);
        testButton.Name = "testButton";
        testButton.Size = new Size(138, 34);
        testButton.TabIndex = 7;
        testButton.Text = "Test connection";
        testButton.UseVisualStyleBackColor = false;
        testButton.Click += TestAiClicked;
        // 
        // aiStatusLabel
        // 
        aiStatusLabel.Dock = DockStyle.Fill;
        aiStatusLabel.Font = new Font("Segoe UI Variable Text Semiligh", 10f);
        aiStatusLabel.ForeColor = SystemColors.GrayText;
        aiStatusLabel.Location = new Point(147, 241);
        aiStatusLabel.Name = "aiStatusLabel";
        aiStatusLabel.Size = new Size(356, 60);
        aiStatusLabel.TabIndex = 8;
        // 
        // dataLink
        // 
        dataLink.ActiveLinkColor = Theme.Link;
        dataLink.Cursor = Cursors.Hand;
        dataLink.Dock = DockStyle.Top;
        dataLink.Font = new Font("Segoe UI Variable Text Semiligh", 10f);
        dataLink.LinkBehavior = LinkBehavior.HoverUnderline;
        dataLink.LinkColor = Theme.Link;
        dataLink.Location = new Point(28, 400);
        dataLink.Name = "dataLink";
        dataLink.Padding = new Padding(0, 10, 0, 0);
        dataLink.Size = new Size(506, 32);
        dataLink.TabIndex = 6;
        dataLink.TabStop = true;
        dataLink.Text = "Open the tweak folder";
        dataLink.TextAlign = ContentAlignment.MiddleLeft;
        dataLink.VisitedLinkColor = Theme.Link;
        dataLink.LinkClicked += DataFolderClicked;
        // 
        // catalogueHeader
        // 
        catalogueHeader.Dock = DockStyle.Top;
        catalogueHeader.Font = new Font("Segoe UI Variable Text Semibold", 10.5f);
        catalogueHeader.ForeColor = SystemColors.ControlText;
        catalogueHeader.Location = new Point(28, 286);
        catalogueHeader.Name = "catalogueHeader";
        catalogueHeader.Padding = new Padding(0, 16, 0, 0);
        catalogueHeader.Size = new Size(506, 44);
        catalogueHeader.TabIndex = 7;
        catalogueHeader.Text = "The change catalogue";
        // 
        // catalogueLabel
        // 
        catalogueLabel.Dock = DockStyle.Top;
        catalogueLabel.Font = new Font("Segoe UI Variable Text Semiligh", 10f);
        catalogueLabel.ForeColor = SystemColors.GrayText;
        catalogueLabel.Location = new Point(28, 330);
        catalogueLabel.Name = "catalogueLabel";
        catalogueLabel.Padding = new Padding(0, 10, 0, 6);
        catalogueLabel.Size = new Size(506, 42);
        catalogueLabel.TabIndex = 8;
        catalogueLabel.Text = "98 changes · 23.10.2026";
        // 
        // cataloguePanel
        // 
        cataloguePanel.AutoSize = true;
        cataloguePanel.AutoSizeMode = AutoSizeMode.GrowAndShrink;
        cataloguePanel.ColumnCount = 2;
        cataloguePanel.ColumnStyles.Add(new ColumnStyle());
        cataloguePanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
        cataloguePanel.Controls.Add(updateButton, 0, 0);
        cataloguePanel.Controls.Add(catalogueStatus, 1, 0);
        cataloguePanel.Dock = DockStyle.Top;
        cataloguePanel.Location = new Point(28, 372);
        cataloguePanel.Name = "cataloguePanel";
        cataloguePanel.RowCount = 1;
        cataloguePanel.RowStyles.Add(new RowStyle());
        cataloguePanel.Size = new Size(506, 28);
        cataloguePanel.TabIndex = 9;
        // 
        // updateButton
        // 
        updateButton.AutoSize = true;
        updateButton.BackColor = SystemColors.Window;
        updateButton.FlatStyle = FlatStyle.System;
        updateButton.Font = new Font("Segoe UI Variable Text", 10f);
        updateButton.ForeColor = SystemColors.ControlText;
        updateButton.Location = new Point(0, 0);
        updateButton.Margin = new Padding(0, 0, 12, 0);
        updateButton.Name = "updateButton";
        updateButton.Size = new Size(131, 28);
        updateButton.TabIndex = 0;
        updateButton.Text = "Update catalogue";
        updateButton.UseVisualStyleBackColor = false;
        updateButton.Click += UpdateCatalogueClicked;
        // 
        // catalogueStatus
        // 
        catalogueStatus.Anchor = AnchorStyles.Left;
        catalogueStatus.AutoEllipsis = true;
        catalogueStatus.Font = new Font("Segoe UI Variable Text", 10f);
        catalogueStatus.ForeColor = SystemColors.GrayText;
        catalogueStatus.Location = new Point(146, 4);
        catalogueStatus.Name = "catalogueStatus";
        catalogueStatus.Size = new Size(357, 20);
        catalogueStatus.TabIndex = 1;
        // 
        // darkMode
        // 
        darkMode.AutoSize = true;
        darkMode.Dock = DockStyle.Top;
        darkMode.Name = "darkMode";
        darkMode.Padding = new Padding(0, 8, 0, 4);
        darkMode.TabIndex = 4;
        darkMode.Text = "Dark mode";
        // 
        // themeHint
        // 
        themeHint.AutoSize = true;
        themeHint.Dock = DockStyle.Top;
        themeHint.ForeColor = SystemColors.GrayText;
        themeHint.Name = "themeHint";
        themeHint.Padding = new Padding(0, 0, 0, 8);
        themeHint.Text = "Applies after restarting the app.";
        // 
        // SettingsView
        // 
        AutoScaleDimensions = new SizeF(96f, 96f);
        AutoScaleMode = AutoScaleMode.Dpi;
        AutoScroll = true;
        BackColor = SystemColors.Window;
        Controls.Add(aiPanel);
        Controls.Add(aiHeader);
        Controls.Add(dataLink);
        Controls.Add(cataloguePanel);
        Controls.Add(catalogueLabel);
        Controls.Add(catalogueHeader);
        Controls.Add(themeHint);
        Controls.Add(darkMode);
        Controls.Add(boxPanel);
        Controls.Add(languageLabel);
        Controls.Add(generalLabel);
        Controls.Add(titleLabel);
        ForeColor = SystemColors.ControlText;
        Name = "SettingsView";
        Padding = new Padding(28, 20, 12, 22);
        Size = new Size(546, 432);
        boxPanel.ResumeLayout(false);
        aiPanel.ResumeLayout(false);
        aiPanel.PerformLayout();
        cataloguePanel.ResumeLayout(false);
        cataloguePanel.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }
}
