/*
 * Adapts a PackSummary for the side panel by resolving an accent color, with tinted brushes
 * derived from it, plus a strip of power blocks filled by current online. These brushes are
 * computed once in the constructor. Text properties read the summary on each access, and
 * IsSelected is the only mutable state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Media;
using Launcher.Core.Api;

namespace Launcher.App.ViewModels;

/// <summary>Элемент сборки в боковой панели: ряд блоков мощности, заливка по текущему онлайну сборки.</summary>
public sealed class PackItem : ViewModelBase
{
    public const int Segments = 5;

    private bool _isSelected;

    public PackItem(PackSummary p)
    {
        Pack = p;

        // Any kind other than modded uses the minigame token as the fallback accent.
        string fallback = p.Kind == "modded" ? "ModeModded" : "ModeMinigame";
        Accent = BrandTheme.Parse(p.Accent, BrandTheme.Token(fallback));
        AccentBrush = new SolidColorBrush(Accent);
        AccentSoft = new SolidColorBrush(BrandTheme.WithAlpha(Accent, 46));  // подложка статуса
        AccentLine = new SolidColorBrush(BrandTheme.WithAlpha(Accent, 140)); // обводка «Активен»
        var off = new SolidColorBrush(BrandTheme.WithAlpha(BrandTheme.Token("Fg"), 31)); // незаполненный блок

        // Example: Online 37 and Capacity 100 give 0.37 × 5 = 1.85, rounded up to 2 blocks.
        // Clamping keeps overflow at 5, and any nonzero online fills at least one block. Without a
        // capacity, one block is lit if anyone is online.
        int filled = p.Capacity > 0
            ? (int)Math.Ceiling(Math.Clamp((double)p.Online / p.Capacity, 0, 1) * Segments)
            : (p.Online > 0 ? 1 : 0);

        Fill = Enumerable.Range(0, Segments)
            .Select(i => i < filled ? AccentBrush : off)
            .ToList();
    }

    public PackSummary Pack { get; }

    public string Title => Pack.Title;
    public string TitleCaps => Pack.Title.ToUpperInvariant();
    public string Initials => Fmt.Initials(Pack.Title);

    /// <summary>
    /// The notice replaces the tagline only during maintenance. A null notice falls through to the
    /// tagline, then to the game version.
    /// </summary>
    public string Tagline => (Pack.Maintenance ? Pack.Notice : null)
        ?? Pack.Tagline ?? "Minecraft " + Pack.McVersion;

    public string Description => Pack.Description
        ?? ("Minecraft " + Pack.McVersion + " · " + (Pack.Loader == "vanilla" ? "без модов" : Pack.Loader));

    public string OnlineShort => Pack.Maintenance ? "ТЕХ" : Fmt.Number(Pack.Online);

    public string OnlineFull => Pack.Capacity > 0
        ? Fmt.Number(Pack.Online) + " / " + Fmt.Number(Pack.Capacity)
        : Fmt.Number(Pack.Online) + " онлайн";

    public string Version => Pack.McVersion;
    public string? Season => Pack.Season?.ToUpperInvariant();
    public bool HasSeason => !string.IsNullOrWhiteSpace(Pack.Season);
    public bool Maintenance => Pack.Maintenance;
    /// <summary>
    /// A pack is ready only when it has a release and is not under maintenance.
    /// </summary>
    public bool Ready => Pack.Release != null && !Pack.Maintenance;
    public string Tooltip => Pack.Title + " · " + OnlineFull;

    public Color Accent { get; }
    public IBrush AccentBrush { get; }
    public IBrush AccentSoft { get; }
    public IBrush AccentLine { get; }
    public IReadOnlyList<IBrush> Fill { get; }

    public bool IsSelected
    {
        get => _isSelected;
        set => Set(ref _isSelected, value);
    }
}
