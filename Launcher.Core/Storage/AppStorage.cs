using System.Text.Json;
using Launcher.Core.Api;

namespace Launcher.Core.Storage;

/// <summary>Адрес API и имя папки данных из launcher.json, лежащего рядом с программой.</summary>
public sealed record LauncherConfig(string ApiUrl, string DataDirName);

/// <summary>
/// Настройки пользователя. Порядок полей закреплён вызовами: (RamMb, Width, Height, LastPack, GameRoot,
/// JavaPath, Fullscreen, MinimizeOnLaunch, RememberMe, DiscordStatus).
/// </summary>
public sealed record UserSettings(int RamMb, int? Width, int? Height, string? LastPack, string? GameRoot, string? JavaPath,
    bool Fullscreen, bool MinimizeOnLaunch, bool RememberMe, bool DiscordStatus);

/// <summary>Файлы лаунчера в папке данных пользователя: настройки, кэш оформления и сессия.</summary>
public sealed class AppStorage
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) { WriteIndented = true };

    public AppStorage(string dataDirName)
    {
        Root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create), dataDirName);
        Directory.CreateDirectory(Root);
    }

    public string Root { get; }

    public string DefaultGameRoot => Path.Combine(Root, "game");

    public static LauncherConfig LoadConfig() =>
        JsonSerializer.Deserialize<LauncherConfig>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "launcher.json")), Json)
        ?? throw new InvalidDataException("launcher.json пуст");

    public UserSettings LoadSettings() =>
        Read<UserSettings>("settings.json") ?? new UserSettings(3072, null, null, null, null, null, false, true, true, true);

    public void SaveSettings(UserSettings settings) => Write("settings.json", settings);

    public Branding? LoadBranding() => Read<Branding>("branding.json");

    public void SaveBranding(Branding branding) => Write("branding.json", branding);

    public Session? LoadSession() => Read<Session>("session.json");

    public void SaveSession(Session session) => Write("session.json", session);

    public void ClearSession() => File.Delete(Path.Combine(Root, "session.json"));

    /// <summary>Повреждённый файл читается как отсутствующий.</summary>
    private T? Read<T>(string name) where T : class
    {
        var path = Path.Combine(Root, name);
        if (!File.Exists(path)) return null;
        try { return JsonSerializer.Deserialize<T>(File.ReadAllText(path), Json); }
        catch (JsonException) { return null; }
    }

    /// <summary>Пишется во временный файл и подменяет старый, чтобы сбой не оставил половину файла.</summary>
    private void Write<T>(string name, T value)
    {
        var path = Path.Combine(Root, name);
        File.WriteAllText(path + ".tmp", JsonSerializer.Serialize(value, Json));
        File.Move(path + ".tmp", path, overwrite: true);
    }
}
