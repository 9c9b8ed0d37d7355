/*
 * Hosts the launcher's main window and the shell services its view model calls through IShellHost.
 * These services are opening links and folders, showing folder and file pickers, minimizing,
 * restoring, and reporting the primary screen's work area. The window draws its own title bar, so
 * dragging, double-click maximize and the window buttons are wired here. Every resize, and every
 * new DataContext, passes the current size to MainViewModel.UpdateLayout. Escape calls the view
 * model's Back.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using Avalonia.VisualTree;
using Launcher.App.ViewModels;

namespace Launcher.App;

public partial class MainWindow : Window, IShellHost
{
    public MainWindow()
    {
        InitializeComponent();

        // On macOS the system window buttons are kept and the custom ones hidden. The title
        // content shifts 80 units right so it clears the system buttons on the left.
        if (OperatingSystem.IsMacOS())
        {
            ExtendClientAreaChromeHints = Avalonia.Platform.ExtendClientAreaChromeHints.PreferSystemChrome;
            WindowButtons.IsVisible = false;
            TitleGrid.Margin = new Thickness(80, 0, 14, 0);
        }

        var bar = this.FindControl<Border>("TitleBar")!;
        bar.PointerPressed += OnTitlePressed;
        bar.DoubleTapped += (_, _) => ToggleMaximize();
        SizeChanged += (_, e) => (DataContext as MainViewModel)?.UpdateLayout(e.NewSize.Width, e.NewSize.Height);
        KeyDown += (_, e) => { if (e.Key == Key.Escape) (DataContext as MainViewModel)?.Back(); };
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        // Bounds is still zero before the first layout pass, so the declared Width and Height
        // stand in until the window has been measured.
        base.OnDataContextChanged(e);
        (DataContext as MainViewModel)?.UpdateLayout(Bounds.Width > 0 ? Bounds.Width : Width,
            Bounds.Height > 0 ? Bounds.Height : Height);
    }

    private void OnTitlePressed(object? sender, PointerPressedEventArgs e)
    {
        // A press on a button, or inside one, is ignored so the button still gets its click
        // instead of starting a drag.
        if ((e.Source as Visual)?.FindAncestorOfType<Button>(includeSelf: true) is not null) return;
        // Only a single left click starts a drag; the second click of a double click is left to
        // DoubleTapped, which toggles maximize.
        if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed && e.ClickCount == 1)
            BeginMoveDrag(e);
    }

    private void ToggleMaximize() =>
        WindowState = WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;

    private void OnMinimize(object? sender, RoutedEventArgs e) => WindowState = WindowState.Minimized;
    private void OnMaximize(object? sender, RoutedEventArgs e) => ToggleMaximize();
    private void OnClose(object? sender, RoutedEventArgs e) => Close();

    public async Task OpenUrlAsync(string url) => await Launcher.LaunchUriAsync(new Uri(url));

    public async Task OpenFolderAsync(string path)
    {
        // A path that is not an existing directory is silently ignored.
        if (System.IO.Directory.Exists(path))
            await Launcher.LaunchDirectoryInfoAsync(new System.IO.DirectoryInfo(path));
    }

    public async Task<string?> PickFolderAsync(string title, string? start)
    {
        var options = new FolderPickerOpenOptions { Title = title, AllowMultiple = false };
        // The start folder is only suggested when it exists. The result is null on cancel or when
        // the chosen item has no local path.
        if (start is not null && System.IO.Directory.Exists(start))
            options.SuggestedStartLocation = await StorageProvider.TryGetFolderFromPathAsync(start);
        var res = await StorageProvider.OpenFolderPickerAsync(options);
        return res.Count > 0 ? res[0].TryGetLocalPath() : null;
    }

    public async Task<string?> PickFileAsync(string title)
    {
        var res = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions { Title = title, AllowMultiple = false });
        return res.Count > 0 ? res[0].TryGetLocalPath() : null;
    }

    public void Minimize() => WindowState = WindowState.Minimized;

    public void Restore()
    {
        // Only a minimized window is set back to Normal; a maximized one keeps its state and is
        // just activated.
        if (WindowState == WindowState.Minimized) WindowState = WindowState.Normal;
        Activate();
    }

    public (int W, int H)? PrimaryWorkArea()
    {
        var s = Screens.Primary;
        // WorkingArea is in physical pixels and is divided by Scaling to give device-independent
        // units; for example, 2880×1800 at scaling 2 gives 1440×900.
        if (s is null || s.Scaling <= 0) return null;
        return ((int)(s.WorkingArea.Width / s.Scaling), (int)(s.WorkingArea.Height / s.Scaling));
    }
}
