/*
 * Starts the launcher and handles password sign-in and sign-out. InitializeAsync reads the config
 * and creates the API client, storage and asset cache once. It applies cached branding and then
 * fresh branding, and tries to resume a stored session. A valid session goes through SetSession to
 * EnterHomeAsync; any other outcome ends on the login page. LoginAsync and LogoutAsync share the
 * _session field and the same page switching, and IsBusy disables login, retry and file
 * verification while work is running.
 */
using System.Net.Http;
using Launcher.Core.Api;
using Launcher.Core.Discord;
using Launcher.Core.Launch;
using Launcher.Core.Storage;
using Launcher.Core.Sync;

namespace Launcher.App.ViewModels;

/// <summary>Загрузка лаунчера, вход и выход.</summary>
public sealed partial class MainViewModel
{
    /// <summary>
    /// API calls time out after 30 seconds. File downloads use a separate client with a 10-minute
    /// timeout so the API limit does not apply to them.
    /// </summary>
    private readonly HttpClient _apiHttp = new() { Timeout = TimeSpan.FromSeconds(30) };
    private readonly HttpClient _filesHttp = new() { Timeout = TimeSpan.FromMinutes(10) };

    private bool _isLoggedIn;
    private string _login = "";
    private string _password = "";
    private bool _rememberMe = true;
    private string? _error;
    private string _status = "";
    private bool _offline;
    private bool _isBusy;

    public bool IsLoggedIn
    {
        get => _isLoggedIn;
        // ShowTabs reads IsLoggedIn, so it is raised whenever the login state actually changes.
        private set { if (Set(ref _isLoggedIn, value)) Raise(nameof(ShowTabs)); }
    }

    public string Login { get => _login; set => Set(ref _login, value); }
    public string Password { get => _password; set => Set(ref _password, value); }
    public bool RememberMe { get => _rememberMe; set => Set(ref _rememberMe, value); }

    public string? Error
    {
        get => _error;
        set { if (Set(ref _error, value)) Raise(nameof(HasError)); }
    }

    public bool HasError => !string.IsNullOrEmpty(Error);

    public string Status
    {
        get => _status;
        set { if (Set(ref _status, value)) Raise(nameof(HasStatus)); }
    }

    public bool HasStatus => !string.IsNullOrEmpty(Status);

    public bool Offline { get => _offline; private set => Set(ref _offline, value); }

    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            // Only a real change refreshes the commands whose CanExecute reads IsBusy, and then
            // the derived play-button properties.
            if (!Set(ref _isBusy, value)) return;
            LoginCommand.Refresh();
            RetryCommand.Refresh();
            VerifyFilesCommand.Refresh();
            RaisePlay();
        }
    }

    public AsyncCommand LoginCommand { get; }
    public AsyncCommand LogoutCommand { get; }
    public AsyncCommand RetryCommand { get; }
    public RelayCommand OpenRegisterCommand { get; }
    public RelayCommand OpenRecoveryCommand { get; }
    public RelayCommand DismissErrorCommand { get; }

    // ------------------------------------------------------- Загрузка и вход

    public async Task InitializeAsync()
    {
        Error = null;
        ShowBoot();

        try
        {
            var config = AppStorage.LoadConfig();
            // ??= keeps the client from an earlier run, so Retry reuses it. TrimEnd removes every
            // trailing slash before one is added back, so the base URI always ends in exactly one
            // slash.
            _api ??= new ApiClient(_apiHttp, new Uri(config.ApiUrl.TrimEnd('/') + "/"));
            ApiAddress = config.ApiUrl;

            _storage ??= new AppStorage(config.DataDirName);
            _assets ??= new AssetCache(_apiHttp, _storage.Root);

            _settings = _storage.LoadSettings();
            RememberMe = _settings.RememberMe;
            // RamLabel and GameRoot are computed from _settings, so they are raised by hand after
            // it is replaced.
            Raise(nameof(RamLabel), nameof(GameRoot));

            var cachedBranding = _storage.LoadBranding();
            // Cached branding is applied first so the window is themed before the network answers.
            if (cachedBranding is not null) ApplyBranding(cachedBranding);

            try
            {
                var fresh = await _api.GetBrandingAsync();
                _storage.SaveBranding(fresh);
                ApplyBranding(fresh);
                Offline = false;
            }
            catch (LauncherApiException) when (cachedBranding is not null)
            {
                // An API failure here only counts as offline when cached branding exists. Without
                // a cache the exception reaches the outer catch, which shows an error on the login
                // page.
                Offline = true;
            }

            // With remember-me off, the session lives only in memory. A retry reuses _session
            // instead of reading storage.
            var stored = _settings.RememberMe ? _storage.LoadSession() : _session;
            if (stored is not null)
            {
                // A null result is treated as an unusable session. It is cleared from storage and
                // the flow falls through to the login page.
                var session = await _api.EnsureValidAsync(stored);
                if (session is not null)
                {
                    SetSession(session);
                    await EnterHomeAsync();
                    return;
                }

                _storage.ClearSession();
            }

            CurrentPage = _loginPage;
        }
        catch (Exception ex)
        {
            // Only LauncherApiException marks the launcher offline and shows its message
            // unchanged. Any other exception gets a prefixed startup-error message.
            Offline = ex is LauncherApiException;
            Error = ex is LauncherApiException api
                ? api.Message
                : "Ошибка запуска лаунчера: " + ex.Message;
            CurrentPage = _loginPage;
        }
    }

    private void SetSession(Session s)
    {
        _session = s;
        // нет галочки «запомнить меня» — токен живёт только до закрытия лаунчера
        if (RememberMe) _storage!.SaveSession(s);
        else _storage!.ClearSession();
        PlayerName = s.Profile.Name;
        // The initial is the first character upper-cased, or "?" for an empty name. For example,
        // "steve" gives "S".
        PlayerInitial = s.Profile.Name.Length > 0 ? s.Profile.Name[..1].ToUpperInvariant() : "?";
        IsLoggedIn = true;
    }

    // --------------------------------------------------------- Парольный вход

    private async Task LoginAsync()
    {
        // If boot failed before the API client existed, login retries initialization first and
        // gives up if the client is still missing.
        if (_api is null) { await InitializeAsync(); if (_api is null) return; }

        Error = null;
        // A whitespace-only login is rejected, but the password is only checked for being empty.
        if (string.IsNullOrWhiteSpace(Login) || string.IsNullOrEmpty(Password))
        {
            Error = "Введите никнейм (или почту) и пароль.";
            return;
        }

        IsBusy = true;
        try
        {
            var session = await _api.LoginAsync(Login.Trim(), Password);
            // The password is cleared only after a successful call; after a failed one it stays in
            // the field.
            Password = "";
            // The checkbox value is written to settings only when it differs, so the next
            // InitializeAsync reads the same choice that SetSession applies now.
            if (_settings.RememberMe != RememberMe) PersistSettings(_settings with { RememberMe = RememberMe });
            SetSession(session);
            await EnterHomeAsync();
        }
        catch (LauncherApiException ex)
        {
            Error = ex.Message;
        }
        finally { IsBusy = false; }
    }

    private async Task LogoutAsync()
    {
        if (_session is not null && _api is not null)
        {
            // The server-side logout is attempted first. Local state below is cleared even if that
            // call fails.
            try { await _api.LogoutAsync(_session); }
            catch (LauncherApiException) { /* сетевая ошибка выхода не критична */ }
        }

        _storage?.ClearSession();
        _session = null;
        IsLoggedIn = false;
        // Packs, groups, selection and profile are emptied so the next account starts from a blank
        // home page.
        Groups.Clear();
        _packs.Clear();
        SelectedPack = null;
        ClearProfile();
        CurrentPage = _loginPage;
    }

    private async Task EnterHomeAsync()
    {
        CurrentPage = _homePage;
        // The home page is shown before loading. Packs, feed and profile load concurrently, and
        // each one handles its own API errors.
        await Task.WhenAll(LoadPacksAsync(), LoadFeedAsync(), LoadProfileAsync());
    }
}
