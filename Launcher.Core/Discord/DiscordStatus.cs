using Launcher.Core.Api;

namespace Launcher.Core.Discord;

/// <summary>Карточка «сейчас играет» в Discord.</summary>
public sealed record DiscordActivity(string Details, string? State, DateTimeOffset Start, string? LargeImage, string? LargeText);

public static class DiscordStatus
{
    /// <summary>Карточка экрана лаунчера: название проекта и время открытия.</summary>
    public static DiscordActivity ForLauncher(Branding branding, DateTimeOffset openedAt) =>
        new("В лаунчере", branding.ProjectName, openedAt, branding.Discord?.LargeImage, branding.ProjectName);

    /// <summary>Карточка партии: сборка, название проекта и время запуска.</summary>
    public static DiscordActivity ForGame(Branding branding, PackSummary pack, DateTimeOffset start) =>
        new("Играет: " + pack.Title, branding.ProjectName, start, branding.Discord?.LargeImage, pack.Title);
}
