using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Markup.Xaml;
using Avalonia.Layout;
using Avalonia.Input;
using Avalonia.Media;
using Launcher.App.ViewModels;


#nullable disable

namespace Launcher.App.Views;

public partial class HomeView : UserControl
{
    private void InitializeComponent()
    {
        AvaloniaXamlLoader.Load(this);
    }

    /// <summary>
    /// Stacks the header, the divider and the section's packs in that order.
    /// </summary>
    private Control BuildPackSection()
    {
        var section = new StackPanel
        {
            Margin = new Thickness(0, 0, 0, 8)
        };

        var eyebrow = new TextBlock();
        section.Children.Add(eyebrow);
        eyebrow.Classes.Add("eyebrow");
        eyebrow.Bind(TextBlock.TextProperty, new Binding("Title"));
        eyebrow.Margin = new Thickness(6, 4, 0, 8);
        // The section's own DataContext holds Title and Packs, so the hide flags are read from the
        // DataContext of the element named Root, letting one setting drive every section.
        eyebrow.Bind(IsVisibleProperty, new Binding("DataContext.Display.ShowSectionTitles")
        {
            ElementName = "Root"
        });

        var separator = new Separator();
        section.Children.Add(separator);
        separator.Margin = new Thickness(12, 4, 12, 10);
        separator.Bind(IsVisibleProperty, new Binding("DataContext.Display.ShowSectionSeparators")
        {
            ElementName = "Root"
        });

        var packs = new ItemsControl();
        section.Children.Add(packs);
        packs.Bind(ItemsControl.ItemsSourceProperty, new Binding("Packs"));
        // The built control inherits the PackItem as DataContext.
        packs.ItemTemplate = new FuncDataTemplate<PackItem>((item, scope) => BuildPackItem());

        return section;
    }
}
