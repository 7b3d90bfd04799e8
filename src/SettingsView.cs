/*
 * Binds the settings tab's controls to AppSettings.Current. The constructor copies the saved
 * values into the controls, the handlers react to edits, and Save writes everything back and
 * persists it. API keys live in a private dictionary keyed by service name, ignoring case.
 * RememberKey copies the key box into the entry for _shownProvider, so it must run before
 * _shownProvider changes and before any save or test. The _loadingAi flag makes AiChanged and
 * ProviderChanged ignore events raised while code fills the controls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace Bloatynosy;

// The settings tab.
internal partial class SettingsView : UserControl, ITranslated
{
    // Raised while a catalogue update runs.
    public event EventHandler<bool>? BusyChanged;

    // One key per service, so switching doesn't lose the others.
    private readonly Dictionary<string, string> _keys = new(AppSettings.Current.ApiKeys ?? [],
        StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Names the service whose key is currently in keyBox; RememberKey skips storing while it is
    /// empty.
    /// </summary>
    private string _shownProvider = "";
    /// <summary>
    /// True only while code, not the user, is setting AI controls.
    /// </summary>
    private bool _loadingAi;

    public SettingsView()
    {
        InitializeComponent();

        // The dark setting only takes effect at start-up.
        darkMode.Checked = AppSettings.Current.DarkMode;

        // Setting Checked, Text and SelectedItem fires AiChanged and ProviderChanged, and these
        // would otherwise run RememberKey and ShowProviderFields halfway through loading.
        _loadingAi = true;
        aiEnabled.Checked = AppSettings.Current.AiEnabled;
        endpointBox.Text = AppSettings.Current.Endpoint;
        modelBox.Text = AppSettings.Current.Model;
        providerBox.Items.Clear();
        providerBox.Items.AddRange(Explainer.Providers);
        providerBox.SelectedItem = AppSettings.Current.AiProvider;
        // A saved provider that is not in the list leaves SelectedIndex at -1, so the first entry
        // of Explainer.Providers is used instead.
        if (providerBox.SelectedIndex < 0) providerBox.SelectedIndex = 0;
        _shownProvider = (string)providerBox.SelectedItem!;
        keyBox.Text = _keys.TryGetValue(_shownProvider, out var firstKey) ? firstKey : "";
        _loadingAi = false;

        // Runs after the flag is cleared, so visibility matches the switch and provider just
        // loaded.
        ShowProviderFields();
        RefreshLanguage();
    }

    private void DataFolderClicked(object? sender, LinkLabelLinkClickedEventArgs e)
    {
        try
        {
            // UseShellExecute hands the folder path to the shell to open rather than running it as
            // a program; any failure shows an error box instead of throwing.
            Process.Start(new ProcessStartInfo(AppInfo.DataFolder) { UseShellExecute = true });
        }
        catch
        {
            MessageBox.Show(this, Loc.Get("Settings_LinkError"), Loc.Get("Settings_Title"),
                MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
    }

    private void ShowCatalogue()
    {
        // Shows the entry count and the last update date, or a dash when Stamp returns null.
        catalogueLabel.Text = Loc.Format("Settings_CatalogueCount", TweakDatabase.All.Count,
            CatalogueUpdate.Stamp()?.ToShortDateString() ?? "—");
    }

    private async void UpdateCatalogueClicked(object? sender, EventArgs e)
    {
        // Disabling the button stops a second click from starting an overlapping update;
        // BusyChanged true here is paired with false in the finally block.
        updateButton.Enabled = false;
        BusyChanged?.Invoke(this, true);
        catalogueStatus.Text = Loc.Get("Settings_CatalogueWorking");
        try
        {
            int added = await CatalogueUpdate.RunAsync();
            // The control may have been disposed during the await, so no control is touched after
            // that; the finally block is guarded the same way.
            if (IsDisposed) return; // closing the window mid-update is fine

            // Zero added reports the catalogue as current; for example, 5 added shows the updated
            // message with 5.
            catalogueStatus.Text = added == 0
                ? Loc.Get("Settings_CatalogueCurrent")
                : Loc.Format("Settings_CatalogueUpdated", added);
            ShowCatalogue();
        }
        catch (Exception ex)
        {
            if (!IsDisposed) catalogueStatus.Text = Loc.Format("Settings_CatalogueFailed", ex.Message);
        }
        finally
        {
            if (!IsDisposed)
            {
                updateButton.Enabled = true;
                BusyChanged?.Invoke(this, false);
            }
        }
    }

    public void RefreshLanguage()
    {
        titleLabel.Text = Loc.Get("Settings_Title");
        generalLabel.Text = Loc.Get("Settings_General");
        darkMode.Text = Loc.Get("Settings_DarkMode");
        themeHint.Text = Loc.Get("Settings_ThemeRestart");
        languageLabel.Text = Loc.Get("Settings_Language");

        aiHeader.Text = Loc.Get("Settings_AiTitle");
        aiEnabled.Text = Loc.Get("Settings_AiEnable");
        aiIntro.Text = Loc.Get("Settings_AiIntro");
        providerLabel.Text = Loc.Get("Settings_Provider");
        keyLabel.Text = Loc.Get("Settings_ApiKey");
        getKeyLink.Text = Loc.Get("Settings_GetKey");
        endpointLabel.Text = Loc.Get("Settings_Endpoint");
        modelLabel.Text = Loc.Get("Settings_Model");
        testButton.Text = Loc.Get("Settings_Test");

        dataLink.Text = Loc.Get("Settings_DataFolder");

        catalogueHeader.Text = Loc.Get("Settings_Catalogue");
        updateButton.Text = Loc.Get("Settings_CatalogueUpdate");
        ShowCatalogue();

        // 'System default' first, then every language.
        var choices = Loc.Languages();
        choices.Insert(0, new KeyValuePair<string, string>("", Loc.Get("Settings_SystemDefault")));
        // Rebuilt on every call so the entry for the system default appears in the newly chosen
        // language.
        languageBox.Items.Clear();
        languageBox.Items.AddRange(choices.Cast<object>().ToArray());

        // The language menu has no label of its own; its whole job is this one setting.
        languageBox.AccessibleName = Loc.Get("Settings_LanguageName");
        // FindIndex gives -1 when Loc.Chosen matches no entry, and Math.Max turns that into 0, the
        // system-default entry. Picked is wired to SelectionChangeCommitted, which fires only on
        // user choices, so this line does not re-choose the language.
        languageBox.SelectedIndex = Math.Max(0,
            choices.FindIndex(choice => choice.Key == Loc.Chosen));
    }

    private void Picked(object? sender, EventArgs e)
    {
        if (languageBox.SelectedItem is KeyValuePair<string, string> choice)
            Loc.Choose(choice.Key);
    }

    // Only the custom service asks for an address and model; switching keeps every key typed.
    private void ProviderChanged(object? sender, EventArgs e)
    {
        if (_loadingAi || providerBox.SelectedItem is not string provider) return;
        // Must run before _shownProvider changes. For example, switching from Groq to OpenAI first
        // stores the box under Groq, then loads OpenAI's key, or an empty box.
        RememberKey();
        _shownProvider = provider;
        // Setting keyBox.Text fires AiChanged through TextChanged; the flag suppresses that round
        // trip.
        _loadingAi = true;
        keyBox.Text = _keys.TryGetValue(provider, out var key) ? key : "";
        _loadingAi = false;
        aiStatusLabel.Text = "";
        ShowProviderFields();
    }

    // Keeps what's in the key box for the service on screen.
    private void RememberKey()
    {
        // Stored even when empty, so clearing the box removes that service's key from what Save
        // writes.
        if (_shownProvider.Length > 0) _keys[_shownProvider] = keyBox.Text.Trim();
    }

    // Custom fields only exist while that service is chosen; with AI off the whole
    // section shrinks to its switch.
    private void ShowProviderFields()
    {
        bool on = aiEnabled.Checked;
        // The custom fields need both AI switched on and an exact, case-sensitive match on this
        // provider name.
        bool custom = on && _shownProvider == "OpenAI-compatible";

        // One batched reflow instead of one per control.
        aiPanel.SuspendLayout();
        providerLabel.Visible = providerBox.Visible = on;
        keyLabel.Visible = keyBox.Visible = getKeyLink.Visible = on;
        endpointLabel.Visible = endpointBox.Visible = custom;
        modelLabel.Visible = modelBox.Visible = custom;
        testButton.Visible = aiStatusLabel.Visible = on;
        aiPanel.ResumeLayout();
    }

    private void AiChanged(object? sender, EventArgs e)
    {
        if (_loadingAi) return;
        // Runs on every keystroke in keyBox as well as on the switch; only the switch changes the
        // layout.
        RememberKey();
        if (sender == aiEnabled)
        {
            if (!aiEnabled.Checked) aiStatusLabel.Text = "";
            ShowProviderFields();
        }
    }

    public void Save()
    {
        // Captures any unsaved text in the key box before the dictionary is handed to the
        // settings.
        RememberKey();
        var settings = AppSettings.Current;
        settings.DarkMode = darkMode.Checked;
        settings.AiEnabled = aiEnabled.Checked;
        settings.AiProvider = _shownProvider;
        settings.ApiKeys = _keys;
        settings.Endpoint = endpointBox.Text.Trim();
        settings.Model = modelBox.Text.Trim();
        settings.Save();
    }

    private void GetKeyClicked(object? sender, LinkLabelLinkClickedEventArgs e)
    {
        try
        {
            Process.Start(new ProcessStartInfo(Explainer.KeyPage(_shownProvider)) { UseShellExecute = true });
        }
        catch
        {
            aiStatusLabel.Text = Loc.Get("Settings_LinkError");
        }
    }

    // Sends a real request with what's on screen.
    private async void TestAiClicked(object? sender, EventArgs e)
    {
        RememberKey(); // the key tests what's on screen, saved or not
        string key = keyBox.Text.Trim();
        // Trimmed text in the box wins; an empty box falls back to the saved key, and both empty
        // ends with the Ai_NoKey message.
        if (key.Length == 0) key = AppSettings.Current.Key(_shownProvider); // empty → what's saved
        if (key.Length == 0)
        {
            aiStatusLabel.Text = Loc.Format("Ai_NoKey", _shownProvider);
            return;
        }

        // One at a time; the provider box is locked so the reply belongs to the
        // service that was sent.
        testButton.Enabled = false;
        providerBox.Enabled = false;
        aiStatusLabel.Text = Loc.Get("Settings_Testing");
        // Passes the trimmed on-screen address and model, and CancellationToken.None, so a test
        // runs until Explainer returns its message.
        string message = await Explainer.TestAsync(_shownProvider, key,
            endpointBox.Text.Trim(), modelBox.Text.Trim(), CancellationToken.None);
        // The controls are only re-enabled if the view still exists after the await.
        if (IsDisposed) return;
        aiStatusLabel.Text = message;
        testButton.Enabled = true;
        providerBox.Enabled = true;
    }
}
