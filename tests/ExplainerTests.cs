// AI: testing the connection and explaining an entry through the local chat completions stand-in.
namespace Bloatynosy.Tests;

/// <summary>
/// Shared by every test in ExplainerTests through IClassFixture, so one python server runs for the
/// whole class. The accepted key reaches the server through the AI_KEY environment variable.
/// </summary>
public sealed class AiServerFixture : IDisposable
{
    public const string ApiKey = "test-key";
    internal ChildServer Server { get; } = new($"\"{Sandbox.Repo}/stubs/ai-server\"", ApiKey);
    internal string Endpoint => Server.Url + "v1/chat/completions";

    public void Dispose() => Server.Dispose();
}

/// <summary>
/// xUnit passes in the shared AiServerFixture, while each test still builds its own Sandbox.
/// </summary>
public sealed class ExplainerTests(AiServerFixture ai) : IDisposable, IClassFixture<AiServerFixture>
{
    private const string Provider = "OpenAI-compatible";
    private readonly Sandbox _box = new();

    public void Dispose() => _box.Dispose();

    [Theory]
    [InlineData(AiServerFixture.ApiKey, "open", "Ai_TestOk", Provider)]
    [InlineData("wrong-key", "open", "Ai_Failed", "401 Invalid API key")]
    [InlineData(AiServerFixture.ApiKey, "closed", "Ai_Failed", "")]
    [InlineData(AiServerFixture.ApiKey, "cancelled", "Ai_Failed", "")]
    [InlineData("", "open", "Ai_NoKey", Provider)]
    public async Task TestAnswersWithTheOutcomeAsText(string key, string server, string message, string detail)
    {
        // "closed" uses a free port that nothing listens on, so the connection is refused.
        var endpoint = server == "closed" ? $"http://127.0.0.1:{ChildServer.FreePort()}/v1/chat/completions" : ai.Endpoint;
        using var cancel = new CancellationTokenSource();
        // A token that is already cancelled must also come back as Ai_Failed text rather than as
        // an exception.
        if (server == "cancelled") cancel.Cancel();

        var text = await Explainer.TestAsync(Provider, key, endpoint, "tiny", cancel.Token);

        // Only the localized text before its first '{' is compared, because the placeholders are
        // filled in with details.
        Assert.StartsWith(Loc.Get(message).Split('{')[0], text);
        Assert.Contains(detail, text);
    }

    [Fact]
    public async Task ExplainAsksTheChosenServiceAboutTheEntry()
    {
        // These settings are shared; the Sandbox puts them back on Dispose.
        var settings = AppSettings.Current;
        (settings.AiProvider, settings.Endpoint, settings.Model, settings.AiEnabled) = (Provider, ai.Endpoint, "tiny", false);
        settings.ApiKeys[Provider] = AiServerFixture.ApiKey;
        var finding = new Finding { Tweak = new Tweak { Name = "T explain", Entries = { new Entry { Path = Sandbox.Key, ValueName = "Tips", Recommended = "0", Default = "1" } } } };

        // A key and an endpoint are set, yet CanExplain stays false until AiEnabled is true. A
        // plain string is never explainable.
        Assert.False(Explainer.CanExplain(finding));
        settings.AiEnabled = true;
        Assert.True(Explainer.CanExplain(finding) && !Explainer.CanExplain("text"));

        var answer = await Explainer.ExplainAsync(finding, CancellationToken.None);

        Assert.StartsWith("Model tiny answers", answer);
        // The server's answer echoes the prompt. The entry has no ValueType, and it is described
        // as DWORD.
        Assert.Contains(Sandbox.Key + @"\Tips (DWORD): recommended 0, Windows default 1", answer);
    }
}
