using System.Net.Http;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Launcher.App.Services;
using Launcher.Core.Models;

namespace Launcher.App.Views;

public partial class HomeView : UserControl
{
    public HomeView()
    {
        // Must run first in the constructor; builds the controls defined in markup.
        InitializeComponent();
    }
}
