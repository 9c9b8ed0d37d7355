using System.Threading.Tasks;

namespace Launcher.App.ViewModels;

public interface IShellHost
{
    Task OpenUrlAsync(string url);
    Task OpenFolderAsync(string path);
    /// <summary>
    /// The start folder may be null, and callers must handle a null result.
    /// </summary>
    Task<string?> PickFolderAsync(string title, string? start);
    /// <summary>
    /// Callers must handle a null result here too.
    /// </summary>
    Task<string?> PickFileAsync(string title);
    /// Hides the window.
    void Minimize();
    /// Brings the window forward after being minimized.
    void Restore();
    /// Primary screen's working area; null when the platform can't supply it.
    (int W, int H)? PrimaryWorkArea();
}
