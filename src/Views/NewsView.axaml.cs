/*
 * Code-behind for NewsView; it only loads the XAML.
 */
using Avalonia.Controls;

namespace Launcher.App.Views;

public partial class NewsView : UserControl
{
    public NewsView() => InitializeComponent();
}
