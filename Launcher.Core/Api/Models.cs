namespace Launcher.Core.Api;

/// <summary>Оформление проекта: название, цвета темы, ссылки, картинки и Discord.</summary>
public sealed record Branding(string ProjectName, BrandingTheme Theme, BrandingUrls Urls, BrandingAssets Assets, BrandingDiscord? Discord);

/// <summary>Цвета темы строками "#rrggbb"; отсутствующие оставляют цвета по умолчанию.</summary>
public sealed record BrandingTheme(
    string? Background, string? Foreground, string? Card, string? Muted, string? Surface, string? MutedForeground,
    string? Border, string? Primary, string? PrimaryForeground, string? Accent, string? Gold, string? GoldForeground,
    string? Glow, string? Success, string? Warning, string? Danger, BrandingModes? Modes, string Radius = "12px");

public sealed record BrandingModes(string? Minigame, string? Modded, string? Event);

public sealed record BrandingUrls(string Site, string? Register, string? Recovery);

public sealed record BrandingAssets(string? Mark, string? Favicon, string? Emblem, string? Art, string? Banner, string? Background);

/// <summary>Приложение Discord и ключ большой картинки карточки.</summary>
public sealed record BrandingDiscord(string AppId, string? LargeImage);

/// <summary>Вход игрока: токены, срок жизни токена доступа и игровой профиль.</summary>
public sealed record Session(string AccessToken, string RefreshToken, DateTimeOffset ExpiresAt, SessionProfile Profile);

public sealed record SessionProfile(string Id, string Name);

/// <summary>Сборка (сервер) в списке. Release — опубликованная версия, null — ещё ничего не выпущено.</summary>
public sealed record PackSummary(
    string Code, string Title, string Kind, string? Accent, int Online, int Capacity, string? Tagline, string? Notice,
    string McVersion, string? Description, string Loader, string? Season, bool Maintenance, string? Release,
    string? BannerUrl, int MinRamMb);

public sealed record Feed(IReadOnlyList<FeedNews> News, IReadOnlyList<string> Tips);

public sealed record FeedNews(string Title, DateTimeOffset PublishedAt, string? Tag, string TagKind, string Url);

public sealed record AccountProfile(Loyalty Loyalty, Balances Balances, AccountUser User, IReadOnlyList<GameProfile> Profiles);

public sealed record Loyalty(string? Tier);

public sealed record Balances(Balance Premium, Balance Game);

public sealed record Balance(long Amount, string Code);

public sealed record AccountUser(string Email);

public sealed record GameProfile(string Id, string Name, Skin? Skin);

public sealed record Skin(string Url);

/// <summary>Что скачать и как запустить сборку. Пути — относительно папки сборки.</summary>
public sealed record Manifest(
    ManifestPack Pack, IReadOnlyList<ManifestFile> Files, string Java, string MainClass,
    IReadOnlyList<string> Classpath, IReadOnlyList<string> JvmArgs, IReadOnlyList<string> GameArgs);

public sealed record ManifestPack(string Code, string Title);

public sealed record ManifestFile(string Path, long Size, string Sha1, string Url, bool Executable);
