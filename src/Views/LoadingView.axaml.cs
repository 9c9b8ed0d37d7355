/*
 * Code-behind for LoadingView; it only loads the XAML.
 */
using Avalonia.Controls;

namespace Launcher.App.Views;

public partial class LoadingView : UserControl
{
    public LoadingView() => InitializeComponent();
}
