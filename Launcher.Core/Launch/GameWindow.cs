using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Launcher.Core.Launch;

/// <summary>Размер окна игры; Maximize — развернуть окно на весь экран.</summary>
public sealed record WindowFit(int? Width, int? Height, bool Maximize);

public static class GameWindow
{
    /// <summary>
    /// Размер, который помещается в рабочую область, остаётся; больший ужимается до неё и окно разворачивается.
    /// Без известной области размер остаётся как есть. Не заданный размер — это 1280×720.
    /// </summary>
    public static WindowFit Fit(int? width, int? height, int? areaWidth, int? areaHeight)
    {
        if (areaWidth is not { } aw || areaHeight is not { } ah) return new WindowFit(width, height, false);
        if ((width ?? 1280) <= aw && (height ?? 720) <= ah) return new WindowFit(width, height, false);
        return new WindowFit(Math.Min(width ?? 1280, aw), Math.Min(height ?? 720, ah), true);
    }

    /// <summary>
    /// Ждёт главное окно игры, даёт ему заголовок и разворачивает, если просили. Работает только в Windows,
    /// через user32; на других системах сразу возвращается.
    /// </summary>
    public static async Task RenameWhenShownAsync(Process process, string title, bool maximize, CancellationToken ct)
    {
        if (!OperatingSystem.IsWindows()) return;
        for (var i = 0; i < 240 && !ct.IsCancellationRequested; i++)
        {
            try
            {
                process.Refresh();
                if (process.HasExited) return;
                var handle = process.MainWindowHandle;
                if (handle != IntPtr.Zero)
                {
                    SetWindowText(handle, title);
                    if (maximize) ShowWindow(handle, 3); // SW_MAXIMIZE
                    return;
                }
            }
            catch (InvalidOperationException) { return; }
            await Task.Delay(500, CancellationToken.None);
        }
    }

    [DllImport("user32.dll", EntryPoint = "SetWindowTextW", CharSet = CharSet.Unicode)]
    private static extern bool SetWindowText(IntPtr hWnd, string text);

    [DllImport("user32.dll")]
    private static extern bool ShowWindow(IntPtr hWnd, int cmd);
}
