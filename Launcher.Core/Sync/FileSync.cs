/*
 * Brings a pack folder in line with a manifest in three passes. It checks every listed file,
 * downloads those that are missing or differ, then deletes unlisted files under the manifest's
 * top-level folders. Progress is reported with stage check, download and done. A download lands in
 * a .part file and replaces the target only after its size and SHA-1 both match. If a run is
 * cancelled, files already replaced stay in place, and the next run skips them.
 */
using System.Security.Cryptography;
using Launcher.Core.Api;

namespace Launcher.Core.Sync;

/// <summary>Ход синхронизации: Stage "check", "download", затем "done".</summary>
public sealed record SyncProgress(string Stage, int FilesDone, int FilesTotal, long BytesDone, long BytesTotal);

public sealed record SyncResult(int Downloaded, int Removed);

public sealed class SyncException(string message, Exception? inner = null) : Exception(message, inner);

/// <summary>Приводит папку сборки к списку файлов манифеста.</summary>
public sealed class FileSync(HttpClient http)
{
    /// <summary>
    /// Сверяет файлы на диске по SHA-1, докачивает недостающие и изменённые, проверяя размер и хеш до того, как
    /// файл встанет на место, и удаляет лишние — только в папках, где лежат файлы манифеста, так что сохранения,
    /// логи и опции остаются.
    /// </summary>
    public async Task<SyncResult> SyncAsync(string dir, IReadOnlyList<ManifestFile> files, IProgress<SyncProgress> progress, CancellationToken ct)
    {
        // An absolute root makes the paths built by Local comparable with what
        // Directory.EnumerateFiles returns in RemoveExtra.
        var root = Path.GetFullPath(dir);
        Directory.CreateDirectory(root);

        var stale = new List<ManifestFile>();
        for (var i = 0; i < files.Count; i++)
        {
            ct.ThrowIfCancellationRequested();
            var f = files[i];
            var path = Local(root, f.Path);
            // MatchesAsync compares the size first, so a file of the wrong length is marked stale
            // without being hashed.
            if (!File.Exists(path) || !await MatchesAsync(path, f, ct))
                stale.Add(f);
            else SetExecutable(path, f.Executable);
            progress.Report(new SyncProgress("check", i + 1, files.Count, 0, 0));
        }

        // total counts only stale bytes, so the bar measures the download, not the whole pack.
        // Example: stale files of 1000 and 500 bytes give 1500.
        long total = stale.Sum(f => f.Size), done = 0;
        progress.Report(new SyncProgress("download", 0, stale.Count, 0, total));
        for (var i = 0; i < stale.Count; i++)
        {
            var f = stale[i];
            var path = Local(root, f.Path);
            var temp = path + ".part";
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            try
            {
                using (var response = await http.GetAsync(f.Url, HttpCompletionOption.ResponseHeadersRead, ct))
                {
                    response.EnsureSuccessStatusCode();
                    await using var input = await response.Content.ReadAsStreamAsync(ct);
                    await using var output = File.Create(temp);
                    var buffer = new byte[81920];
                    int read;
                    while ((read = await input.ReadAsync(buffer, ct)) > 0)
                    {
                        await output.WriteAsync(buffer.AsMemory(0, read), ct);
                        done += read;
                        // FilesDone stays at i, the count of finished files, while the byte count
                        // climbs within the current file.
                        progress.Report(new SyncProgress("download", i, stale.Count, done, total));
                    }
                }

                // A mismatch throws SyncException, and the finally block removes the temp file.
                if (!await MatchesAsync(temp, f, ct))
                    throw new SyncException($"Файл {f.Path} пришёл повреждённым. Попробуйте ещё раз.");
                // The old copy is replaced by a single move, so a failed download never leaves a
                // half-written target.
                File.Move(temp, path, overwrite: true);
                SetExecutable(path, f.Executable);
            }
            catch (HttpRequestException ex)
            {
                throw new SyncException($"Не удалось скачать {f.Path}: {ex.Message}", ex);
            }
            finally
            {
                // After a successful move the .part no longer exists, and deleting a missing file
                // does nothing. On any failure, including cancellation, it removes the partial
                // download.
                File.Delete(temp);
            }
        }

        var removed = RemoveExtra(root, files);
        progress.Report(new SyncProgress("done", files.Count, files.Count, total, total));
        return new SyncResult(stale.Count, removed);
    }

    /// <summary>Папки верхнего уровня, в которых есть файлы манифеста, принадлежат ему; остальное не трогаем.</summary>
    private static int RemoveExtra(string root, IReadOnlyList<ManifestFile> files)
    {
        var listed = files.Select(f => Local(root, f.Path)).ToHashSet(StringComparer.Ordinal);
        var removed = 0;
        // Only paths with a folder part count. For mods/a.jar and config/x.cfg the managed folders
        // are mods and config. A file directly in root, such as options.txt, adds none, so nothing
        // directly in root is ever removed. Backslashes are normalised first.
        foreach (var top in files.Select(f => f.Path.Replace('\\', '/').Split('/')).Where(p => p.Length > 1).Select(p => p[0]).Distinct())
        {
            var managed = Path.Combine(root, top);
            if (!Directory.Exists(managed)) continue;
            // ToList takes the listing in full before any file is deleted.
            foreach (var path in Directory.EnumerateFiles(managed, "*", SearchOption.AllDirectories).ToList())
            {
                // Ordinal match on full paths: a file whose name differs from a listed one only in
                // letter case is deleted.
                if (listed.Contains(path)) continue;
                File.Delete(path);
                removed++;
            }
        }
        return removed;
    }

    private static string Local(string root, string relative) => Path.GetFullPath(Path.Combine(root, relative));

    /// <summary>Размер и SHA-1 файла совпадают с манифестом.</summary>
    private static async Task<bool> MatchesAsync(string path, ManifestFile f, CancellationToken ct)
    {
        if (new FileInfo(path).Length != f.Size) return false;
        await using var stream = File.OpenRead(path);
        // ToHexString gives upper case and the comparison ignores case, so the manifest's SHA-1
        // may be in either case.
        return Convert.ToHexString(await SHA1.HashDataAsync(stream, ct)).Equals(f.Sha1, StringComparison.OrdinalIgnoreCase);
    }

    private static void SetExecutable(string path, bool executable)
    {
        if (!executable || OperatingSystem.IsWindows()) return;
        File.SetUnixFileMode(path, File.GetUnixFileMode(path) | UnixFileMode.UserExecute | UnixFileMode.GroupExecute | UnixFileMode.OtherExecute);
    }
}
