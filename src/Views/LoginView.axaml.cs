/*
 * Avalonia login control that moves keyboard focus to its login text box once loaded.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace Launcher.App.Views;

public partial class LoginView : UserControl
{
    public LoginView()
    {
        InitializeComponent();
    }

    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        // Nothing is focused when no control named LoginBox is found.
        this.FindControl<TextBox>("LoginBox")?.Focus();
    }
}
