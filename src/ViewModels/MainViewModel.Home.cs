/*
 * Drives the home page: loading and grouping packs, selecting a pack and its banner, the play
 * button state, and the sync-and-launch flow. PlayAsync checks the session and fetches the
 * manifest. It then syncs files on a background thread while OnSyncProgress fills the loading
 * page. After that it either reports the verify result or builds and starts the game process.
 * WatchGameAsync waits for that process to exit and restores the launcher. IsBusy, IsGameRunning
 * and SelectedPack together decide CanPlay, so RaisePlay runs whenever any of them changes.
 */
using System.Collections.ObjectModel;
using System.IO;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Launcher.Core.Api;
using Launcher.Core.Launch;
using Launcher.Core.Storage;
using Launcher.Core.Sync;

namespace Launcher.App.ViewModels;

public sealed partial class MainViewModel
{
    private readonly List<PackItem> _packs = new();
    /// <summary>
    /// Banner bitmaps are keyed by URL. A null entry remembers a failed load, so later selections
    /// of that URL skip the download.
    /// </summary>
    private readonly Dictionary<string, Bitmap?> _banners = new();

    public ObservableCollection<PackGroup> Groups { get; } = new();

    public RelayCommand SelectPackCommand { get; }

    private async Task LoadPacksAsync()
    {
        try
        {
            var packs = await _api!.GetPacksAsync();
            _packs.Clear();
            _packs.AddRange(packs.Select(p => new PackItem(p)));

            Groups.Clear();
            // Packs whose Kind is "modded" get key 1 and all others get 0. Ordering by key puts
            // mini-games first, and a group with no packs is never created.
            foreach (var group in _packs.GroupBy(p => p.Pack.Kind == "modded" ? 1 : 0).OrderBy(g => g.Key))
                Groups.Add(new PackGroup(group.Key == 1 ? "МОДЫ" : "МИНИ-ИГРЫ", group.ToList()));

            // The last played pack is restored by code, falling back to the first pack, or null
            // when the list is empty.
            SelectedPack = _packs.FirstOrDefault(p => p.Pack.Code == _settings.LastPack) ?? _packs.FirstOrDefault();
            Raise(nameof(HasPacks));
        }
        catch (LauncherApiException ex)
        {
            Error = ex.Message;
        }
    }

    public bool HasPacks => _packs.Count > 0;

    private PackItem? _selectedPack;

    public PackItem? SelectedPack
    {
        get => _selectedPack;
        set
        {
            if (!Set(ref _selectedPack, value)) return;
            // Selection is compared by reference, so only the chosen item keeps IsSelected.
            foreach (var p in _packs) p.IsSelected = ReferenceEquals(p, value);
            RaisePlay();
            VerifyFilesCommand.Refresh();
            // The choice is written to settings only when the pack code actually changes.
            if (value is not null && value.Pack.Code != _settings.LastPack)
                PersistSettings(_settings with { LastPack = value.Pack.Code });
            _ = LoadBannerAsync(value);
        }
    }

    private async Task LoadBannerAsync(PackItem? pack)
    {
        var url = pack?.Pack.BannerUrl;
        if (url is null)
        {
            BannerImage = _defaultBanner;
            return;
        }

        // Any cached entry, even a null one, skips the download.
        if (!_banners.TryGetValue(url, out var bitmap))
            _banners[url] = bitmap = await LoadBitmapAsync(url, BrandImagesMaxAge);

        // Selection may change during the await. Only a pack that is still selected sets the
        // banner, so a slow download cannot overwrite a newer choice.
        if (ReferenceEquals(SelectedPack, pack)) BannerImage = bitmap ?? _defaultBanner;
    }

    private bool _isGameRunning;

    public bool IsGameRunning
    {
        get => _isGameRunning;
        private set
        {
            if (!Set(ref _isGameRunning, value)) return;
            RaisePlay();
            VerifyFilesCommand.Refresh();
        }
    }

    /// <summary>
    /// With no selection, or a pack that is not Ready, play stays disabled.
    /// </summary>
    public bool CanPlay => !IsBusy && !IsGameRunning && (SelectedPack?.Ready ?? false);

    /// <summary>
    /// The cases are checked in order: a running game first, then no selection, maintenance, and a
    /// pack without a release.
    /// </summary>
    public string PlayText =>
        IsGameRunning ? "В ИГРЕ"
        : SelectedPack is null ? "ИГРАТЬ"
        : SelectedPack.Maintenance ? "ТЕХРАБОТЫ"
        : SelectedPack.Pack.Release is null ? "СКОРО"
        : "ИГРАТЬ";

    public IBrush PlayBrush => SelectedPack?.AccentBrush ?? new SolidColorBrush(BrandTheme.Token("Primary"));

    public IBrush PlayInk
    {
        get
        {
            var c = SelectedPack?.Accent ?? BrandTheme.Token("Primary");
            // Perceived brightness uses the 0.299/0.587/0.114 weights. Above 150 the text uses the
            // dark background token, otherwise white. For example, yellow (255,255,0) gives about
            // 226, so the text is dark.
            var luma = c.R * 0.299 + c.G * 0.587 + c.B * 0.114;
            return new SolidColorBrush(luma > 150 ? BrandTheme.Token("Bg") : Colors.White);
        }
    }

    public Color PlayGlow => SelectedPack?.Accent ?? BrandTheme.Token("Primary");

    private void RaisePlay()
    {
        // PlayCommand is refreshed so its CanExecute re-reads CanPlay, then every derived play
        // property is raised.
        PlayCommand.Refresh();
        Raise(nameof(CanPlay), nameof(PlayText), nameof(PlayBrush), nameof(PlayInk), nameof(PlayGlow));
    }

    public AsyncCommand PlayCommand { get; }
    public AsyncCommand VerifyFilesCommand { get; }
    public RelayCommand CancelCommand { get; }

    private string _loadingTitle = "";
    private string _loadingSubtitle = "";
    private string _loadingStats = "";

    public string LoadingTitle { get => _loadingTitle; private set => Set(ref _loadingTitle, value); }
    public string LoadingSubtitle { get => _loadingSubtitle; private set => Set(ref _loadingSubtitle, value); }
    public string LoadingStats { get => _loadingStats; private set => Set(ref _loadingStats, value); }

    private double _progress;
    private bool _isIndeterminate;
    private bool _canCancel;
    private string? _tip;

    public double Progress { get => _progress; private set => Set(ref _progress, value); }
    public bool IsIndeterminate { get => _isIndeterminate; private set => Set(ref _isIndeterminate, value); }
    public bool CanCancel { get => _canCancel; private set => Set(ref _canCancel, value); }

    public string? Tip
    {
        get => _tip;
        private set { if (Set(ref _tip, value)) Raise(nameof(ShowTip)); }
    }

    public bool ShowTip => Tall && !string.IsNullOrEmpty(Tip);

    /// <summary>
    /// The boot screen cannot be cancelled and shows no tip.
    /// </summary>
    private void ShowBoot()
    {
        LoadingTitle = "Подключаемся";
        LoadingSubtitle = "Проверяем вход и обновления";
        LoadingStats = "";
        Progress = 0;
        IsIndeterminate = true;
        CanCancel = false;
        Tip = null;
        CurrentPage = _loadingPage;
    }

    private void ShowLoading(string title, string subtitle)
    {
        LoadingTitle = title;
        LoadingSubtitle = subtitle;
        LoadingStats = "";
        Progress = 0;
        IsIndeterminate = true;
        CanCancel = true;
        // A random tip from the feed, or none if no tips have loaded.
        Tip = _tips.Count > 0 ? _tips[Random.Shared.Next(_tips.Count)] : null;
        CurrentPage = _loadingPage;
    }

    private void OnSyncProgress(SyncProgress p, string packTitle, SpeedMeter speed)
    {
        IsIndeterminate = false;
        switch (p.Stage)
        {
            case "check":
                LoadingTitle = "Проверяем файлы";
                LoadingSubtitle = "Сверяем сборку «" + packTitle + "» с сервером";
                // Checking fills the first 15% of the bar by file count, and downloading fills the
                // remaining 85% by bytes. For example, 50 of 200 files gives 0.0375, and 30 of 60
                // MB downloaded gives 0.15 + 0.425 = 0.575.
                Progress = p.FilesTotal > 0 ? 0.15 * p.FilesDone / p.FilesTotal : 0;
                LoadingStats = $"{p.FilesDone} / {p.FilesTotal} файлов";
                break;

            case "download":
                speed.Sample(p.BytesDone);
                LoadingTitle = "Собираем мир";
                LoadingSubtitle = "Скачиваем файлы для сервера «" + packTitle + "»";
                // Zero total bytes counts as a finished download.
                var ratio = p.BytesTotal > 0 ? (double)p.BytesDone / p.BytesTotal : 1;
                Progress = 0.15 + 0.85 * ratio;
                var parts = new List<string> { Fmt.Pair(p.BytesDone, p.BytesTotal), $"{ratio * 100:0}%" };
                // Speed and remaining time appear only once the meter has produced a nonzero rate.
                if (speed.BytesPerSecond > 0)
                {
                    parts.Add(Fmt.Speed(speed.BytesPerSecond));
                    parts.Add("осталось " + Fmt.Eta((p.BytesTotal - p.BytesDone) / speed.BytesPerSecond));
                }
                LoadingStats = string.Join("  ·  ", parts);
                break;

            default:
                // Any other stage is shown as complete.
                Progress = 1;
                LoadingStats = "Все файлы на месте";
                break;
        }
    }

    private async Task PlayAsync(bool verifyOnly)
    {
        if (_api is null || _session is null || SelectedPack is null) return;
        var pack = SelectedPack;
        Error = null;
        Status = "";
        IsBusy = true;
        // The source is kept in a field so CancelCommand can reach it; finally disposes it and
        // clears the field.
        _syncCts = new CancellationTokenSource();
        var ct = _syncCts.Token;

        ShowLoading(verifyOnly ? "Проверяем файлы" : "Готовим запуск", "Сервер «" + pack.Title + "»");

        try
        {
            LoadingStats = "Проверка сессии";
            // The session is revalidated before every sync. A null result logs out, and the
            // message is set after LogoutAsync so it remains shown on the login page.
            var session = await _api.EnsureValidAsync(_session, ct);
            if (session is null)
            {
                await LogoutAsync();
                Error = "Сессия истекла — войдите снова.";
                return;
            }
            SetSession(session);

            // Anything that is neither Windows nor macOS is requested as linux.
            var os = OperatingSystem.IsWindows() ? "windows" : OperatingSystem.IsMacOS() ? "macos" : "linux";
            LoadingStats = "Получаем список файлов";
            var manifest = await _api.GetManifestAsync(pack.Pack.Code, os, ct);
            var dir = Path.Combine(GameRoot, manifest.Pack.Code);

            var speed = new SpeedMeter();
            var progress = new Progress<SyncProgress>(p =>
            {
                // Reports delivered after cancellation are dropped so they cannot overwrite the
                // cancelled state.
                if (!ct.IsCancellationRequested) OnSyncProgress(p, pack.Title, speed);
            });

            // Sync runs on the thread pool; the Progress<T> created above posts its reports back
            // to the UI context.
            var result = await Task.Run(
                () => new FileSync(_filesHttp).SyncAsync(dir, manifest.Files, progress, ct), ct);

            if (verifyOnly)
            {
                // Verify-only mode reports what was downloaded or removed and returns home without
                // launching.
                Status = result.Downloaded == 0 && result.Removed == 0
                    ? $"Файлы «{pack.Title}» в порядке"
                    : $"«{pack.Title}»: обновлено файлов {result.Downloaded}, удалено лишних {result.Removed}";
                GoHome();
                return;
            }

            // From here on the launch can no longer be cancelled.
            CanCancel = false;
            IsIndeterminate = true;
            LoadingTitle = "Запускаем игру";
            LoadingSubtitle = "Ещё пара секунд";
            LoadingStats = "";

            var area = _host.PrimaryWorkArea();
            // Fullscreen uses the configured size unchanged. Windowed mode fits that size to the
            // primary work area when the host reports one.
            var fit = _settings.Fullscreen
                ? new WindowFit(_settings.Width, _settings.Height, false)
                : GameWindow.Fit(_settings.Width, _settings.Height, area?.W, area?.H);
            var cmd = LaunchBuilder.Build(manifest, session, new LaunchOptions(
                Directory: dir,
                RamMb: _settings.RamMb,
                JavaOverride: _settings.JavaPath,
                Width: fit.Width,
                Height: fit.Height,
                Fullscreen: _settings.Fullscreen,
                LauncherBrand: "platform-launcher",
                LauncherVersion: AppVersion,
                ProjectUrl: _branding?.Urls.Site));

            var game = GameProcess.Start(cmd, session);
            IsGameRunning = true;
            // Discord shows this process id and start time until WatchGameAsync clears it.
            _discordGame = (game.Id, pack.Pack, DateTimeOffset.Now);
            UpdateDiscord();
            Status = "Игра запущена · " + pack.Title;
            GoHome();
            if (_settings.MinimizeOnLaunch) _host.Minimize();

            // Neither task is awaited. PlayAsync finishes and clears IsBusy while the game runs,
            // and IsGameRunning keeps play disabled.
            _ = WatchGameAsync(game, dir);
            _ = GameWindow.RenameWhenShownAsync(
                game, BrandName, fit.Maximize, CancellationToken.None);
        }
        catch (OperationCanceledException) when (ct.IsCancellationRequested)
        {
            // Cancellation through our own token is reported as a user cancel.
            Status = "Загрузка отменена";
            GoHome();
        }
        catch (OperationCanceledException)
        {
            // Cancellation while our token was never cancelled is treated as the file server
            // timing out.
            Error = "Сервер файлов не отвечает. Проверьте интернет и попробуйте ещё раз.";
            GoHome();
        }
        catch (Exception ex) when (ex is LauncherApiException or SyncException or LaunchException or IOException or UnauthorizedAccessException)
        {
            // Listed failure types show their message and return home. Other exceptions leave this
            // method.
            Error = ex.Message;
            GoHome();
        }
        finally
        {
            IsBusy = false;
            _syncCts?.Dispose();
            _syncCts = null;
        }
    }

    private async Task WatchGameAsync(System.Diagnostics.Process game, string dir)
    {
        try
        {
            await game.WaitForExitAsync();
        }
        finally
        {
            // Cleanup is in finally, so the launcher is restored and Discord reset even if waiting
            // throws.
            IsGameRunning = false;
            _discordGame = null;
            UpdateDiscord();
            Status = "";
            _host.Restore();
            // A nonzero exit code shows an error naming the pack's launcher log file.
            if (game.ExitCode != 0)
            {
                Error = $"Игра завершилась с ошибкой (код {game.ExitCode}). Лог: {Path.Combine(dir, "logs", "launcher-latest.log")}";
            }
            game.Dispose();
        }
    }

    /// <summary>Считает скорость между сэмплами прогресса.</summary>
    private sealed class SpeedMeter
    {
        /// <summary>
        /// _lastT starts at 0, so the first rate is measured from the meter's creation, at least
        /// half a second later.
        /// </summary>
        private readonly System.Diagnostics.Stopwatch _clock = System.Diagnostics.Stopwatch.StartNew();
        private double _lastT;
        private long _lastBytes;

        public double BytesPerSecond { get; private set; }

        public void Sample(long bytes)
        {
            var now = _clock.Elapsed.TotalSeconds;
            var dt = now - _lastT;
            // Samples closer together than 0.5 s are ignored to avoid jumpy readings.
            if (dt < 0.5) return;
            var inst = (bytes - _lastBytes) / dt;
            // The first rate is taken as is, and later ones are smoothed 70/30. For example,
            // 1,000,000 B/s followed by an instant 2,000,000 gives 1,300,000.
            BytesPerSecond = BytesPerSecond == 0 ? inst : BytesPerSecond * 0.7 + inst * 0.3;
            _lastT = now;
            _lastBytes = bytes;
        }
    }
}
