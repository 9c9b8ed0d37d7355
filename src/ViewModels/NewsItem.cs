/*
 * Wraps a FeedNews record for display, exposing its title, a formatted publish time and a type
 * badge. The badge text and badge color are both chosen from the news kind. That color feeds the
 * background brush and the contrasting text brush.
 */
using System;
using Avalonia.Media;
using Launcher.Core.Api;

namespace Launcher.App.ViewModels;

/// <summary>Новость: бейдж типа, заголовок, дата.</summary>
public sealed class NewsItem
{
    public NewsItem(FeedNews n) => News = n;

    public FeedNews News { get; }

    public string Title => News.Title;
    public string When => Fmt.When(News.PublishedAt);

    /// <summary>
    /// An explicit Tag from the feed takes priority over the kind mapping, and a null or
    /// unrecognized kind gets the generic label.
    /// </summary>
    public string Tag => (News.Tag ?? News.TagKind switch
    {
        "update" => "Обновление",
        "event" => "Ивент",
        "sale" => "Скидка",
        _ => "Новость",
    }).ToUpperInvariant();

    private Color TagColor => News.TagKind switch
    {
        "update" => BrandTheme.Token("ModeModded"),
        "event" => BrandTheme.Token("ModeEvent"),
        "sale" => BrandTheme.Token("Gold"),
        _ => BrandTheme.Token("MutedFg"),
    };

    /// <summary>
    /// A new brush is built on every read.
    /// </summary>
    public IBrush TagBrush => new SolidColorBrush(TagColor);

    // Контрастный текст: светлый поверх тёмного цвета бейджа, тёмный — поверх светлого.
    public IBrush TagInk => new SolidColorBrush(TagColor.R * 0.299 + TagColor.G * 0.587 + TagColor.B * 0.114 > 150d
        ? Color.Parse("#14161A") : Colors.White);
}
