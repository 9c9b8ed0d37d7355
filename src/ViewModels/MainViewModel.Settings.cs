/*
 * Backs the settings page. OpenSettings builds a SettingsDraft from the current UserSettings, and
 * the page edits that draft. SaveSettings asks the draft to build new settings. On success,
 * PersistSettings replaces _settings, writes it to storage, raises derived values and reconfigures
 * Discord. The section index drives the section flags, the save bar and the top tabs. The
 * remaining commands pick files, open folders or open site links through the shell host.
 */
using System.Collections.ObjectModel;
using System.IO;
using Launcher.Core.Storage;

namespace Launcher.App.ViewModels;

/// <summary>Раздел настроек.</summary>
public sealed partial class MainViewModel
{
    public ObservableCollection<SettingsSection> Sections { get; }

    public int RamMaxMb { get; }

    public string AppVersion { get; }

    private string _apiAddress = "";
    public string ApiAddress { get => _apiAddress; private set => Set(ref _apiAddress, value); }

    public string DataFolder => _storage?.Root ?? "";

    public string RamLabel => Fmt.Gb(_settings.RamMb) + " ОЗУ";

    /// <summary>
    /// A custom folder wins over the storage default; the value is empty before storage exists.
    /// </summary>
    public string GameRoot => _settings.GameRoot ?? _storage?.DefaultGameRoot ?? "";

    private SettingsDraft? _draft;
    public SettingsDraft? Draft { get => _draft; private set => Set(ref _draft, value); }

    private int _selectedSectionIndex;

    public int SelectedSectionIndex
    {
        get => _selectedSectionIndex;
        private set
        {
            if (!Set(ref _selectedSectionIndex, value)) return;
            // The play and profile tabs depend on the section as well as the page, so they are
            // raised here too.
            Raise(nameof(IsGameSection), nameof(IsLauncherSection), nameof(IsAccountSection), nameof(IsAboutSection),
                nameof(SectionHeading), nameof(IsPlayTab), nameof(IsProfileTab), nameof(ShowSaveBar));
        }
    }

    public bool IsGameSection => SelectedSectionIndex == 0;
    public bool IsLauncherSection => SelectedSectionIndex == 1;
    public bool IsAccountSection => SelectedSectionIndex == 2;
    public bool IsAboutSection => SelectedSectionIndex == 3;

    /// <summary>
    /// The save bar is shown only in the game and launcher sections.
    /// </summary>
    public bool ShowSaveBar => SelectedSectionIndex <= 1;

    /// <summary>
    /// The index is used directly into Sections, so it must stay within the four sections built in
    /// the constructor.
    /// </summary>
    public string SectionHeading => Sections[SelectedSectionIndex].Heading;

    public RelayCommand OpenSettingsCommand { get; }
    public RelayCommand SelectSectionCommand { get; }
    public RelayCommand SaveSettingsCommand { get; }
    public RelayCommand ResetSettingsCommand { get; }
    public AsyncCommand PickGameRootCommand { get; }
    public AsyncCommand PickJavaCommand { get; }
    public RelayCommand ClearJavaCommand { get; }
    public RelayCommand ClearCacheCommand { get; }
    public AsyncCommand OpenLogsCommand { get; }
    public AsyncCommand OpenDataFolderCommand { get; }
    public RelayCommand OpenAccountCommand { get; }
    public RelayCommand OpenSiteCommand { get; }
    public RelayCommand OpenRulesCommand { get; }

    private void OpenSettings(int section)
    {
        if (_storage is null) return;
        // RAM hints come from the selected pack or, with none selected, from the pack with the
        // largest minimum RAM. With no packs the minimum is 0.
        var heaviest = SelectedPack
                       ?? _packs.OrderByDescending(p => p.Pack.MinRamMb).FirstOrDefault();
        Draft = new SettingsDraft(_settings, _storage.DefaultGameRoot, RamMaxMb, heaviest?.Pack.MinRamMb ?? 0,
            heaviest?.Title);
        SelectSection(section);
        CurrentPage = _settingsPage;
        // DataFolder — вычисляемое свойство, его обновляем явно.
        Raise(nameof(IsPlayTab), nameof(IsProfileTab), nameof(DataFolder));
    }

    private void SelectSection(int index)
    {
        SelectedSectionIndex = index;
        foreach (var s in Sections) s.IsSelected = s.Index == index;
    }

    private void SaveSettings()
    {
        if (Draft is null) return;
        // A null result means validation failed, and error holds the message to show.
        var built = Draft.Build(out var error);
        if (built is null)
        {
            Error = error;
            return;
        }

        Error = null;
        PersistSettings(built);
        Status = "Настройки сохранены";
        GoHome();
    }

    private void PersistSettings(UserSettings s)
    {
        // Every settings change goes through here, so storage, RamLabel, GameRoot and Discord
        // follow _settings.
        _settings = s;
        _storage?.SaveSettings(s);
        Raise(nameof(RamLabel), nameof(GameRoot));
        ConfigureDiscord();
    }

    private async Task PickGameRootAsync()
    {
        if (Draft is null) return;
        var picked = await _host.PickFolderAsync("Папка игры", Draft.GameRoot);
        // A cancelled picker returns null and leaves the draft unchanged.
        if (picked is not null) Draft.GameRoot = picked;
    }

    private async Task PickJavaAsync()
    {
        if (Draft is null) return;
        var picked = await _host.PickFileAsync("Исполняемый файл Java");
        if (picked is not null) Draft.JavaPath = picked;
    }

    private void ClearCache()
    {
        // Without an asset cache nothing is cleared and 0 is reported.
        var freed = _assets?.Clear() ?? 0;
        Status = "Кэш картинок очищен: " + Fmt.Mb(freed) + " МБ";
    }

    private Task OpenLogsAsync()
    {
        // The selected pack's logs folder is preferred, with a fallback to the game root when it
        // does not exist. The folder is created so there is always something to open.
        var dir = SelectedPack is null
            ? GameRoot
            : Path.Combine(GameRoot, SelectedPack.Pack.Code, "logs");
        if (!Directory.Exists(dir)) dir = GameRoot;
        Directory.CreateDirectory(dir);
        return _host.OpenFolderAsync(dir);
    }

    private void OpenSite(string path)
    {
        // The path is appended after trimming the site's trailing slash, for example "/rules".
        // Without branding nothing opens.
        Open(_branding is null ? null : _branding.Urls.Site.TrimEnd('/') + path);
    }

    private void Open(string? url)
    {
        // Only absolute http or https URLs reach the shell.
        if (url is null || !Uri.TryCreate(url, UriKind.Absolute, out var uri)) return;
        if (uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeHttp) return;
        _host.OpenUrlAsync(uri.ToString());
    }
}
