/*
 * Code-behind for a settings control that builds its item panels and templates in code and lets
 * the user pick an install folder. The constructor gives three item controls their panels and
 * templates. Each item becomes a button whose content and "selected" class are bound to the item,
 * and whose command is found by looking up the element named Root in this control's name scope.
 * The browse handler writes the chosen folder into the shell's draft settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Platform.Storage;
using Avalonia;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Layout;
using Launcher.App.ViewModels;

namespace Launcher.App.Views {
    public partial class SettingsView : UserControl {
        public SettingsView() {
            InitializeComponent();
            // Each template getter builds a new template object whenever it is read, so these
            // assignments run once, here.
            SectionList.ItemTemplate = SectionListItemTemplate;
            SectionTabs.ItemsPanel = SectionTabsPanel;
            SectionTabs.ItemTemplate = SectionTabTemplate;
            ResolutionOptions.ItemsPanel = OptionsPanel;
            ResolutionOptions.ItemTemplate = OptionTemplate;
        }

        private async void OnBrowseClick(object? sender, Avalonia.Interactivity.RoutedEventArgs e) {
            try {
                // The handler does nothing unless DataContext is a SettingsPage whose Shell.Draft
                // is not null.
                if (DataContext is SettingsPage { Shell.Draft: { } vm }) {
                    TopLevel? owner = TopLevel.GetTopLevel(this);
                    // With no top level or storage provider, the picker is never opened.
                    if (owner?.StorageProvider is IStorageProvider sp) {
                        IReadOnlyList<IStorageFolder>? folders = await sp.OpenFolderPickerAsync(new FolderPickerOpenOptions {
                            Title = "Select install folder",
                            AllowMultiple = false
                        });
                        // A null or empty result leaves GameRoot unchanged.
                        var folder = folders?.FirstOrDefault();
                        if (folder != null) {
                            // Uses the local path when there is one, otherwise the folder URI's
                            // LocalPath.
                            vm.GameRoot = folder.TryGetLocalPath() ?? folder.Path.LocalPath;
                        }
                    }
                }
            } catch {
                // ignore errors; keep UI responsive
            }
        }

        /// Разделы столбиком: кнопка прижата влево, снизу отступ.
        private IDataTemplate SectionListItemTemplate => new FuncDataTemplate<object>((_, _) =>
        {
            // The vertical list uses left alignment and a 4-pixel bottom gap, while tab buttons
            // keep their default layout.
            var button = SectionButton();
            button.HorizontalAlignment = HorizontalAlignment.Left;
            button.Margin = new Thickness(0, 0, 0, 4);
            return button;
        });

        /// Разделы в строку.
        private static ITemplate<Panel?> SectionTabsPanel => new FuncTemplate<Panel?>(() => HorizontalPanel(4));

        private IDataTemplate SectionTabTemplate => new FuncDataTemplate<object>((_, _) => SectionButton());

        /// Варианты значения в строку.
        private static ITemplate<Panel?> OptionsPanel => new FuncTemplate<Panel?>(() => HorizontalPanel(null));

        private IDataTemplate OptionTemplate => new FuncDataTemplate<object>((_, _) =>
            ItemButton("option", "IsSelected", "Label", "Shell.Draft.SelectResolutionCommand"));

        private Button SectionButton() => ItemButton("section", "IsSelected", "Title", "Shell.SelectSectionCommand");

        /// Команда берётся у страницы настроек, параметр — сам элемент.
        private Button ItemButton(string cls, string selectedPath, string contentPath, string commandPath)
        {
            var button = new Button();
            button.Classes.Add(cls);
            // Turns the "selected" style class on or off to match the item's IsSelected value.
            button.BindClass("selected", new Binding(selectedPath), null);
            button.Bind(ContentControl.ContentProperty, new Binding(contentPath));
            // The path is read from Root's DataContext, so "Shell.SelectSectionCommand" becomes
            // Root.DataContext.Shell.SelectSectionCommand.
            button.Bind(Button.CommandProperty, new Binding("DataContext." + commandPath)
            {
                ElementName = "Root",
                NameScope = new WeakReference<INameScope?>(NameScope.GetNameScope(this)),
            });
            button.Bind(Button.CommandParameterProperty, new Binding());
            return button;
        }

        private static StackPanel HorizontalPanel(double? spacing)
        {
            var panel = new StackPanel();
            // Template priority lets a local value set later take precedence over these defaults.
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.Template);
            // Passing null leaves spacing at its default, which is what the options panel does.
            if (spacing is { } s)
                panel.SetValue(StackPanel.SpacingProperty, s, BindingPriority.Template);
            return panel;
        }
    }
}
