using System.Text.Json;
using Avalonia;
using Avalonia.Headless;
using Launcher.App.ViewModels;
using Launcher.Core.Api;
using Microsoft.AspNetCore.Builder;
using Xunit;

[assembly: Avalonia.Headless.AvaloniaTestApplication(typeof(Launcher.Tests.TestEnv))]
// One stub server, one launcher.json and one process environment for all tests: run them one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Launcher.Tests;

/// <summary>The headless app, the stub API server on a free loopback port, and a throwaway user folder.</summary>
public static class TestEnv
{
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<Launcher.App.App>().UseSkia().WithInterFont()
            .UseHeadless(new AvaloniaHeadlessPlatformOptions { UseHeadlessDrawing = false });

    public static readonly string Temp = Directory.CreateTempSubdirectory("launcher-tests-").FullName;

    private static readonly Lazy<string> Data = new(() =>
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(dir.FullName, "stubs", "data"))) dir = dir.Parent!;
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Temp, "config"));
        Environment.SetEnvironmentVariable("STANDIN_GAME_SECONDS", "1");
        return Path.Combine(dir.FullName, "stubs", "data");
    });

    private static readonly Dictionary<TimeSpan, Uri> Servers = new();

    /// <summary>The stub server's base address; tokens live for the given time (an hour by default).</summary>
    public static Uri Server(TimeSpan? tokenLifetime = null)
    {
        var lifetime = tokenLifetime ?? TimeSpan.FromHours(1);
        lock (Servers)
        {
            if (Servers.TryGetValue(lifetime, out var url)) return url;
            var app = StubServer.Stub.StartAsync("http://127.0.0.1:0", Data.Value, lifetime).GetAwaiter().GetResult();
            return Servers[lifetime] = new Uri(app.Urls.First() + "/");
        }
    }

    public static ApiClient Api(TimeSpan? tokenLifetime = null) => new(new HttpClient(), Server(tokenLifetime));

    /// <summary>Points launcher.json at the stub server (or apiUrl) with a data folder of its own, as a fresh install.</summary>
    public static string Configure(string? dataDirName = null, string? apiUrl = null)
    {
        dataDirName ??= "launcher-" + Guid.NewGuid().ToString("N")[..8];
        File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "launcher.json"),
            JsonSerializer.Serialize(new { apiUrl = apiUrl ?? Server().ToString(), dataDirName }));
        return dataDirName;
    }

    public static async Task Until(Func<bool> condition, int seconds = 15)
    {
        var end = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.UtcNow > end) throw new TimeoutException("condition not met in time");
            await Task.Delay(25);
        }
    }
}

/// <summary>The window's side of the shell: records what the view model asks of it.</summary>
public sealed class FakeHost : IShellHost
{
    public List<string> Opened { get; } = new();
    public string? PickResult { get; set; }
    public int Minimized { get; private set; }

    public Task OpenUrlAsync(string url) { Opened.Add(url); return Task.CompletedTask; }
    public Task OpenFolderAsync(string path) { Opened.Add(path); return Task.CompletedTask; }
    public Task<string?> PickFolderAsync(string title, string? start) => Task.FromResult(PickResult);
    public Task<string?> PickFileAsync(string title) => Task.FromResult(PickResult);
    public void Minimize() => Minimized++;
    public void Restore() { }
    public (int W, int H)? PrimaryWorkArea() => null;
}
