/*
 * Core of the main view model. It holds the shell host, the lazily created API client, storage and
 * asset cache, the current session and settings, and the five page objects. The constructor builds
 * the pages and commands, but nothing calls the network until InitializeAsync runs. Navigation is
 * a single CurrentPage property. The tab flags derive from it and from the settings section, and
 * GoHome chooses home or login from IsLoggedIn.
 */
using System.Collections.ObjectModel;
using System.Reflection;
using Launcher.Core.Api;
using Launcher.Core.Discord;
using Launcher.Core.Launch;
using Launcher.Core.Storage;
using Launcher.Core.Sync;

namespace Launcher.App.ViewModels;

public sealed partial class MainViewModel : ViewModelBase
{
    private readonly IShellHost _host;

    /// <summary>
    /// These are created in InitializeAsync and are null until then, which is why commands check
    /// them before use.
    /// </summary>
    private ApiClient? _api;
    private AppStorage? _storage;
    private AssetCache? _assets;

    private Branding? _branding;
    private Session? _session;
    /// <summary>
    /// Defaults used until InitializeAsync loads the stored settings.
    /// </summary>
    private UserSettings _settings = new(3072, null, null, null, null, null, false, true, true, true);
    private CancellationTokenSource? _syncCts;

    private readonly LoginPage _loginPage;
    private readonly HomePage _homePage;
    private readonly LoadingPage _loadingPage;
    private readonly SettingsPage _settingsPage;
    private readonly NewsPage _newsPage;

    public MainViewModel(IShellHost host)
    {
        _host = host;

        _loginPage = new LoginPage(this);
        _homePage = new HomePage(this);
        _loadingPage = new LoadingPage(this);
        _settingsPage = new SettingsPage(this);
        _newsPage = new NewsPage(this);

        // The app starts on the loading page. The field is set directly because nothing is bound
        // yet.
        _currentPage = _loadingPage;

        LoginCommand = new AsyncCommand(LoginAsync, () => !IsBusy);
        LogoutCommand = new AsyncCommand(LogoutAsync);
        RetryCommand = new AsyncCommand(InitializeAsync, () => !IsBusy);
        PlayCommand = new AsyncCommand(() => PlayAsync(false), () => CanPlay);
        // Verify does not depend on the pack's Ready flag, only on the pack having a release.
        VerifyFilesCommand = new AsyncCommand(() => PlayAsync(true), () => !IsBusy && !IsGameRunning && SelectedPack?.Pack.Release is not null);
        // Cancels the running sync if there is one; otherwise it does nothing.
        CancelCommand = new RelayCommand(_ => _syncCts?.Cancel());
        SelectPackCommand = new RelayCommand(p => { if (p is PackItem item) SelectedPack = item; });
        OpenNewsCommand = new RelayCommand(p => { if (p is NewsItem item) Open(item.News.Url); });
        NavPlayCommand = new RelayCommand(_ => GoHome());
        NavNewsCommand = new AsyncCommand(OpenNewsAsync);
        NavShopCommand = new RelayCommand(_ => OpenSite("/#shop"));
        // The profile tab opens settings at index 2, the account section.
        NavProfileCommand = new RelayCommand(_ => OpenSettings(2));
        OpenSettingsCommand = new RelayCommand(_ => OpenSettings(0));
        SelectSectionCommand = new RelayCommand(p => { if (p is SettingsSection s) SelectSection(s.Index); });
        SaveSettingsCommand = new RelayCommand(_ => SaveSettings());
        ResetSettingsCommand = new RelayCommand(_ => Draft?.Reset());
        PickGameRootCommand = new AsyncCommand(PickGameRootAsync);
        PickJavaCommand = new AsyncCommand(PickJavaAsync);
        ClearJavaCommand = new RelayCommand(_ => { if (Draft is not null) Draft.JavaPath = ""; });
        ClearCacheCommand = new RelayCommand(_ => ClearCache());
        OpenLogsCommand = new AsyncCommand(OpenLogsAsync);
        OpenDataFolderCommand = new AsyncCommand(() => _storage is null ? Task.CompletedTask : _host.OpenFolderAsync(_storage.Root));
        OpenAccountCommand = new RelayCommand(_ => OpenSite("/profile"));
        OpenSiteCommand = new RelayCommand(_ => OpenSite(""));
        OpenRulesCommand = new RelayCommand(_ => OpenSite("/rules"));
        OpenRegisterCommand = new RelayCommand(_ => Open(_branding?.Urls.Register ?? _branding?.Urls.Site));
        OpenRecoveryCommand = new RelayCommand(_ => Open(_branding?.Urls.Recovery ?? _branding?.Urls.Site));
        DismissErrorCommand = new RelayCommand(_ => Error = null);

        Sections = new ObservableCollection<SettingsSection>
        {
            new(0, "Игра", "Настройки игры"),
            new(1, "Лаунчер", "Лаунчер"),
            new(2, "Аккаунт", "Аккаунт"),
            new(3, "О программе", "О программе"),
        };

        // The RAM upper limit is available memory in MB minus 1024, but never below 2048. For
        // example, 16384 MB available gives 15360.
        RamMaxMb = (int)Math.Max(2048, GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / 1048576 - 1024);
        // The version comes from the informational version without its "+" suffix, else from
        // major.minor.build of the assembly version, else "1.0.0".
        AppVersion = typeof(MainViewModel).Assembly
            .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?
            .InformationalVersion.Split('+')[0]
            ?? typeof(MainViewModel).Assembly.GetName().Version?.ToString(3) ?? "1.0.0";
    }

    // ------------------------------------------------------------ Навигация

    private Page _currentPage;

    public Page CurrentPage
    {
        get => _currentPage;
        private set
        {
            if (!Set(ref _currentPage, value)) return;
            // The tab flags depend on the page, so they are raised on every page change.
            Raise(nameof(IsPlayTab), nameof(IsNewsTab), nameof(IsProfileTab), nameof(ShowTabs));
        }
    }

    /// <summary>
    /// Tabs are hidden while logged out and on the loading page.
    /// </summary>
    public bool ShowTabs => IsLoggedIn && CurrentPage is not LoadingPage;
    /// <summary>
    /// Settings count as the play tab except in the account section, which lights the profile tab
    /// instead.
    /// </summary>
    public bool IsPlayTab => CurrentPage is HomePage || (CurrentPage is SettingsPage && SelectedSectionIndex != 2);
    public bool IsNewsTab => CurrentPage is NewsPage;
    public bool IsProfileTab => CurrentPage is SettingsPage && SelectedSectionIndex == 2;

    public RelayCommand NavPlayCommand { get; }
    public AsyncCommand NavNewsCommand { get; }
    public RelayCommand NavShopCommand { get; }
    public RelayCommand NavProfileCommand { get; }

    public void Back()
    {
        // Back only leaves the settings and news pages; on other pages it does nothing.
        if (CurrentPage is SettingsPage or NewsPage) GoHome();
    }

    private void GoHome()
    {
        // Logged-out users land on the login page instead of home.
        CurrentPage = IsLoggedIn ? _homePage : _loginPage;
    }
}
