using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;

namespace Launcher.App.Views;

public partial class HomeView : UserControl
{
    private partial class XamlClosure_3
    {
        internal static StackPanel Build_3(IServiceProvider serviceProvider)
        {
            var panel = new StackPanel();
            panel.BeginInit();
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal, BindingPriority.LocalValue);
            panel.SetValue(StackPanel.SpacingProperty, 3.0, BindingPriority.LocalValue);
            panel.EndInit();
            return panel;
        }

        internal static Border Build_4(IServiceProvider serviceProvider)
        {
            var indicator = new Border();
            indicator.BeginInit();
            indicator.Width = 14.0;
            indicator.Height = 3.0;
            // A radius of 1.5 is half the 3.0 height, which fully rounds both ends.
            indicator.CornerRadius = new CornerRadius(1.5, 1.5, 1.5, 1.5);
            // An empty Binding takes the item itself as the source, so each item in this strip
            // must be a brush (or something convertible to one).
            indicator.Bind(Border.BackgroundProperty, new Binding());
            indicator.EndInit();
            return indicator;
        }

        internal static UniformGrid Build_5(IServiceProvider serviceProvider)
        {
            var grid = new UniformGrid();
            grid.BeginInit();
            grid.SetValue(UniformGrid.RowsProperty, 1, BindingPriority.LocalValue);
            // The item's DataContext is the card, so the count is read from the element named
            // "Root" instead. One row with Links.Count columns gives each card one equal-width
            // column.
            grid.Bind(UniformGrid.ColumnsProperty, new Binding("DataContext.Links.Count")
            {
                ElementName = "Root",
                NameScope = new WeakReference<INameScope?>(serviceProvider.GetService(typeof(INameScope)) as INameScope)
            });
            grid.EndInit();
            return grid;
        }

        internal static Button Build_6(IServiceProvider serviceProvider)
        {
            var button = new Button();
            button.BeginInit();
            button.Classes.Add("news");
            // The command lives on Root's DataContext, not on the card, so it is resolved by
            // element name.
            button.Bind(Button.CommandProperty, new Binding("DataContext.Links.OpenCommand")
            {
                ElementName = "Root",
                NameScope = new WeakReference<INameScope?>(serviceProvider.GetService(typeof(INameScope)) as INameScope)
            });
            // The card itself is passed to OpenCommand as its parameter.
            button.Bind(Button.CommandParameterProperty, new Binding());
            button.HorizontalAlignment = HorizontalAlignment.Stretch;
            ToolTip.SetTip(button, "Открыть на сайте");

            var content = new StackPanel();
            content.BeginInit();
            button.Content = content;
            content.Spacing = 7.0;

            var chip = new Border();
            chip.BeginInit();
            content.Children.Add(chip);
            chip.Classes.Add("chip");
            chip.Height = 20.0;
            chip.Padding = new Thickness(8.0, 0.0, 8.0, 0.0);
            chip.Bind(Border.BackgroundProperty, new Binding("Pill"));
            // Left alignment makes the chip only as wide as its tag text plus 8 on each side,
            // instead of stretching across the card.
            chip.HorizontalAlignment = HorizontalAlignment.Left;

            var tagText = new TextBlock();
            tagText.BeginInit();
            chip.Child = tagText;
            tagText.Bind(TextBlock.TextProperty, new Binding("Tag"));
            tagText.Bind(TextBlock.ForegroundProperty, new Binding("TagFg"));
            tagText.FontSize = 10.0;
            tagText.EndInit();
            chip.EndInit();

            var titleText = new TextBlock();
            titleText.BeginInit();
            content.Children.Add(titleText);
            titleText.Bind(TextBlock.TextProperty, new Binding("Title"));
            // A DynamicResource re-reads "Display" whenever the resource changes, so theme swaps
            // update the title font at runtime.
            titleText.Bind(TextBlock.FontFamilyProperty, new DynamicResourceExtension("Display"));
            titleText.FontSize = 12.0;
            titleText.TextTrimming = TextTrimming.CharacterEllipsis;
            titleText.EndInit();

            var subText = new TextBlock();
            subText.BeginInit();
            content.Children.Add(subText);
            subText.Bind(TextBlock.TextProperty, new Binding("Sub"));
            subText.Classes.Add("muted");
            subText.FontSize = 11.0;
            subText.EndInit();

            content.EndInit();
            button.EndInit();
            return button;
        }
    }
}
