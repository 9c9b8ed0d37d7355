using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Platform.Storage;
using Launcher.App.ViewModels;

namespace Launcher.App.Views {
    public partial class SettingsView : UserControl {
        public SettingsView() {
            InitializeComponent();
        }

        private async void OnBrowseClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e) {
            try {
                if (DataContext is SettingsViewModel vm) {
                    TopLevel? owner = TopLevel.GetTopLevel(this);
                    // GetTopLevel returns null while the view is detached, so no picker opens
                    // then.
                    if (owner?.StorageProvider is IStorageProvider sp) {
                        IReadOnlyList<IStorageFolder>? folders = await sp.OpenFolderPickerAsync(new FolderPickerOpenOptions {
                            Title = "Select install folder",
                            AllowMultiple = false
                        });
                        // A null or empty result leaves InstallDir unchanged.
                        var folder = folders?.FirstOrDefault();
                        if (folder != null) {
                            // Falls back to the URI's LocalPath when TryGetLocalPath returns null.
                            vm.InstallDir = folder.TryGetLocalPath() ?? folder.Path.LocalPath;
                        }
                    }
                }
            } catch {
                // ignore errors; keep UI responsive
            }
        }
    }
}
