/*
 * Adapts synchronous delegates to ICommand; with no canRun it is always executable, and Refresh
 * must be called to re-query availability.
 */
using System.Windows.Input;

namespace Launcher.App.ViewModels;

public sealed class RelayCommand(Action<object?> run, Func<object?, bool>? canRun = null) : ICommand
{
    public event EventHandler? CanExecuteChanged;
    public bool CanExecute(object? p) => canRun?.Invoke(p) ?? true;
    public void Execute(object? p) => run(p);
    public void Refresh() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
}
