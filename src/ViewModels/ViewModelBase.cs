/*
 * Base class giving view models PropertyChanged notification for stored and computed properties.
 */
using System.ComponentModel;

namespace Launcher.App.ViewModels;

public abstract class ViewModelBase : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// The name defaults to the calling property, and the bool result lets callers raise dependent
    /// properties only after a real change.
    /// </summary>
    protected bool Set<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string? name = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value)) return false;
        field = value;
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        return true;
    }

    /// Для свойств, которые вычисляются из других и своих сеттеров не имеют.
    protected void Raise(params string[] names)
    {
        foreach (var n in names) PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
    }
}
