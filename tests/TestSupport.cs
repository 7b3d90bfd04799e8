// Shared support: an own registry branch, a test catalogue, the stand-ins, and a record of the
// shared state a test touches (settings, data files, environment) to put back after it.
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;
using Newtonsoft.Json;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Bloatynosy.Tests;

/// <summary>
/// All tests share one registry branch, the data files and AppSettings.Current, so the assembly
/// attribute runs them one at a time. Each Sandbox records that state when built and restores it in
/// Dispose.
/// </summary>
internal sealed class Sandbox : IDisposable
{
    /// <summary>
    /// Branch is relative, for the Registry API under HKCU, while Key carries the "HKCU\" prefix
    /// used in catalogue paths.
    /// </summary>
    public const string Branch = @"Software\BloatynosyTests", Key = @"HKCU\" + Branch;
    /// <summary>
    /// Located once per run by FindRepo, as the first ancestor of the test output folder that
    /// contains "stubs".
    /// </summary>
    public static readonly string Repo = FindRepo();
    /// <summary>
    /// A new folder per sandbox, named with a GUID, and deleted with its contents on Dispose.
    /// </summary>
    public string Temp { get; } = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "bloatynosy-" + Guid.NewGuid().ToString("N"))).FullName;
    /// <summary>
    /// Serialized at construction so that Dispose can copy every setting back into the shared
    /// object.
    /// </summary>
    private readonly string _settings = JsonConvert.SerializeObject(AppSettings.Current);
    /// <summary>
    /// Dispose deletes Recipe.Folder only if it did not exist when the sandbox was made.
    /// </summary>
    private readonly bool _recipes = Directory.Exists(Recipe.Folder);
    /// <summary>
    /// The topmost keys that OwnKey had to create; deleting each tree removes everything below it.
    /// </summary>
    private readonly List<string> _keys = [];
    /// <summary>
    /// The value each variable had before its first change; a null value means it was unset.
    /// </summary>
    private readonly Dictionary<string, string?> _env = [];
    /// <summary>
    /// The bytes each kept file had, or null if it did not exist and must be deleted again.
    /// </summary>
    private readonly Dictionary<string, byte[]?> _files = [];

    /// <summary>
    /// Keeps Settings.json and recreates the test branch empty, discarding any leftover from an
    /// earlier run.
    /// </summary>
    public Sandbox()
    {
        Keep(Path.Combine(AppInfo.DataFolder, "Settings.json"));
        OwnKey(Branch);
        TweakDatabase.Forget();
    }

    /// <summary>The file as it is now, or its absence, comes back on dispose.</summary>
    public void Keep(string file) => _files[file] = _files.TryGetValue(file, out var kept) ? kept : File.Exists(file) ? File.ReadAllBytes(file) : null;

    /// <summary>A section of Data/Tests.ini (ROOT: the test branch); a Path= in more wins.</summary>
    public static string Section(string name, string value, string recommended, params string[] more) =>
        $"[{name}]\nValueName={value}\nPath=ROOT\\A\nRecommendedValue={recommended}\n{string.Join("\n", more)}\n";

    /// <summary>
    /// All sections go into one Tests.ini, replacing the previous test catalogue, and every "ROOT"
    /// in the text becomes Key.
    /// </summary>
    public void Catalogue(params string[] sections)
    {
        var file = Path.Combine(AppInfo.DataFolder, "Tests.ini");
        Keep(file);
        File.WriteAllText(file, string.Concat(sections).Replace("ROOT", Key));
        // Called after every change to a catalogue file, so that the next scan reads the new file.
        TweakDatabase.Forget();
    }

    /// <summary>Creates an HKCU key; dispose removes it with any parent it had to create.</summary>
    public void OwnKey(string sub)
    {
        // Deleting first guarantees that the full path is absent, so First below always finds a
        // missing prefix.
        Registry.CurrentUser.DeleteSubKeyTree(sub, false);
        var parts = sub.Split('\\');
        // Takes the shortest prefix that does not exist. For "Software\BloatynosyTests" with only
        // "Software" present, the result is "Software\BloatynosyTests".
        var missing = Enumerable.Range(1, parts.Length).Select(n => string.Join(@"\", parts.Take(n))).First(path => !Exists(path));
        _keys.Add(missing);
        // CreateSubKey creates every missing level at once, and the handle is closed immediately.
        Registry.CurrentUser.CreateSubKey(sub)!.Dispose();
        static bool Exists(string path) { using var key = Registry.CurrentUser.OpenSubKey(path); return key is not null; }
    }

    /// <summary>
    /// The .NET type picks the registry kind: an int is stored as DWORD and a string as STRING.
    /// </summary>
    public static void Set(string sub, string name, object value)
    {
        using var key = Registry.CurrentUser.CreateSubKey(Branch + @"\" + sub)!;
        key.SetValue(name, value);
    }

    /// <summary>
    /// Without a name, returns whether the key exists as a bool. With a name, returns the value, or
    /// null when the key or the value is absent.
    /// </summary>
    public static object? Get(string sub, string? name = null)
    {
        using var key = Registry.CurrentUser.OpenSubKey(Branch + @"\" + sub);
        return name is null ? key is not null : key?.GetValue(name);
    }

    public void Program(string family, string command)
    {
        var sub = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + family;
        // OwnKey makes Dispose remove this Uninstall entry.
        OwnKey(sub);
        using var key = Registry.CurrentUser.CreateSubKey(sub)!;
        key.SetValue("DisplayName", "Name of " + family);
        key.SetValue("Publisher", "Test Publisher");
        // An empty command leaves out UninstallString entirely.
        if (command.Length > 0) key.SetValue("UninstallString", command);
    }

    public void Env(string name, string? value)
    {
        // Only the first original value is recorded, so repeated calls still restore what the
        // variable was before the test.
        if (!_env.ContainsKey(name)) _env[name] = Environment.GetEnvironmentVariable(name);
        Environment.SetEnvironmentVariable(name, value);
    }

    /// <summary>A temp copy of the stand-in's package list, named by APPX_PACKAGES.</summary>
    public string Packages()
    {
        var file = Path.Combine(Temp, "packages.json");
        File.Copy(Path.Combine(Repo, "stubs", "packages.json"), file);
        Env("APPX_PACKAGES", file);
        return file;
    }

    /// <summary>An executable script under Temp that adds its arguments as a line to Temp/arguments.</summary>
    public string Script(string name)
    {
        var file = Path.Combine(Temp, name);
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        // "$@" writes all arguments on one line. Temp is quoted with single quotes for the shell.
        File.WriteAllText(file, $"#!/bin/sh\necho \"$@\" >> '{Temp}/arguments'\n");
        // The script must be executable for it to be started as an uninstaller.
        Process.Start(new ProcessStartInfo("chmod", $"+x \"{file}\"") { UseShellExecute = false })!.WaitForExit();
        return file;
    }

    /// <summary>
    /// Polls every 50 ms and returns false once more than 10 seconds have passed without success.
    /// </summary>
    public static bool WaitFor(Func<bool> done)
    {
        for (var watch = Stopwatch.StartNew(); !done(); Thread.Sleep(50))
            if (watch.ElapsedMilliseconds > 10000) return false;
        return true;
    }

    public void Dispose()
    {
        // The language is read from the snapshot before the shared object is changed, so Choose
        // can restore it.
        var language = JsonConvert.DeserializeObject<AppSettings>(_settings)!.Language;
        // These collections are cleared first because JsonConvert.PopulateObject adds to existing
        // collections rather than replacing them. Otherwise, ignored names and keys added by a
        // test would survive.
        AppSettings.Current.Ignored.Clear();
        AppSettings.Current.ApiKeys.Clear();
        JsonConvert.PopulateObject(_settings, AppSettings.Current);
        Loc.Choose(language);
        // A null snapshot means the file did not exist, so it is deleted; otherwise its old bytes
        // are written back.
        foreach (var pair in _files)
            if (pair.Value is null) File.Delete(pair.Key);
            else File.WriteAllBytes(pair.Key, pair.Value);
        if (!_recipes && Directory.Exists(Recipe.Folder)) Directory.Delete(Recipe.Folder, true);
        foreach (var pair in _env) Environment.SetEnvironmentVariable(pair.Key, pair.Value);
        foreach (var key in _keys) Registry.CurrentUser.DeleteSubKeyTree(key, false);
        Directory.Delete(Temp, true);
        // The restored files are to be read afresh by the next test.
        TweakDatabase.Forget();
    }

    private static string FindRepo()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(dir.FullName, "stubs"))) dir = dir.Parent ?? throw new DirectoryNotFoundException("stubs");
        return dir.FullName;
    }
}

/// <summary>A python3 server on a free 127.0.0.1 port, killed on dispose.</summary>
internal sealed class ChildServer : IDisposable
{
    /// <summary>
    /// The python process; Dispose kills it.
    /// </summary>
    private readonly Process _process;
    /// <summary>
    /// Chosen before the process starts and passed as its last argument.
    /// </summary>
    public int Port { get; } = FreePort();
    public string Url => $"http://127.0.0.1:{Port}/";

    public ChildServer(string arguments, string? aiKey = null)
    {
        // stderr is redirected so that server logs do not reach the test output.
        var start = new ProcessStartInfo("python3", $"{arguments} {Port}") { UseShellExecute = false, RedirectStandardError = true };
        if (aiKey is not null) start.EnvironmentVariables["AI_KEY"] = aiKey;
        _process = Process.Start(start)!;
        _process.ErrorDataReceived += delegate { };
        // Reading stderr asynchronously keeps the redirected pipe drained while the server runs.
        _process.BeginErrorReadLine();
        // Waits for the port to accept a connection; otherwise it kills the process and throws.
        if (Sandbox.WaitFor(Accepts)) return;
        Dispose();
        throw new TimeoutException($"python3 {start.Arguments} opened no port");
    }

    /// <summary>
    /// Binding to port 0 lets the system assign a free port, which is read and released again.
    /// </summary>
    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        try { return ((IPEndPoint)listener.LocalEndpoint).Port; } finally { listener.Stop(); }
    }

    /// <summary>
    /// A successful TCP connect means the server is listening. A refused connection shows up as
    /// SocketException.
    /// </summary>
    private bool Accepts()
    {
        try { using var client = new TcpClient(); client.Connect(IPAddress.Loopback, Port); return true; }
        catch (SocketException) { return false; }
    }

    public void Dispose()
    {
        // Kill throws InvalidOperationException when the process ended between the check and the
        // call, which is ignored.
        try { if (!_process.HasExited) _process.Kill(); } catch (InvalidOperationException) { }
        // Waits at most 5 seconds for the process to end before releasing it.
        _process.WaitForExit(5000);
        _process.Dispose();
    }
}
