using System;
using Avalonia;
using Avalonia.Animation;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Media.Immutable;
using Avalonia.Media.Transformation;
using Avalonia.Styling;
using Launcher.App.ViewModels;

namespace Launcher.App.Views;

public partial class HomeView : UserControl
{
    /// <summary>
    /// Bindings expect a DataContext exposing Home; the control registers itself as Root for
    /// name-based lookups.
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
            [!Image.SourceProperty] = new Binding("Home.SkinFace"),
            Stretch = Stretch.Fill
        };
        RenderOptions.SetBitmapInterpolationMode(skinFace, BitmapInterpolationMode.None);

        var skinHat = new Image
        {
            [!Image.SourceProperty] = new Binding("Home.SkinHat"),
            Stretch = Stretch.Fill
        };
        RenderOptions.SetBitmapInterpolationMode(skinHat, BitmapInterpolationMode.None);

        var playButton = new Button
        {
            [Grid.ColumnProperty] = 4,
            Classes = { "play" },
            [!ContentControl.ContentProperty] = new Binding("Home.PlayText"),
            [!Button.CommandProperty] = new Binding("Home.PlayCommand"),
            [!TemplatedControl.BackgroundProperty] = new Binding("Home.PlayBackground"),
            [!TemplatedControl.ForegroundProperty] = new Binding("Home.PlayForeground")
        };
        var playGlow = new DropShadowEffect
        {
            BlurRadius = 26,
            OffsetX = 0,
            OffsetY = 4,
            Opacity = 0.45
        };
        playGlow.Bind(DropShadowEffectBase.ColorProperty, new Binding("Home.PlayGlowColor"), playButton);
        playButton.Effect = playGlow;

        Content = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            Children =
            {
                new Border
                {
                    [Grid.ColumnProperty] = 0,
                    [!Layoutable.WidthProperty] = new Binding("Home.PackColumnWidth"),
                    [!Border.BorderBrushProperty] = new DynamicResourceExtension("Line"),
                    BorderThickness = new Thickness(0, 0, 1, 0),
                    Child = new ScrollViewer
                    {
                        VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                        Padding = new Thickness(10, 12),
                        Content = new ItemsControl
                        {
                            [!ItemsControl.ItemsSourceProperty] = new Binding("Home.PackGroups"),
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
                                        [!Image.SourceProperty] = new Binding("Home.HeroImage"),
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
                                        [!Visual.IsVisibleProperty] = new Binding("!Home.HasSelection"),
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
                                        [!Visual.IsVisibleProperty] = new Binding("Home.SelectedPack")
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
                                                        [!Visual.IsVisibleProperty] = new Binding("Home.SelectedPack.HasBadge")
                                                        {
                                                            FallbackValue = false
                                                        },
                                                        Child = new TextBlock
                                                        {
                                                            [!TextBlock.TextProperty] = new Binding("Home.SelectedPack.Badge"),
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
                                                                    [!TextBlock.TextProperty] = new Binding("Home.SelectedPack.OnlineText")
                                                                }
                                                            }
                                                        }
                                                    },
                                                    new Border
                                                    {
                                                        Classes = { "chip" },
                                                        Child = new TextBlock
                                                        {
                                                            [!TextBlock.TextProperty] = new Binding("Home.SelectedPack.Version")
                                                        }
                                                    },
                                                    new Border
                                                    {
                                                        Classes = { "chip" },
                                                        [!Border.BackgroundProperty] = new DynamicResourceExtension("Warning"),
                                                        [!Visual.IsVisibleProperty] = new Binding("Home.SelectedPack.IsMaintenance")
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
                                                [!TextBlock.TextProperty] = new Binding("Home.SelectedPack.Title"),
                                                Classes = { "h1" },
                                                FontSize = 28
                                            },
                                            new TextBlock
                                            {
                                                [!TextBlock.TextProperty] = new Binding("Home.SelectedPack.Description"),
                                                Classes = { "body" },
                                                Foreground = new ImmutableSolidColorBrush(0xD9FFFFFF),
                                                MaxWidth = 560,
                                                HorizontalAlignment = HorizontalAlignment.Left,
                                                [!Visual.IsVisibleProperty] = new Binding("Home.HasDescription")
                                            }
                                        }
                                    }
                                }
                            }
                        },
                        new ItemsControl
                        {
                            [Grid.RowProperty] = 1,
                            [!ItemsControl.ItemsSourceProperty] = new Binding("Home.News"),
                            Margin = new Thickness(0, 12, -12, 0),
                            [!Visual.IsVisibleProperty] = new Binding("Home.HasNews"),
                            ItemsPanel = new FuncTemplate<Panel?>(CreateNewsPanel),
                            ItemTemplate = new FuncDataTemplate<NewsItem>((_, _) => CreateNewsItem())
                        },
                        new Border
                        {
                            [Grid.RowProperty] = 2,
                            [!Visual.IsVisibleProperty] = new Binding("Home.HasError"),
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
                                        [!TextBlock.TextProperty] = new Binding("Home.ErrorMessage"),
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
                                        [!Button.CommandProperty] = new Binding("Home.DismissErrorCommand"),
                                        Margin = new Thickness(12, 0, 0, 0)
                                    }
                                }
                            }
                        },
                        new Grid
                        {
                            [Grid.RowProperty] = 3,
                            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto,Auto,Auto"),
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
                                                        [!TextBlock.TextProperty] = new Binding("Home.AvatarInitial"),
                                                        [!Visual.IsVisibleProperty] = new Binding("Home.ShowAvatarInitial"),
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
                                            [!TextBlock.TextProperty] = new Binding("Home.Username"),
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
                                                    [!Visual.IsVisibleProperty] = new Binding("Home.HasRank"),
                                                    Child = new TextBlock
                                                    {
                                                        [!TextBlock.TextProperty] = new Binding("Home.RankText"),
                                                        [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("GoldFg"),
                                                        FontSize = 10
                                                    }
                                                },
                                                new StackPanel
                                                {
                                                    Orientation = Orientation.Horizontal,
                                                    Spacing = 5,
                                                    [!Visual.IsVisibleProperty] = new Binding("Home.HasBalance"),
                                                    VerticalAlignment = VerticalAlignment.Center,
                                                    [!ToolTip.TipProperty] = new Binding("Home.BalanceTooltip"),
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
                                                            [!TextBlock.TextProperty] = new Binding("Home.BalanceText"),
                                                            Classes = { "muted" }
                                                        }
                                                    }
                                                },
                                                new TextBlock
                                                {
                                                    [!TextBlock.TextProperty] = new Binding("Home.StatusText"),
                                                    Classes = { "muted" },
                                                    [!Visual.IsVisibleProperty] = new Binding("Home.HasStatus"),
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
                                        [!TextBlock.TextProperty] = new Binding("Home.MemoryText"),
                                        [!TextBlock.ForegroundProperty] = new DynamicResourceExtension("MutedFg")
                                    }
                                },
                                new Button
                                {
                                    [Grid.ColumnProperty] = 3,
                                    Classes = { "small" },
                                    Content = "НАСТРОЙКИ",
                                    [!Button.CommandProperty] = new Binding("Home.OpenSettingsCommand"),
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
}
