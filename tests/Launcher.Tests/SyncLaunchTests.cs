/*
 * Tests file synchronization and game launch using manifests fetched from the test API. FileSync
 * fills a fresh folder and replaces files whose content changed. It deletes unknown files only
 * inside the folders the manifest manages, and it rejects downloads whose SHA-1 does not match.
 * The launch tests sync the arena pack first and check the command LaunchBuilder fills from the
 * manifest templates. They then run it through GameProcess to check token masking in the log and
 * test GameWindow.Fit's sizing rule.
 */
using Launcher.Core.Api;
using Launcher.Core.Launch;
using Launcher.Core.Sync;
using Xunit;

namespace Launcher.Tests;

public class FileSyncTests
{
    /// <summary>
    /// Reports is static and shared by every test in the class. Inline records synchronously,
    /// unlike Progress&lt;T&gt;, which posts to a captured context or the thread pool.
    /// </summary>
    private static readonly List<SyncProgress> Reports = new();
    private static readonly IProgress<SyncProgress> Progress = new Inline(Reports.Add);

    /// <summary>
    /// Every call gets a new folder under the temp root, so tests never share files.
    /// </summary>
    private static async Task<(Manifest, string)> TechnoAsync() =>
        (await TestEnv.Api().GetManifestAsync("techno", "linux", default), Path.Combine(TestEnv.Temp, "sync-" + Guid.NewGuid().ToString("N")));

    [Fact]
    public async Task EmptyFolderIsFilledAndASyncedOneLeftAlone()
    {
        var (manifest, dir) = await TechnoAsync();
        var sync = new FileSync(new HttpClient());

        // The result counts files downloaded and files removed: three fetched into the empty
        // folder and none deleted.
        Assert.Equal(new SyncResult(3, 0), await sync.SyncAsync(dir, manifest.Files, Progress, default));
        // The bundled java binary must get the user-execute bit so it can be started directly.
        Assert.True(File.GetUnixFileMode(Path.Combine(dir, "runtime/bin/java")).HasFlag(UnixFileMode.UserExecute));
        Assert.Equal(["check", "download", "done"], Reports.Select(r => r.Stage).Distinct());
        // The last download report covers every byte listed in the manifest.
        Assert.Equal(manifest.Files.Sum(f => f.Size), Reports.Last(r => r.Stage == "download").BytesDone);

        // A second run finds every hash matching, so nothing is fetched or removed.
        Assert.Equal(new SyncResult(0, 0), await sync.SyncAsync(dir, manifest.Files, Progress, default));
    }

    [Fact]
    public async Task ChangedFileIsReplacedAndExtraOneRemovedOnlyInManagedFolders()
    {
        var (manifest, dir) = await TechnoAsync();
        var sync = new FileSync(new HttpClient());
        await sync.SyncAsync(dir, manifest.Files, Progress, default);
        var jar = Path.Combine(dir, "mods/industry.jar");
        var original = File.ReadAllText(jar);
        File.WriteAllText(jar, "changed by hand");
        File.WriteAllText(Path.Combine(dir, "mods/extra.jar"), "not in the manifest");
        Directory.CreateDirectory(Path.Combine(dir, "saves"));
        File.WriteAllText(Path.Combine(dir, "saves/world.dat"), "a save");

        // One download replaces the edited jar and one delete drops extra.jar from mods. Saves
        // lies outside the managed folders, so world.dat stays.
        Assert.Equal(new SyncResult(1, 1), await sync.SyncAsync(dir, manifest.Files, Progress, default));
        Assert.Equal(original, File.ReadAllText(jar));
        Assert.False(File.Exists(Path.Combine(dir, "mods/extra.jar")));
        Assert.True(File.Exists(Path.Combine(dir, "saves/world.dat")));
    }

    [Fact]
    public async Task HashMismatchThrowsAndLeavesNoFile()
    {
        var (manifest, dir) = await TechnoAsync();
        // Replacing the expected SHA-1 for one jar guarantees a mismatch.
        var files = manifest.Files.Select(f => f.Path == "mods/industry.jar" ? f with { Sha1 = new string('0', 40) } : f).ToList();

        await Assert.ThrowsAsync<SyncException>(() => new FileSync(new HttpClient()).SyncAsync(dir, files, Progress, default));
        // The rejected download must not remain in mods, not even partially.
        Assert.Empty(Directory.GetFiles(Path.Combine(dir, "mods")));
    }

    private sealed class Inline(Action<SyncProgress> report) : IProgress<SyncProgress>
    {
        public void Report(SyncProgress value) => report(value);
    }
}

public class LaunchTests
{
    /// <summary>
    /// The token is distinctive so the log test can prove it was masked, and the MaxValue expiry
    /// keeps the session valid.
    /// </summary>
    private static readonly Session Session = new("secret-token-42", "r", DateTimeOffset.MaxValue, new SessionProfile("p-steve", "Steve"));

    private static async Task<(Manifest, LaunchOptions)> ArenaAsync()
    {
        var manifest = await TestEnv.Api().GetManifestAsync("arena", "linux", default);
        var dir = Path.Combine(TestEnv.Temp, "game-" + Guid.NewGuid().ToString("N"));
        await new FileSync(new HttpClient()).SyncAsync(dir, manifest.Files, new Progress<SyncProgress>(), default);
        // The options are 4096 MB, no Java override, a 1920×1080 window, and the brand, version
        // and site values that the templates substitute.
        return (manifest, new LaunchOptions(dir, 4096, null, 1920, 1080, false, "brand", "1.2.3", "http://site.test"));
    }

    [Fact]
    public async Task BuildFillsTheManifestTemplates()
    {
        var (manifest, options) = await ArenaAsync();
        var cmd = LaunchBuilder.Build(manifest, Session, options);

        // Without an override, the executable is the runtime bundled in the pack.
        Assert.Equal(Path.Combine(options.Directory, "runtime/bin/java"), cmd.Executable);
        Assert.Equal(options.Directory, cmd.WorkingDirectory);
        Assert.Equal(["-Xmx4096M", "-Dlauncher.brand=brand", "-Dlauncher.version=1.2.3", "-cp", Path.Combine(options.Directory, "game/client.jar"),
            "net.stub.arena.Main", "--username", "Steve", "--uuid", "p-steve", "--accessToken", "secret-token-42",
            "--gameDir", options.Directory, "--site", "http://site.test", "--width", "1920", "--height", "1080"], cmd.Arguments);

        // Fullscreen drops the width and height pair and appends --fullscreen, while an existing
        // override path replaces the bundled Java.
        var fullscreen = LaunchBuilder.Build(manifest, Session, options with { Fullscreen = true, JavaOverride = "/bin/sh" });
        Assert.Equal("/bin/sh", fullscreen.Executable);
        Assert.Equal("--fullscreen", fullscreen.Arguments[^1]);
        Assert.DoesNotContain("--width", fullscreen.Arguments);

        // An override path that does not exist is refused at build time.
        Assert.Throws<LaunchException>(() => LaunchBuilder.Build(manifest, Session, options with { JavaOverride = "/no/such/java" }));
    }

    [Fact]
    public async Task GameOutputIsLoggedWithTheTokenMasked()
    {
        var (manifest, options) = await ArenaAsync();
        using var game = GameProcess.Start(LaunchBuilder.Build(manifest, Session, options), Session);
        await game.WaitForExitAsync();
        // Output reaches the log asynchronously, so the test waits until the game's last line has
        // been written.
        await TestEnv.Until(() => File.ReadAllText(Path.Combine(options.Directory, "logs/launcher-latest.log")).Contains("bye"));

        var log = File.ReadAllText(Path.Combine(options.Directory, "logs/launcher-latest.log"));
        Assert.Contains("--accessToken", log);
        // The token's value is replaced by asterisks, while its flag name stays readable.
        Assert.Contains("********", log);
        Assert.DoesNotContain(Session.AccessToken, log);
        // A missing executable is reported as LaunchException.
        Assert.Throws<LaunchException>(() => GameProcess.Start(new LaunchCommand("/no/such/java", [], options.Directory), Session));
    }

    [Fact]
    public void FitKeepsWhatFitsAndMaximizesWhatDoesNot()
    {
        // With no work area known, the requested size is kept as is.
        Assert.Equal(new WindowFit(2560, 1440, false), GameWindow.Fit(2560, 1440, null, null));
        Assert.Equal(new WindowFit(1280, 720, false), GameWindow.Fit(1280, 720, 1920, 1040));
        // A size larger than the 1920×1040 work area is clamped to it and flagged to maximize.
        Assert.Equal(new WindowFit(1920, 1040, true), GameWindow.Fit(2560, 1440, 1920, 1040));
    }
}
