using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.VisualTree;
using Launcher.App.ViewModels;

namespace Launcher.App.Views;

/// <summary>
/// Home view: left pane-styled switcher of pack tiles.
/// </summary>
public partial class HomeView : UserControl
{
    public HomeView()
    {
        // Loads the XAML, whose tiles reach the Switcher through the element named Root.
        InitializeComponent();
    }
}
