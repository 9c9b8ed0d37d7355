using Launcher.Core.Discord;

namespace Launcher.App.ViewModels;

public sealed partial class MainViewModel
{
    private DiscordPresence? _discord;
    private string? _discordAppId;

    /// <summary>Что показать в Discord: партия или, если null, экран лаунчера.</summary>
    private (int Pid, Launcher.Core.Api.PackSummary Pack, DateTimeOffset Start)? _discordGame;

    /// <summary>Под каким pid сейчас лежит наша карточка — нужно, чтобы убрать её.</summary>
    private int? _discordShownPid;

    /// <summary>
    /// Карточку дёргают из нескольких мест (запуск партии, выход из неё): пусть идут
    /// по очереди, иначе быстрый «показать — убрать» решится наоборот.
    /// </summary>
    private Task _discordQueue = Task.CompletedTask;

    /// <summary>Время открытия лаунчера — для карточки лаунчера.</summary>
    private readonly DateTimeOffset _openedAt = DateTimeOffset.Now;

    private void ConfigureDiscord()
    {
        // With the status setting off or no AppId in branding, appId is null and the presence is
        // torn down.
        var appId = _settings.DiscordStatus ? _branding?.Discord?.AppId : null;
        // Same app as before: only refresh the card, with no new client.
        if (appId == _discordAppId)
        {
            UpdateDiscord();
            return;
        }

        var old = _discord;
        _discordAppId = appId;
        _discord = appId is null ? null : new DiscordPresence(appId);
        // A new client has shown nothing yet, so there is no old card to remove.
        _discordShownPid = null;

        // Disposal is queued so it runs after calls already pending on the old instance.
        if (old is not null) Enqueue(() => old.DisposeAsync().AsTask());
        UpdateDiscord();
    }

    /// <summary>Показать карточку игры, а отыграла — вернуть экран лаунчера.</summary>
    private void UpdateDiscord()
    {
        var discord = _discord;
        var branding = _branding;
        if (discord is null || branding is null) return;

        // Snapshot the game now. The queued work may run after _discordGame has changed.
        var game = _discordGame;
        Enqueue(async () =>
        {
            var (pid, presence) = game is { } g
                ? (g.Pid, DiscordStatus.ForGame(branding, g.Pack, g.Start))
                : (Environment.ProcessId, DiscordStatus.ForLauncher(branding, _openedAt));

            // Сначала убираем старую карточку, иначе на миг будет две.
            if (_discordShownPid is { } shown && shown != pid)
                await discord.SetAsync(shown, null);

            // The pid is remembered only when SetAsync reports success, so a failed show is never
            // "removed" later.
            if (await discord.SetAsync(pid, presence)) _discordShownPid = pid;
        });
    }

    /// <summary>Следующий вызов SDK — только после предыдущего; ошибка его не рвёт.</summary>
    private void Enqueue(Func<Task> work)
    {
        // ContinueWith runs whatever the previous task's outcome, and Unwrap makes the chain wait
        // for the async body, so calls never overlap.
        _discordQueue = _discordQueue.ContinueWith(async _ =>
        {
            try { await work(); }
            catch (ObjectDisposedException) { /* прежний экземпляр уже отправили на свалку */ }
        }, TaskScheduler.Default).Unwrap();
    }
}
