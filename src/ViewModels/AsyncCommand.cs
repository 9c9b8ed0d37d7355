/*
 * Wraps an async delegate as an ICommand that reports itself unavailable while a run is in
 * progress, raising CanExecuteChanged when a run starts and ends.
 */
using System.Windows.Input;

namespace Launcher.App.ViewModels;

/// Не запускается повторно, пока предыдущий запуск не завершён.
public sealed class AsyncCommand(Func<Task> run, Func<bool>? canRun = null) : ICommand
{
    private bool _running;

    public event EventHandler? CanExecuteChanged;
    /// <summary>
    /// A null canRun counts as allowed, since null != false.
    /// </summary>
    public bool CanExecute(object? _ = null) => !_running && canRun?.Invoke() != false;
    public void Refresh() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);

    public async void Execute(object? _ = null)
    {
        _running = true;
        Refresh();
        try { await run(); }
        finally { _running = false; Refresh(); }
    }
}
