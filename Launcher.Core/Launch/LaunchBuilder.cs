/*
 * Builds the command line that starts the game from a manifest, a session and launch options. It
 * picks the Java executable, fills the ${…} placeholders in the manifest's argument templates, and
 * then orders the arguments: heap limit, JVM arguments, classpath, main class, game arguments and
 * window flags. It throws LaunchException when the Java file does not exist.
 */
using Launcher.Core.Api;

namespace Launcher.Core.Launch;

/// <summary>Что нужно для запуска: папка сборки, память, своя Java, размер окна и подпись лаунчера.</summary>
public sealed record LaunchOptions(string Directory, int RamMb, string? JavaOverride, int? Width, int? Height, bool Fullscreen,
    string LauncherBrand, string LauncherVersion, string? ProjectUrl);

/// <summary>Готовая команда запуска игры.</summary>
public sealed record LaunchCommand(string Executable, IReadOnlyList<string> Arguments, string WorkingDirectory);

public sealed class LaunchException(string message, Exception? inner = null) : Exception(message, inner);

public static class LaunchBuilder
{
    /// <summary>
    /// Java — JavaOverride, если задана, иначе рантайм из манифеста в папке сборки. Шаблоны аргументов манифеста
    /// получают ${…} из сессии, папки и подписи лаунчера.
    /// </summary>
    public static LaunchCommand Build(Manifest manifest, Session session, LaunchOptions o)
    {
        // The override path is used as given and is not combined with the pack folder.
        var java = string.IsNullOrWhiteSpace(o.JavaOverride) ? Path.Combine(o.Directory, manifest.Java) : o.JavaOverride;
        if (!File.Exists(java)) throw new LaunchException($"Не найдена Java: {java}");

        var values = new Dictionary<string, string>
        {
            ["player_name"] = session.Profile.Name,
            ["player_id"] = session.Profile.Id,
            ["access_token"] = session.AccessToken,
            ["game_directory"] = o.Directory,
            ["launcher_name"] = o.LauncherBrand,
            ["launcher_version"] = o.LauncherVersion,
            ["project_url"] = o.ProjectUrl ?? "",
        };
        // Each pair replaces its placeholder in turn, and unknown placeholders stay as written.
        // For example, "--username ${player_name}" with the name "Steve" becomes "--username
        // Steve".
        string Fill(string template) => values.Aggregate(template, (s, v) => s.Replace("${" + v.Key + "}", v.Value));

        // RamMb 3072 gives -Xmx3072M.
        var args = new List<string> { $"-Xmx{o.RamMb}M" };
        args.AddRange(manifest.JvmArgs.Select(Fill));
        args.Add("-cp");
        // Each entry is rooted in the pack folder and joined with the platform separator, which is
        // ';' on Windows and ':' elsewhere.
        args.Add(string.Join(Path.PathSeparator, manifest.Classpath.Select(c => Path.Combine(o.Directory, c))));
        args.Add(manifest.MainClass);
        args.AddRange(manifest.GameArgs.Select(Fill));
        // Fullscreen takes precedence over size, and the size flags are added only when both width
        // and height are set.
        if (o.Fullscreen) args.Add("--fullscreen");
        else if (o.Width is { } w && o.Height is { } h) args.AddRange(["--width", w.ToString(), "--height", h.ToString()]);
        return new LaunchCommand(java, args, o.Directory);
    }
}
