/*
 * Applies server branding to the window. The project name is split into a two-part title, brand
 * images are fetched through the asset cache, and Discord presence is reconfigured. Layout values
 * derived from the window size also live here. UpdateLayout maps width and height to sidebar size,
 * news column count and compact flags, and some of those setters cascade into news and tip
 * visibility.
 */
using Avalonia.Media.Imaging;
using Launcher.Core.Api;

namespace Launcher.App.ViewModels;

public sealed partial class MainViewModel
{
    /// <summary>
    /// Brand images and pack banners are reused from the asset cache for up to 6 hours.
    /// </summary>
    private static readonly TimeSpan BrandImagesMaxAge = TimeSpan.FromHours(6);

    private string _brandFirst = "";
    private string _brandRest = "";
    private string _brandName = "";
    private Bitmap? _markImage;
    private Bitmap? _emblemImage;
    private Bitmap? _artImage;
    private Bitmap? _backgroundImage;
    private Bitmap? _defaultBanner;
    private Bitmap? _bannerImage;
    /// <summary>
    /// These defaults match a window at least 1200 wide and 640 tall, until UpdateLayout first
    /// runs.
    /// </summary>
    private double _sidebarWidth = 272;
    private bool _sidebarCompact;
    private int _newsColumns = 3;
    private bool _tall = true;
    private bool _narrow;

    public string BrandFirst
    {
        get => _brandFirst;
        private set => Set(ref _brandFirst, value);
    }

    public string BrandRest
    {
        get => _brandRest;
        private set => Set(ref _brandRest, value);
    }

    public string BrandName
    {
        get => _brandName;
        private set => Set(ref _brandName, value);
    }

    public Bitmap? MarkImage
    {
        get => _markImage;
        private set { if (Set(ref _markImage, value)) Raise(nameof(HasMark)); }
    }

    public bool HasMark => MarkImage is not null;

    public Bitmap? EmblemImage
    {
        get => _emblemImage;
        private set { if (Set(ref _emblemImage, value)) Raise(nameof(HasEmblem)); }
    }

    public bool HasEmblem => EmblemImage is not null;

    public Bitmap? ArtImage
    {
        get => _artImage;
        private set => Set(ref _artImage, value);
    }

    public Bitmap? BackgroundImage
    {
        get => _backgroundImage;
        private set => Set(ref _backgroundImage, value);
    }

    public Bitmap? BannerImage
    {
        get => _bannerImage;
        private set => Set(ref _bannerImage, value);
    }

    private void ApplyBranding(Branding b)
    {
        _branding = b;
        BrandTheme.Apply(b);

        BrandName = b.ProjectName;
        var upper = b.ProjectName.Trim().ToUpperInvariant();
        // The name is split at the last space, and the space stays in the second part. For
        // example, "my cool server" gives "MY COOL" and " SERVER". With no space, the whole name
        // goes into BrandFirst.
        var space = upper.LastIndexOf(' ');
        if (space > 0)
        {
            BrandFirst = upper[..space];
            BrandRest = upper[space..];
        }
        else
        {
            BrandFirst = upper;
            BrandRest = "";
        }

        // Images load in the background; the text and theme are already applied by this point.
        _ = LoadBrandImagesAsync(b);
        ConfigureDiscord();
    }

    private async Task LoadBrandImagesAsync(Branding b)
    {
        var a = b.Assets;
        // Each slot falls back to a related asset, for example Favicon when Mark is missing. All
        // five downloads start before any of them is awaited.
        var mark = LoadBitmapAsync(a.Mark ?? a.Favicon, BrandImagesMaxAge);
        var emblem = LoadBitmapAsync(a.Emblem ?? a.Mark, BrandImagesMaxAge);
        var art = LoadBitmapAsync(a.Art ?? a.Banner, BrandImagesMaxAge);
        var banner = LoadBitmapAsync(a.Banner ?? a.Background, BrandImagesMaxAge);
        var back = LoadBitmapAsync(a.Background ?? a.Banner, BrandImagesMaxAge);

        MarkImage = await mark;
        EmblemImage = await emblem;
        ArtImage = await art;
        BackgroundImage = await back;

        // The brand banner is kept as the default and is shown only when the selected pack has no
        // banner URL of its own.
        _defaultBanner = await banner;
        if (SelectedPack?.Pack.BannerUrl is null) BannerImage = _defaultBanner;
    }

    private async Task<Bitmap?> LoadBitmapAsync(string? url, TimeSpan maxAge)
    {
        // Returns null when there is no URL, no cache yet, a failed download or an unreadable
        // image, and callers then simply show no image.
        if (_assets is null || url is null) return null;
        var path = await _assets.GetAsync(url, maxAge);
        if (path is null) return null;
        // Decoding runs on the thread pool so the UI thread is not blocked.
        try { return await Task.Run(() => new Bitmap(path)); }
        catch (Exception ex) when (ex is IOException or ArgumentException or InvalidOperationException or NotSupportedException)
        {
            return null;
        }
    }

    // -------------------------------------------------------------- Раскладка

    public double SidebarWidth
    {
        get => _sidebarWidth;
        private set => Set(ref _sidebarWidth, value);
    }

    public bool SidebarCompact
    {
        get => _sidebarCompact;
        private set { if (Set(ref _sidebarCompact, value)) Raise(nameof(SidebarFull)); }
    }

    public bool SidebarFull => !SidebarCompact;

    public int NewsColumns
    {
        get => _newsColumns;
        // A new column count rebuilds HomeNews, which holds exactly that many items.
        private set { if (Set(ref _newsColumns, value)) RefreshHomeNews(); }
    }

    public bool Tall
    {
        get => _tall;
        // Short windows hide both the home news and the loading tip.
        private set { if (Set(ref _tall, value)) Raise(nameof(ShowHomeNews), nameof(ShowTip)); }
    }

    public bool Narrow
    {
        get => _narrow;
        private set { if (Set(ref _narrow, value)) Raise(nameof(Wide)); }
    }

    public bool Wide => !Narrow;

    /// <summary>Точка перелома — 1000 px.</summary>
    public void UpdateLayout(double width, double height)
    {
        // There are three width bands. At 1200 and up the sidebar is 272 with 3 news cards, from
        // 1000 to 1199 it is 240 with 2, and below 1000 it is a compact 76 with 2. For example,
        // width 1100 gives 240, not compact, 2 columns.
        SidebarWidth = width >= 1200 ? 272 : width >= 1000 ? 240 : 76;
        SidebarCompact = width < 1000;
        NewsColumns = width >= 1200 ? 3 : 2;
        Narrow = width < 1000;
        Tall = height >= 640;
    }
}
