/*
 * The home page: a card for everything still open, one per catalogue category, one for the
 * installed apps and one for the ignored entries. Pressing a card raises Picked with its key;
 * typing a search raises SearchWanted. The counts of the last check show on the cards.
 */
namespace Bloatynosy;

internal class HomeView : UserControl, ISearchablePage, ITranslated
{
    private readonly FlowLayoutPanel _shelf = new() { Dock = DockStyle.Fill, AutoScroll = true, Padding = new Padding(6, 0, 0, 0) };
    private Dictionary<string, int> _counts = new();

    public event EventHandler<string>? Picked;
    public event EventHandler<string>? SearchWanted;

    public HomeView()
    {
        BackColor = SystemColors.Control;
        Controls.Add(_shelf);
        RefreshLanguage();
    }

    public string SearchHintKey => "Result_Search";

    /// <summary>Only a non-empty search leads anywhere; the results page handles clearing it.</summary>
    public void OnSearch(string text)
    {
        if (text.Length > 0) SearchWanted?.Invoke(this, text);
    }

    /// <summary>Each card shows its count; before a check there are none and the cards show nothing.</summary>
    public void ShowCounts(Dictionary<string, int> counts)
    {
        _counts = counts;
        // A category with nothing open has no entry of its own once a check has run.
        foreach (TweakCard card in _shelf.Controls)
            card.Total = counts.Count == 0 ? "" : counts.TryGetValue(card.Key, out var count) ? count.ToString() : "0";
    }

    public void RefreshLanguage()
    {
        foreach (Control card in _shelf.Controls.Cast<Control>().ToList())
            card.Dispose();
        // The categories come from the catalogue alone, so the page reads no registry.
        var categories = TweakDatabase.All.Where(tweak => tweak.Category.Length > 0).GroupBy(tweak => tweak.Category);
        Add("open", '\uE9D9', Loc.Get("Result_Open"), Loc.Get("Home_OpenText"));
        foreach (var category in categories)
            Add(category.Key, '\uE713', Loc.Get("Where_" + category.Key), Loc.Format("Home_CategoryText", category.Count()));
        Add("apps", '\uE71D', Loc.Get("Result_Apps"), Loc.Get("Home_AppsText"));
        Add("ignored", '\uE8F0', Loc.Get("Result_Ignored"), Loc.Get("Home_IgnoredText"));
        ShowCounts(_counts);
    }

    private void Add(string key, char glyph, string title, string text)
    {
        var card = new TweakCard(key, glyph, title, text) { Action = Loc.Get("Home_Show") };
        card.Pressed += (_, _) => Picked?.Invoke(this, key);
        _shelf.Controls.Add(card);
    }
}
