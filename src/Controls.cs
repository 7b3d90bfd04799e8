/*
 * The app's own small controls and drawing helpers, built in code: the theme colours, scaling by
 * screen DPI, buttons, the top tabs, the search box with its hint, the cards of the home and explore
 * pages, the app mark, and showing a window over its owner.
 */
namespace Bloatynosy;

/// <summary>Accent colours, picked once from the dark setting, so a change shows at the next start.</summary>
internal static class Theme
{
    private static readonly bool Dark = AppSettings.Current.DarkMode;

    public static readonly Color Link = Dark ? Color.FromArgb(96, 205, 255) : Color.FromArgb(0, 95, 184);
    public static readonly Color Accent = Dark ? Color.FromArgb(76, 194, 255) : Color.FromArgb(0, 103, 192);
    public static readonly Color Warn = Dark ? Color.FromArgb(252, 185, 0) : Color.FromArgb(157, 93, 0);
    // The pages keep the system's light surfaces, so body text stays dark in both modes.
    public static readonly Color Text = SystemColors.WindowText;
    public static readonly Color Faint = Dark ? Color.FromArgb(160, 160, 160) : Color.FromArgb(110, 110, 110);
}

internal static class Dpi
{
    private static readonly float Scale = Measure();

    /// <summary>A size in 96-DPI units, scaled to this screen.</summary>
    public static int LogicalToDeviceUnits(this Control control, int value) => (int)Math.Round(value * Scale);

    private static float Measure()
    {
        try
        {
            using var graphics = Graphics.FromHwnd(IntPtr.Zero);
            return graphics.DpiX / 96f;
        }
        catch
        {
            return 1f;
        }
    }
}

/// <summary>A flat button; Filled paints it in the accent colour, Bare drops its border.</summary>
internal class AppButton : Button
{
    private bool _filled, _bare;

    public AppButton()
    {
        FlatStyle = FlatStyle.Flat;
        FlatAppearance.BorderColor = SystemColors.ControlDark;
        Cursor = Cursors.Hand;
    }

    public bool Filled
    {
        get => _filled;
        set
        {
            _filled = value;
            BackColor = value ? Theme.Accent : SystemColors.Window;
            ForeColor = value ? Color.White : SystemColors.ControlText;
            FlatAppearance.BorderSize = value || _bare ? 0 : 1;
        }
    }

    public bool Bare
    {
        get => _bare;
        set
        {
            _bare = value;
            FlatAppearance.BorderSize = value || _filled ? 0 : 1;
        }
    }
}

/// <summary>One place in the top bar; the chosen one is drawn in the accent colour, underlined.</summary>
internal class TopTab : Label
{
    private bool _chosen;

    public TopTab()
    {
        AutoSize = true;
        Cursor = Cursors.Hand;
        Font = new Font("Segoe UI", 11F);
        Padding = new Padding(4, 4, 4, 6);
    }

    public string Key { get; set; } = "";
    public char Glyph { get; set; }

    public bool Chosen
    {
        get => _chosen;
        set
        {
            _chosen = value;
            ForeColor = value ? Theme.Accent : SystemColors.ControlText;
            Invalidate();
        }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        base.OnPaint(e);
        if (!_chosen) return;
        using var brush = new SolidBrush(Theme.Accent);
        e.Graphics.FillRectangle(brush, 0, Height - 3, Width, 3);
    }
}

/// <summary>A text box with a hint shown while it is empty and unfocused.</summary>
internal class SearchField : UserControl
{
    private readonly TextBox _box = new() { Dock = DockStyle.Fill, BorderStyle = BorderStyle.FixedSingle };
    private readonly Label _hint = new() { Dock = DockStyle.Fill, ForeColor = SystemColors.GrayText, BackColor = SystemColors.Window, Cursor = Cursors.IBeam, TextAlign = ContentAlignment.MiddleLeft };

    public event EventHandler? Changed;

    public SearchField()
    {
        SetStyle(ControlStyles.SupportsTransparentBackColor, true);
        Controls.Add(_hint);
        Controls.Add(_box);
        _hint.BringToFront();
        _hint.Click += (_, _) => _box.Focus();
        _box.GotFocus += (_, _) => _hint.Visible = false;
        _box.LostFocus += (_, _) => _hint.Visible = _box.TextLength == 0;
        _box.TextChanged += (_, _) =>
        {
            _hint.Visible = _box.TextLength == 0 && !_box.Focused;
            Changed?.Invoke(this, EventArgs.Empty);
        };
    }

    /// <summary>The text key of the hint.</summary>
    public string HintKey { get; set; } = "";

    [System.ComponentModel.Browsable(true)]
    public override string Text
    {
        get => _box.Text;
        set => _box.Text = value;
    }

    public void Wipe() => _box.Text = "";

    /// <summary>Puts the caret in the box; a search pick selects what is there to type over it.</summary>
    public void Pick(bool search)
    {
        _box.Focus();
        if (search) _box.SelectAll();
        else _box.Select(_box.TextLength, 0);
    }

    public void RefreshLanguage() => _hint.Text = _box.AccessibleName = Loc.Get(HintKey);
}

/// <summary>A card with a title, a count or author at the top right, a text and action links.</summary>
internal class TweakCard : Panel
{
    private readonly Label _total = new() { Dock = DockStyle.Right, AutoSize = true, ForeColor = SystemColors.GrayText };
    private readonly LinkLabel _action = new() { AutoSize = true, LinkBehavior = LinkBehavior.HoverUnderline, LinkColor = Theme.Link, ActiveLinkColor = Theme.Accent, Margin = new Padding(0, 0, 16, 0) };
    private readonly FlowLayoutPanel _links = new() { Dock = DockStyle.Bottom, Height = 26, WrapContents = false };
    private LinkLabel? _extra;

    public event EventHandler? Pressed;

    public TweakCard(string key, char glyph, string title, string description)
    {
        Key = key;
        Glyph = glyph;
        BackColor = SystemColors.Window;
        BorderStyle = BorderStyle.FixedSingle;
        Cursor = Cursors.Hand;
        Margin = new Padding(10);
        Padding = new Padding(14, 10, 14, 8);
        Size = new Size(this.LogicalToDeviceUnits(300), this.LogicalToDeviceUnits(130));
        var head = new Panel { Dock = DockStyle.Top, Height = this.LogicalToDeviceUnits(30) };
        var titleLabel = new Label { Dock = DockStyle.Fill, Text = title, AutoEllipsis = true, Font = new Font("Segoe UI Semibold", 11F), ForeColor = SystemColors.ControlText };
        var text = new Label { Dock = DockStyle.Fill, Text = description, AutoEllipsis = true, ForeColor = SystemColors.GrayText };
        head.Controls.Add(titleLabel);
        head.Controls.Add(_total);
        _links.Controls.Add(_action);
        Controls.Add(text);
        Controls.Add(_links);
        Controls.Add(head);
        _action.LinkClicked += (_, _) => Pressed?.Invoke(this, EventArgs.Empty);
        foreach (var part in new Control[] { this, head, titleLabel, text, _total })
            part.Click += (_, _) => Pressed?.Invoke(this, EventArgs.Empty);
    }

    public string Key { get; }
    public char Glyph { get; }

    public string Total { get => _total.Text; set => _total.Text = value; }
    public string Action { get => _action.Text; set => _action.Text = value; }

    /// <summary>The text of the link that AddAction put on the card.</summary>
    public string ExtraAction { get => _extra?.Text ?? ""; set { if (_extra is not null) _extra.Text = value; } }

    public void AddAction(string text, EventHandler handler)
    {
        _extra = new LinkLabel { AutoSize = true, Text = text, LinkBehavior = LinkBehavior.HoverUnderline, LinkColor = Theme.Link, ActiveLinkColor = Theme.Accent };
        _extra.LinkClicked += (sender, _) => handler(sender, EventArgs.Empty);
        _links.Controls.Add(_extra);
    }
}

/// <summary>The app mark, drawn in code: a rounded accent square with a tick.</summary>
internal static class Mark
{
    public static Bitmap Small(int size)
    {
        var image = new Bitmap(size, size);
        using var graphics = Graphics.FromImage(image);
        graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
        using var fill = new SolidBrush(Theme.Accent);
        graphics.FillEllipse(fill, 0, 0, size - 1, size - 1);
        using var pen = new Pen(Color.White, Math.Max(2f, size / 9f));
        graphics.DrawLines(pen, new[] { new PointF(size * 0.28f, size * 0.52f), new PointF(size * 0.44f, size * 0.68f), new PointF(size * 0.72f, size * 0.34f) });
        return image;
    }
}

/// <summary>Shows a window over its owner.</summary>
internal static class Shade
{
    public static DialogResult ShowDialog(IWin32Window owner, Form dialog) => dialog.ShowDialog(owner);

    public static void Show(Form owner, Form form) => form.Show(owner);
}
