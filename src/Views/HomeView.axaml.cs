/*
 * Builds the launcher home screen in code: a sidebar of pack groups, a banner for the selected
 * pack, a row of news cards, an error bar that can be dismissed, and a bottom bar with the player,
 * RAM and action buttons. Bindings read from Shell on the control's DataContext. Templated items
 * get their own item as DataContext, so they reach Shell through Root, which looks up the element
 * named "Root" in the name scope registered at the end of InitializeComponent. CreatePackGroupItem
 * nests BuildPackItem, which uses the Fill helpers, while CreateNewsPanel and CreateNewsItem lay
 * out the news row using the "news" styles added here.
 */
using System;
using Avalonia.Animation;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media.Imaging;
using Avalonia.Media.Immutable;
using Avalonia.Media.Transformation;
using Avalonia.Media;
using Avalonia.Styling;
using Avalonia;
using Launcher.App.ViewModels;

namespace Launcher.App.Views;

public partial class HomeView : UserControl
{
    /// <summary>
    /// InitializeComponent draws the skin face and hat with BitmapInterpolationMode.None, so small
    /// skin images scale with hard pixels and are not blurred. The play glow binds with playButton
    /// as its Source because DropShadowEffect has no DataContext of its own. Root captures
    /// NameScope.GetNameScope(this) when it is called, so it must not run inside
    /// InitializeComponent before SetNameScope. The template lambdas call it later, when items are
    /// realized.
    /// </summary>
    public HomeView()
    {
        // Must run first in the constructor; builds the controls in code.
        InitializeComponent();
    }

    /// <summary>
    /// Bindings expect a DataContext exposing Shell (the HomePage); the control registers itself
    /// as Root for name-based lookups.
    /// </summary>
    private void InitializeComponent()
    {
        Name = "Root";

        Styles.Add(new Style(x => x.OfType<Button>().Class("pack"))
        {
            Setters = { new Setter(MarginProperty, new Thickness(0, 0, 0, 6)) }
        });

        Styles.Add(new Style(x => x.OfType<Button>().Class("news"))
        {
            Setters =
            {
                new Setter(ThemeProperty, Application.Current?.FindResource("FlatButton")),
                new Setter(TemplatedControl.BackgroundProperty, new DynamicResourceExtension("CardBg")),
                new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("Line")),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(1)),
                new Setter(TemplatedControl.CornerRadiusProperty, new DynamicResourceExtension("RadiusTile")),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(14, 12)),
                new Setter(MarginProperty, new Thickness(0, 0, 12, 0)),
                new Setter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Top),
                new Setter(RenderTransformProperty, TransformOperations.Parse("none")),
                new Setter(TransitionsProperty, new Transitions
                {
                    new TransformOperationsTransition
                    {
                        Property = RenderTransformProperty,
                        Duration = TimeSpan.FromMilliseconds(150)
                    },
                    new BrushTransition
                    {
                        Property = TemplatedControl.BorderBrushProperty,
                        Duration = TimeSpan.FromMilliseconds(150)
                    }
                })
            }
        });

        Styles.Add(new Style(x => x.OfType<Button>().Class("news").Class(":pointerover"))
        {
            Setters =
            {
                new Setter(RenderTransformProperty, TransformOperations.Parse("translateY(-2px)")),
                new Setter(TemplatedControl.BorderBrushProperty, new DynamicResourceExtension("LineStrong"))
            }
        });

        var skinFace = new Image
        {
            [!Image.SourceProperty] = new Binding("Shell.HeadFace"),
            Stretch = Stretch.Fill
        };
        RenderOptions.SetBitmapInterpolationMode(skinFace, BitmapInterpolationMode.None);

        var skinHat = new Image
        {
            [!Image.SourceProperty] = new Binding("Shell.HeadHat"),
            Stretch = Stretch.Fill
        };
        RenderOptions.SetBitmapInterpolationMode(skinHat, BitmapInterpolationMode.None);

        var playButton = new Button
        {
            [Grid.ColumnProperty] = 5,
            Classes = { "play" },
            [!ContentControl.ContentProperty] = new Binding("Shell.PlayText"),
            [!Button.CommandProperty] = new Binding("Shell.PlayCommand"),
            [!TemplatedControl.BackgroundProperty] = new Binding("Shell.PlayBrush"),
            [!TemplatedControl.ForegroundProperty] = new Binding("Shell.PlayInk")
        };
        var playGlow = new DropShadowEffect
        {
            BlurRadius = 26,
            OffsetX = 0,
            OffsetY = 4,
            Opacity = 0.45
        };
        playGlow.Bind(DropShadowEffectBase.ColorProperty, new Binding("DataContext.Shell.PlayGlow") { Source = playButton });
        playButton.Effect = playGlow;

        Content = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            Children =
            {
                new Border
                {
                    [Grid.ColumnProperty] = 0,
                    [!Layoutable.WidthProperty] = new Binding("Shell.SidebarWidth"),
                    [!Border.BorderBrushProperty] = new DynamicResourceExtension("Line"),
                    BorderThickness = new Thickness(0, 0, 1, 0),
                    Child = new ScrollViewer
                    {
                        VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                        Padding = new Thickness(10, 12),
                        Content = new ItemsControl
                        {
                            [!ItemsControl.ItemsSourceProperty] = new Binding("Shell.Groups"),
                            ItemTemplate = new FuncDataTemplate<PackGroup>((_, _) => CreatePackGroupItem())
                        }
                    }
                },
                new Grid
                {
                    [Grid.ColumnProperty] = 1,
                    RowDefinitions = new RowDefinitions("*,Auto,Auto,Auto"),
                    Margin = new Thickness(14),
                    Children =
                    {
                        new Border
                        {
                            [Grid.RowProperty] = 0,
                            Classes = { "card" },
                            ClipToBounds = true,
                            MinHeight = 180,
                            Child = new Panel
                            {
                                Children =
                                {
                                    new Image
                                    {
                                        [!Image.SourceProperty] = new Binding("Shell.BannerImage"),
                                        Stretch = Stretch.UniformToFill
                                    },
                                    new Border
                                    {
                                        Background = new LinearGradientBrush
                                        {
                                            StartPoint = new RelativePoint(0, 0.35, RelativeUnit.Relative),
                                            EndPoint = new RelativePoint(0, 1, RelativeUnit.Relative),
                                            GradientStops =
                                            {
                                                new GradientStop(Color.FromUInt32(0x00000000), 0),
                                                new GradientStop(Color.FromUInt32(0xE6000000), 1)
                                            }
                                        }
                                    },
                                    new TextBlock
                                    {
                                        [!Visual.IsVisibleProperty] = new Binding("!Shell.HasPacks"),
                                        Classes = { "eyebrow" },
                                        Text = "СЕРВЕРЫ ПОЯВЯТСЯ ЗДЕСЬ",
                                        HorizontalAlignment = HorizontalAlignment.Center,
                                        VerticalAlignment = VerticalAlignment.Center
                                    },
                                    new StackPanel
                                    {
                                        VerticalAlignment = VerticalAlignment.Bottom,
                                        Margin = new Thickness(22, 0, 22, 20),
                                        Spacing = 8,
                                        [!Visual.IsVisibleProperty] = new Binding("Shell.SelectedPack")
                                        {
                                            Converter = ObjectConverters.IsNotNull
                                        },
                                        Children =
                                        {
                                            new StackPanel
                                            {
                                                Orientation = Orientation.Horizontal,
                                                Spacing = 6,
                                                Children =
                                                {
                                                    new Border
                                                    {
                                                        Classes = { "chip" },
                                                        [!Border.BackgroundProperty] = new DynamicResourceExtension("Primary"),
                                                        [!Visual.IsVisibleProperty] = new Binding("Shell.SelectedPack.HasSeason")
                                                        {
                                                            FallbackValue = false
                                                        },
                                                        Child = new TextBlock
                                                        {
                                                            [!TextBlock.TextProperty] = new Binding("Shell.SelectedPack.Season"),
                                                            [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("PrimaryFg")
                                                        }
                                                    },
                                                    new Border
                                                    {
                                                        Classes = { "chip" },
                                                        Child = new StackPanel
                                                        {
                                                            Orientation = Orientation.Horizontal,
                                                            Spacing = 6,
                                                            Children =
                                                            {
                                                                new Ellipse
                                                                {
                                                                    Width = 6,
                                                                    Height = 6,
                                                                    [!Shape.FillProperty] = new DynamicResourceExtension("Glow"),
                                                                    VerticalAlignment = VerticalAlignment.Center
                                                                },
                                                                new TextBlock
                                                                {
                                                                    [!TextBlock.TextProperty] = new Binding("Shell.SelectedPack.OnlineFull")
                                                                }
                                                            }
                                                        }
                                                    },
                                                    new Border
                                                    {
                                                        Classes = { "chip" },
                                                        Child = new TextBlock
                                                        {
                                                            [!TextBlock.TextProperty] = new Binding("Shell.SelectedPack.Version")
                                                        }
                                                    },
                                                    new Border
                                                    {
                                                        Classes = { "chip" },
                                                        [!Border.BackgroundProperty] = new DynamicResourceExtension("Warning"),
                                                        [!Visual.IsVisibleProperty] = new Binding("Shell.SelectedPack.Maintenance")
                                                        {
                                                            FallbackValue = false
                                                        },
                                                        Child = new TextBlock
                                                        {
                                                            Text = "ТЕХРАБОТЫ",
                                                            [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("Bg")
                                                        }
                                                    }
                                                }
                                            },
                                            new TextBlock
                                            {
                                                [!TextBlock.TextProperty] = new Binding("Shell.SelectedPack.Title"),
                                                Classes = { "h1" },
                                                FontSize = 28
                                            },
                                            new TextBlock
                                            {
                                                [!TextBlock.TextProperty] = new Binding("Shell.SelectedPack.Description"),
                                                Classes = { "body" },
                                                Foreground = new ImmutableSolidColorBrush(0xD9FFFFFF),
                                                MaxWidth = 560,
                                                HorizontalAlignment = HorizontalAlignment.Left
                                            }
                                        }
                                    }
                                }
                            }
                        },
                        new ItemsControl
                        {
                            [Grid.RowProperty] = 1,
                            [!ItemsControl.ItemsSourceProperty] = new Binding("Shell.HomeNews"),
                            Margin = new Thickness(0, 12, -12, 0),
                            [!Visual.IsVisibleProperty] = new Binding("Shell.ShowHomeNews"),
                            ItemsPanel = new FuncTemplate<Panel?>(CreateNewsPanel),
                            ItemTemplate = new FuncDataTemplate<NewsItem>((_, _) => CreateNewsItem())
                        },
                        new Border
                        {
                            [Grid.RowProperty] = 2,
                            [!Visual.IsVisibleProperty] = new Binding("Shell.HasError"),
                            [!Border.BackgroundProperty] = new DynamicResourceExtension("DangerSoft"),
                            CornerRadius = new CornerRadius(12),
                            Padding = new Thickness(14, 10),
                            Margin = new Thickness(0, 12, 0, 0),
                            Child = new Grid
                            {
                                ColumnDefinitions = new ColumnDefinitions("*,Auto"),
                                Children =
                                {
                                    new TextBlock
                                    {
                                        Classes = { "error" },
                                        [!TextBlock.TextProperty] = new Binding("Shell.Error"),
                                        VerticalAlignment = VerticalAlignment.Center
                                    },
                                    new Button
                                    {
                                        [Grid.ColumnProperty] = 1,
                                        Classes = { "link" },
                                        Content = "СКРЫТЬ",
                                        [!TemplatedControl.FontFamilyProperty] = new DynamicResourceExtension("Display"),
                                        FontSize = 11,
                                        [!TemplatedControl.ForegroundProperty] = new DynamicResourceExtension("Danger"),
                                        [!Button.CommandProperty] = new Binding("Shell.DismissErrorCommand"),
                                        Margin = new Thickness(12, 0, 0, 0)
                                    }
                                }
                            }
                        },
                        new Grid
                        {
                            [Grid.RowProperty] = 3,
                            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto,Auto,Auto"),
                            Margin = new Thickness(0, 12, 0, 0),
                            Children =
                            {
                                new Panel
                                {
                                    Width = 40,
                                    Height = 40,
                                    VerticalAlignment = VerticalAlignment.Center,
                                    Children =
                                    {
                                        new Border
                                        {
                                            CornerRadius = new CornerRadius(10),
                                            ClipToBounds = true,
                                            [!Border.BackgroundProperty] = new DynamicResourceExtension("Surface"),
                                            Child = new Panel
                                            {
                                                Children =
                                                {
                                                    new TextBlock
                                                    {
                                                        [!TextBlock.TextProperty] = new Binding("Shell.PlayerInitial"),
                                                        [!Visual.IsVisibleProperty] = new Binding("Shell.NoHead"),
                                                        [!TextBlock.FontFamilyProperty] = new DynamicResourceExtension("Display"),
                                                        FontSize = 16,
                                                        HorizontalAlignment = HorizontalAlignment.Center,
                                                        VerticalAlignment = VerticalAlignment.Center
                                                    },
                                                    skinFace,
                                                    skinHat
                                                }
                                            }
                                        }
                                    }
                                },
                                new StackPanel
                                {
                                    [Grid.ColumnProperty] = 1,
                                    Margin = new Thickness(12, 0),
                                    VerticalAlignment = VerticalAlignment.Center,
                                    Spacing = 4,
                                    Children =
                                    {
                                        new TextBlock
                                        {
                                            [!TextBlock.TextProperty] = new Binding("Shell.PlayerName"),
                                            [!TextBlock.FontFamilyProperty] = new DynamicResourceExtension("Display"),
                                            FontSize = 13
                                        },
                                        new StackPanel
                                        {
                                            Orientation = Orientation.Horizontal,
                                            Spacing = 8,
                                            Children =
                                            {
                                                new Border
                                                {
                                                    Classes = { "chip" },
                                                    Height = 18,
                                                    Padding = new Thickness(7, 0),
                                                    [!Border.BackgroundProperty] = new DynamicResourceExtension("Gold"),
                                                    [!Visual.IsVisibleProperty] = new Binding("Shell.HasRank"),
                                                    Child = new TextBlock
                                                    {
                                                        [!TextBlock.TextProperty] = new Binding("Shell.Rank"),
                                                        [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("GoldFg"),
                                                        FontSize = 10
                                                    }
                                                },
                                                new StackPanel
                                                {
                                                    Orientation = Orientation.Horizontal,
                                                    Spacing = 5,
                                                    [!Visual.IsVisibleProperty] = new Binding("Shell.HasBalance"),
                                                    VerticalAlignment = VerticalAlignment.Center,
                                                    [!ToolTip.TipProperty] = new Binding("Shell.CoinCode"),
                                                    Children =
                                                    {
                                                        new Border
                                                        {
                                                            Width = 8,
                                                            Height = 8,
                                                            CornerRadius = new CornerRadius(2),
                                                            [!Border.BackgroundProperty] = new DynamicResourceExtension("Gold"),
                                                            VerticalAlignment = VerticalAlignment.Center
                                                        },
                                                        new TextBlock
                                                        {
                                                            [!TextBlock.TextProperty] = new Binding("Shell.Coins"),
                                                            Classes = { "muted" }
                                                        }
                                                    }
                                                },
                                                new TextBlock
                                                {
                                                    [!TextBlock.TextProperty] = new Binding("Shell.Status"),
                                                    Classes = { "muted" },
                                                    [!Visual.IsVisibleProperty] = new Binding("Shell.HasStatus"),
                                                    TextTrimming = TextTrimming.CharacterEllipsis
                                                }
                                            }
                                        }
                                    }
                                },
                                new Border
                                {
                                    [Grid.ColumnProperty] = 2,
                                    Classes = { "chip" },
                                    [!Border.BackgroundProperty] = new DynamicResourceExtension("Surface"),
                                    Margin = new Thickness(0, 0, 8, 0),
                                    Child = new TextBlock
                                    {
                                        [!TextBlock.TextProperty] = new Binding("Shell.RamLabel"),
                                        [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("MutedFg")
                                    }
                                },
                                new Button
                                {
                                    [Grid.ColumnProperty] = 3,
                                    Classes = { "small" },
                                    Content = "ПРОВЕРИТЬ ФАЙЛЫ",
                                    [!Button.CommandProperty] = new Binding("Shell.VerifyFilesCommand"),
                                    Margin = new Thickness(0, 0, 8, 0),
                                    VerticalAlignment = VerticalAlignment.Center
                                },
                                new Button
                                {
                                    [Grid.ColumnProperty] = 4,
                                    Classes = { "small" },
                                    Content = "НАСТРОЙКИ",
                                    [!Button.CommandProperty] = new Binding("Shell.OpenSettingsCommand"),
                                    Margin = new Thickness(0, 0, 16, 0),
                                    VerticalAlignment = VerticalAlignment.Center
                                },
                                playButton
                            }
                        }
                    }
                }
            }
        };

        var nameScope = new NameScope();
        nameScope.Register("Root", this);
        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// A binding to Shell.path on the DataContext of the element named Root, for controls whose own
    /// DataContext is an item.
    /// </summary>
    private Binding Root(string path) => new("DataContext.Shell." + path)
    {
        ElementName = "Root",
        NameScope = new WeakReference<INameScope?>(NameScope.GetNameScope(this))
    };

    /// <summary>
    /// Builds one sidebar section for a PackGroup: a title, a separator and its list of pack tiles.
    /// In compact mode the title and separator hide and only the tiles remain.
    /// </summary>
    private Control CreatePackGroupItem()
    {
        // The bottom margin of 8 separates consecutive groups.
        var section = new StackPanel
        {
            Margin = new Thickness(0, 0, 0, 8)
        };

        var eyebrow = new TextBlock();
        section.Children.Add(eyebrow);
        eyebrow.Classes.Add("eyebrow");
        // Title comes from the PackGroup, which the section inherits as its DataContext.
        eyebrow.Bind(TextBlock.TextProperty, new Binding("Title"));
        eyebrow.Margin = new Thickness(6, 4, 0, 8);
        // The section's own DataContext holds Title and Items, so the hide flags are read from the
        // DataContext of the element named Root, letting one setting drive every section.
        eyebrow.Bind(IsVisibleProperty, Root("SidebarFull"));

        var separator = new Separator();
        section.Children.Add(separator);
        separator.Margin = new Thickness(12, 4, 12, 10);
        separator.Bind(IsVisibleProperty, Root("SidebarFull"));

        var packs = new ItemsControl();
        section.Children.Add(packs);
        // Items are the group's packs, and each one is rendered by BuildPackItem as a PackItem.
        packs.Bind(ItemsControl.ItemsSourceProperty, new Binding("Items"));
        packs.ItemTemplate = new FuncDataTemplate<PackItem>((_, _) => BuildPackItem());

        return section;
    }

    /// <summary>
    /// The pack tile: initials badge, title, online count, tagline and the Fill strip. The
    /// built control inherits the PackItem as DataContext; the command and the compact flag are
    /// read from Root.
    /// </summary>
    private Control BuildPackItem()
    {
        // The short online count sits in column 2 of the tile's first row and, like every part
        // except the badge, hides in compact mode.
        var online = new TextBlock
        {
            [Grid.ColumnProperty] = 2,
            [!TextBlock.TextProperty] = new Binding("OnlineShort"),
            [!TextBlock.FontFamilyProperty] = new DynamicResourceExtension("Display"),
            FontSize = 11,
            [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("MutedFg"),
            Margin = new Thickness(0, 2, 2, 0),
            [!Visual.IsVisibleProperty] = Root("SidebarFull")
        };
        // Adds the "warn" class while Maintenance is true and removes it when it turns false.
        online.BindClass("warn", new Binding("Maintenance"), null);
        // This style lives only in this TextBlock's Styles and sets the Warning foreground for the
        // "warn" class.
        online.Styles.Add(new Style(x => x.OfType<TextBlock>().Class("warn"))
        {
            Setters = { new Setter(TextBlock.ForegroundProperty, new DynamicResourceExtension("Warning")) }
        });

        // The empty Binding passes the PackItem itself to SelectPackCommand, which is read from
        // Shell through Root.
        var button = new Button
        {
            Classes = { "pack" },
            [!Button.CommandProperty] = Root("SelectPackCommand"),
            [!Button.CommandParameterProperty] = new Binding(),
            [!TemplatedControl.BorderBrushProperty] = new Binding("AccentLine"),
            [!ToolTip.TipProperty] = new Binding("Tooltip"),
            Content = new Grid
            {
                ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
                RowDefinitions = new RowDefinitions("Auto,Auto,Auto"),
                Children =
                {
                    new Border
                    {
                        // The badge spans all three rows, so the title, tagline and Fill strip
                        // stack beside it. In compact mode they all hide, leaving just the 32×32
                        // initials badge.
                        [Grid.RowSpanProperty] = 3,
                        CornerRadius = new CornerRadius(9),
                        Width = 32,
                        Height = 32,
                        [!Border.BackgroundProperty] = new Binding("AccentSoft"),
                        VerticalAlignment = VerticalAlignment.Top,
                        HorizontalAlignment = HorizontalAlignment.Left,
                        Child = new TextBlock
                        {
                            [!TextBlock.TextProperty] = new Binding("Initials"),
                            [!TextBlock.ForegroundProperty] = new Binding("AccentBrush"),
                            [!TextBlock.FontFamilyProperty] = new DynamicResourceExtension("Display"),
                            FontSize = 11,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Center
                        }
                    },
                    new TextBlock
                    {
                        [Grid.ColumnProperty] = 1,
                        [!TextBlock.TextProperty] = new Binding("Title"),
                        [!TextBlock.FontFamilyProperty] = new DynamicResourceExtension("Display"),
                        FontSize = 12,
                        Margin = new Thickness(10, 1, 6, 0),
                        [!Visual.IsVisibleProperty] = Root("SidebarFull"),
                        TextTrimming = TextTrimming.CharacterEllipsis
                    },
                    online,
                    new TextBlock
                    {
                        [Grid.RowProperty] = 1,
                        [Grid.ColumnProperty] = 1,
                        [Grid.ColumnSpanProperty] = 2,
                        [!TextBlock.TextProperty] = new Binding("Tagline"),
                        Classes = { "muted" },
                        FontSize = 11,
                        Margin = new Thickness(10, 3, 0, 0),
                        TextTrimming = TextTrimming.CharacterEllipsis,
                        [!Visual.IsVisibleProperty] = Root("SidebarFull")
                    },
                    new ItemsControl
                    {
                        [Grid.RowProperty] = 2,
                        [Grid.ColumnProperty] = 1,
                        [Grid.ColumnSpanProperty] = 2,
                        [!ItemsControl.ItemsSourceProperty] = new Binding("Fill"),
                        Margin = new Thickness(10, 7, 0, 0),
                        [!Visual.IsVisibleProperty] = Root("SidebarFull"),
                        ItemsPanel = new FuncTemplate<Panel?>(CreateFillPanel),
                        ItemTemplate = new FuncDataTemplate<IBrush>((_, _) => CreateFillItem())
                    }
                }
            }
        };
        // If there is no application or the resource is not a ControlTheme, the as-cast yields
        // null and the button keeps its default theme.
        button.Theme = Application.Current?.FindResource("TileButton") as ControlTheme;
        // The "selected" class follows IsSelected, so the theme can mark the current pack.
        button.BindClass("selected", new Binding("IsSelected"), null);
        return button;
    }

    /// <summary>The panel of the Fill strip on a pack tile.</summary>
    private static StackPanel CreateFillPanel()
    {
        var panel = new StackPanel();
        panel.Orientation = Orientation.Horizontal;
        // With a spacing of 3 and 14-wide blocks, four blocks take 4×14 + 3×3 = 65 px.
        panel.Spacing = 3;
        return panel;
    }

    /// <summary>One block of the Fill strip.</summary>
    private static Border CreateFillItem()
    {
        var indicator = new Border();
        indicator.Width = 14;
        indicator.Height = 3;
        // A radius of 1.5 is half the height of 3, which fully rounds both ends.
        indicator.CornerRadius = new CornerRadius(1.5);
        // Each Fill item is an IBrush, so the empty Binding paints the block with the item itself.
        indicator.Bind(Border.BackgroundProperty, new Binding());
        return indicator;
    }

    /// <summary>
    /// Each card carries a right margin of 12 from the "news" style, and the row's ItemsControl has
    /// a right margin of −12, which cancels the last card's gap. With 3 cards, for example, the
    /// grid has 3 columns and the row still ends flush.
    /// </summary>
    private Panel? CreateNewsPanel()
    {
        var grid = new UniformGrid();
        grid.Rows = 1;
        // The item's DataContext is the card, so the count is read from the element named
        // "Root" instead. One row with HomeNews.Count columns gives each card one equal-width
        // column.
        grid.Bind(UniformGrid.ColumnsProperty, Root("HomeNews.Count"));
        return grid;
    }

    /// <summary>
    /// Builds one news card button with a tag chip, a title and a When line. Its theme, padding, 2
    /// px hover lift and 150 ms transitions come from the "news" styles in InitializeComponent.
    /// </summary>
    private Control CreateNewsItem()
    {
        var button = new Button();
        button.Classes.Add("news");
        button.Bind(Button.CommandProperty, Root("OpenNewsCommand"));
        // The card itself is passed to OpenNewsCommand as its parameter.
        button.Bind(Button.CommandParameterProperty, new Binding());
        // Stretch makes the card fill its whole uniform-grid column.
        button.HorizontalAlignment = HorizontalAlignment.Stretch;
        ToolTip.SetTip(button, "Открыть на сайте");

        var content = new StackPanel();
        button.Content = content;
        content.Spacing = 7;

        var chip = new Border();
        content.Children.Add(chip);
        chip.Classes.Add("chip");
        chip.Height = 20;
        chip.Padding = new Thickness(8, 0);
        // TagBrush and TagInk come from the card item, so each tag carries its own colours.
        chip.Bind(Border.BackgroundProperty, new Binding("TagBrush"));
        // Left alignment keeps the chip as wide as its text rather than the full card.
        chip.HorizontalAlignment = HorizontalAlignment.Left;

        var tagText = new TextBlock();
        chip.Child = tagText;
        tagText.Bind(TextBlock.TextProperty, new Binding("Tag"));
        tagText.Bind(TextBlock.ForegroundProperty, new Binding("TagInk"));
        tagText.FontSize = 10;

        var titleText = new TextBlock();
        content.Children.Add(titleText);
        titleText.Bind(TextBlock.TextProperty, new Binding("Title"));
        titleText.Bind(TextBlock.FontFamilyProperty, new DynamicResourceExtension("Display"));
        titleText.FontSize = 12;
        // TextBlock does not wrap by default, so long titles stay on one line and end in an
        // ellipsis.
        titleText.TextTrimming = TextTrimming.CharacterEllipsis;

        var subText = new TextBlock();
        content.Children.Add(subText);
        subText.Bind(TextBlock.TextProperty, new Binding("When"));
        subText.Classes.Add("muted");
        subText.FontSize = 11;

        return button;
    }
}
