using System.Security.Cryptography;
using System.Text;

namespace Launcher.Core.Storage;

/// <summary>Кэш картинок по URL в папке cache/assets под Root.</summary>
public sealed class AssetCache(HttpClient http, string root)
{
    private readonly string _dir = Path.Combine(root, "cache", "assets");

    /// <summary>
    /// Путь к файлу: кэшированный, пока он моложе maxAge, иначе скачанный заново. Если скачать не вышло,
    /// отдаётся устаревшая копия, а без неё — null.
    /// </summary>
    public async Task<string?> GetAsync(string url, TimeSpan maxAge)
    {
        var name = Convert.ToHexStringLower(SHA1.HashData(Encoding.UTF8.GetBytes(url)));
        var path = Path.Combine(_dir, name + Path.GetExtension(new Uri(url).AbsolutePath));
        if (File.Exists(path) && DateTime.UtcNow - File.GetLastWriteTimeUtc(path) < maxAge) return path;
        try
        {
            var bytes = await http.GetByteArrayAsync(url);
            Directory.CreateDirectory(_dir);
            await File.WriteAllBytesAsync(path + ".tmp", bytes);
            File.Move(path + ".tmp", path, overwrite: true);
            return path;
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or IOException)
        {
            return File.Exists(path) ? path : null;
        }
    }

    /// <summary>Удаляет кэш и возвращает, сколько байт освободилось.</summary>
    public long Clear()
    {
        if (!Directory.Exists(_dir)) return 0;
        var freed = new DirectoryInfo(_dir).EnumerateFiles("*", SearchOption.AllDirectories).Sum(f => f.Length);
        Directory.Delete(_dir, recursive: true);
        return freed;
    }
}
