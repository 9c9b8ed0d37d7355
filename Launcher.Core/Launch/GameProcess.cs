/*
 * Starts the game from a LaunchCommand and copies its stdout and stderr line by line into a log,
 * with the session's access token masked. Both redirected streams feed one local Write function.
 * The writer closes only after each stream has sent its end-of-stream null, so late lines from
 * either stream are not lost.
 */
using System.ComponentModel;
using System.Diagnostics;
using Launcher.Core.Api;

namespace Launcher.Core.Launch;

public static class GameProcess
{
    /// <summary>
    /// Запускает игру в папке сборки; её вывод идёт в logs/launcher-latest.log, токен доступа в нём скрыт.
    /// </summary>
    public static Process Start(LaunchCommand cmd, Session session)
    {
        var logs = Path.Combine(cmd.WorkingDirectory, "logs");
        Directory.CreateDirectory(logs);
        // append: false truncates the previous run's log.
        var log = new StreamWriter(Path.Combine(logs, "launcher-latest.log"), append: false) { AutoFlush = true };

        var info = new ProcessStartInfo(cmd.Executable)
        {
            WorkingDirectory = cmd.WorkingDirectory,
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        foreach (var a in cmd.Arguments) info.ArgumentList.Add(a);

        var process = new Process { StartInfo = info, EnableRaisingEvents = true };
        // Each stream ends with a null line; the log closes when both have ended.
        var open = 2;
        void Write(string? line)
        {
            // The lock also guards the open counter, since the two handlers can run on different
            // threads.
            lock (log)
            {
                if (line is not null) log.WriteLine(line.Replace(session.AccessToken, "********"));
                else if (--open == 0) log.Dispose();
            }
        }
        process.OutputDataReceived += (_, e) => Write(e.Data);
        process.ErrorDataReceived += (_, e) => Write(e.Data);

        try
        {
            process.Start();
        }
        catch (Win32Exception ex)
        {
            log.Dispose();
            throw new LaunchException("Не удалось запустить игру: " + ex.Message, ex);
        }
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        return process;
    }
}
