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
        void Write(string? line)
        {
            if (line is null) return;
            lock (log) log.WriteLine(line.Replace(session.AccessToken, "********"));
        }
        process.OutputDataReceived += (_, e) => Write(e.Data);
        process.ErrorDataReceived += (_, e) => Write(e.Data);
        process.Exited += (_, _) => { process.WaitForExit(); lock (log) log.Dispose(); };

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
