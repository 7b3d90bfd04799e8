/*
 * Asks an AI service what a tweak or an app is. Groq, OpenAI and any OpenAI-compatible address get
 * a chat completions request, Anthropic a messages request, each with the saved key of the chosen
 * provider. Only the item's name and technical details are sent. Both calls return text and never
 * throw: the answer, or a translated error.
 */
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Bloatynosy;

internal static class Explainer
{
    public static readonly string[] Providers = ["Groq", "OpenAI", "Anthropic", "OpenAI-compatible"];

    private static readonly HttpClient Client = new() { Timeout = TimeSpan.FromSeconds(60) };

    public static string KeyPage(string provider) => provider switch
    {
        "Groq" => "https://console.groq.com/keys",
        "OpenAI" => "https://platform.openai.com/api-keys",
        "Anthropic" => "https://console.anthropic.com/settings/keys",
        _ => AppSettings.Current.Endpoint,
    };

    public static bool CanExplain(object? item) => AppSettings.Current.AiEnabled && item is Finding or InstalledApp;

    public static string Title(object item) => item switch
    {
        Finding finding => finding.Tweak.Title,
        InstalledApp app => app.Name,
        _ => "",
    };

    public static async Task<string> ExplainAsync(object item, CancellationToken token)
    {
        var settings = AppSettings.Current;
        var question = item switch
        {
            Finding finding => $"Windows registry tweak \"{finding.Tweak.Name}\": {finding.Tweak.Description}\n"
                + string.Join("\n", finding.Tweak.Entries.Select(entry => $@"{entry.Path}\{entry.ValueName} ({entry.ValueType}): recommended {entry.Recommended}, Windows default {entry.Default}")),
            InstalledApp app => $"{(app.IsProgram ? "Windows program" : "Microsoft Store app")} \"{app.Name}\", package or key {app.Family}, publisher {app.Publisher}",
            _ => "",
        };
        var answer = await AskAsync(settings.AiProvider, settings.Key(settings.AiProvider), settings.Endpoint, settings.Model,
            $"Explain briefly, in {Loc.Get("Language")}, what this does and whether changing or removing it is safe.\n{question}", token);
        return answer.Text;
    }

    /// <summary>A short real request with what the settings page shows.</summary>
    public static async Task<string> TestAsync(string provider, string key, string endpoint, string model, CancellationToken token)
    {
        var answer = await AskAsync(provider, key, endpoint, model, "Reply with OK.", token);
        return answer.Ok ? Loc.Format("Ai_TestOk", provider) : answer.Text;
    }

    /// <summary>The answer, or an error text with Ok false when anything fails.</summary>
    private static async Task<(bool Ok, string Text)> AskAsync(string provider, string key, string endpoint, string model, string prompt, CancellationToken token)
    {
        if (key.Length == 0)
            return (false, Loc.Format("Ai_NoKey", provider));
        try
        {
            var anthropic = provider == "Anthropic";
            using var request = new HttpRequestMessage(HttpMethod.Post, provider switch
            {
                "Groq" => "https://api.groq.com/openai/v1/chat/completions",
                "OpenAI" => "https://api.openai.com/v1/chat/completions",
                "Anthropic" => "https://api.anthropic.com/v1/messages",
                _ => endpoint,
            });
            var messages = new JArray(new JObject { ["role"] = "user", ["content"] = prompt });
            var body = new JObject
            {
                ["model"] = provider switch { "Groq" => "llama-3.1-8b-instant", "OpenAI" => "gpt-4o-mini", "Anthropic" => "claude-3-5-haiku-latest", _ => model },
                ["max_tokens"] = 500,
                ["messages"] = messages,
            };
            if (anthropic)
            {
                request.Headers.Add("x-api-key", key);
                request.Headers.Add("anthropic-version", "2023-06-01");
            }
            else request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", key);
            request.Content = new StringContent(body.ToString(Formatting.None), System.Text.Encoding.UTF8, "application/json");

            using var response = await Client.SendAsync(request, token);
            var text = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                // Services put their reason under error.message; otherwise the status says enough.
                string? reason = null;
                try { reason = (string?)JObject.Parse(text).SelectToken("error.message"); } catch (JsonException) { }
                return (false, Loc.Format("Ai_Failed", $"{(int)response.StatusCode} {reason ?? response.ReasonPhrase}"));
            }
            var reply = JObject.Parse(text);
            var answer = (string?)(anthropic ? reply.SelectToken("content[0].text") : reply.SelectToken("choices[0].message.content"));
            return answer is null ? (false, Loc.Format("Ai_Failed", text.Length > 200 ? text[..200] : text)) : (true, answer.Trim());
        }
        catch (Exception error)
        {
            return (false, Loc.Format("Ai_Failed", error.Message));
        }
    }
}
