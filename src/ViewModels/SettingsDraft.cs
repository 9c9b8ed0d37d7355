/*
 * Holds an editable copy of UserSettings for the settings form. The constructor sets the RAM
 * ceiling, the hint and the resolution presets, then Load copies the stored values into bindable
 * properties. Reset runs Load again with default values. Build checks the custom resolution and
 * makes a new UserSettings from the stored original with a with-expression, so fields the form
 * does not edit keep their stored values.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using Launcher.Core.Storage;

namespace Launcher.App.ViewModels;

/// <summary>Черновик формы настроек: то, что пользователь сейчас редактирует.
/// «Сохранить» превращает его в настоящий UserSettings, «Сбросить» – возвращает значения по умолчанию.</summary>
public sealed class SettingsDraft : ViewModelBase
{
    /// <summary>
    /// This is the base for Build's with-expression, so fields the form does not show carry over
    /// unchanged.
    /// </summary>
    private readonly UserSettings _origin;
    private readonly string _defaultGameRoot;

    public const double RamStepGb = 0.5;

    public SettingsDraft(UserSettings s, string defaultGameRoot, int ramMaxMb, int recommendedMb, string? recommendedFor)
    {
        _origin = s;
        _defaultGameRoot = defaultGameRoot;

        // Rounds the available memory down to a 0.5 GB step, with 1 GB as the floor. For example,
        // 7000 MB is 6.836 GB, or 13.67 steps, which floors to 13 steps, giving 6.5 GB.
        RamMaxGb = Math.Max(1, Math.Floor(ramMaxMb / 1024.0 / RamStepGb) * RamStepGb);
        RamHint = recommendedFor is null
            ? "Сколько памяти отдать игре"
            : $"Рекомендуем {Fmt.Gb(recommendedMb)} для «{recommendedFor}»";

        Resolutions = new ObservableCollection<ResolutionOption>
        {
            new("1280×720", 1280, 720),
            new("1920×1080", 1920, 1080),
            new("2560×1440", 2560, 1440),
            new("Своё", 0, 0),
        };
        // Parameters that are not a ResolutionOption are ignored.
        SelectResolutionCommand = new RelayCommand(p => { if (p is ResolutionOption r) SelectResolution(r); });

        Load(s);
    }

    private void Load(UserSettings s)
    {
        // The setter snaps the value again in the same way. For example, 3328 MB is 3.25 GB, or
        // 6.5 steps, and Math.Round's default to-even rounding gives 6 steps, so 3.0 GB.
        RamGb = Math.Clamp(Math.Round(s.RamMb / 1024.0 / RamStepGb) * RamStepGb, 1.0, RamMaxGb);

        // An unset width or height counts as 1280×720. A size that matches no preset falls back to
        // the last entry, the custom option.
        var match = Resolutions.FirstOrDefault(r => r.Width == (s.Width ?? 1280) && r.Height == (s.Height ?? 720))
                    ?? Resolutions[^1];
        // The custom fields always get the stored size, so switching to the custom option later
        // shows the current values.
        CustomWidth = (s.Width ?? 1280).ToString(CultureInfo.InvariantCulture);
        CustomHeight = (s.Height ?? 720).ToString(CultureInfo.InvariantCulture);
        SelectResolution(match);

        Fullscreen = s.Fullscreen;
        GameRoot = s.GameRoot ?? _defaultGameRoot;
        JavaPath = s.JavaPath ?? "";
        MinimizeOnLaunch = s.MinimizeOnLaunch;
        DiscordStatus = s.DiscordStatus;
    }

    public double RamMaxGb { get; }
    /// <summary>Подсказка рядом со слайдером памяти.</summary>
    public string RamHint { get; }

    private double _ramGb;
    public double RamGb
    {
        get => _ramGb;
        // The value is snapped to the step and clamped to 1..RamMaxGb, and RamLabel is raised only
        // when Set reports a change.
        set { if (Set(ref _ramGb, Math.Clamp(Math.Round(value / RamStepGb) * RamStepGb, 1.0, RamMaxGb))) Raise(nameof(RamLabel)); }
    }
    /// <summary>
    /// Megabytes come from truncating gigabytes times 1024, so 6.5 GB gives 6656 MB.
    /// </summary>
    public string RamLabel => Fmt.Gb((int)(RamGb * 1024));

    public ObservableCollection<ResolutionOption> Resolutions { get; }
    public RelayCommand SelectResolutionCommand { get; }

    /// <summary>Поля ручного ввода разрешения видны только когда выбрано «Своё».</summary>
    private ResolutionOption? _resolution;
    public bool IsCustomResolution => _resolution?.IsCustom ?? false;

    private void SelectResolution(ResolutionOption r)
    {
        _resolution = r;
        // Marks only the chosen instance, compared by reference, and clears the selection flag on
        // every other option.
        foreach (var o in Resolutions) o.IsSelected = ReferenceEquals(o, r);
        Raise(nameof(IsCustomResolution));
    }

    private string _customWidth = "1280";
    public string CustomWidth { get => _customWidth; set => Set(ref _customWidth, value); }
    private string _customHeight = "720";
    public string CustomHeight { get => _customHeight; set => Set(ref _customHeight, value); }

    private bool _fullscreen;
    public bool Fullscreen { get => _fullscreen; set => Set(ref _fullscreen, value); }

    private string _gameRoot = "";
    public string GameRoot { get => _gameRoot; set => Set(ref _gameRoot, value); }

    private string _javaPath = "";
    public string JavaPath
    {
        get => _javaPath;
        // HasJavaPath is derived from JavaPath, so it is raised together with a change.
        set { if (Set(ref _javaPath, value)) Raise(nameof(HasJavaPath)); }
    }
    public bool HasJavaPath => !string.IsNullOrWhiteSpace(JavaPath);

    private bool _minimizeOnLaunch;
    public bool MinimizeOnLaunch { get => _minimizeOnLaunch; set => Set(ref _minimizeOnLaunch, value); }

    private bool _discordStatus;
    public bool DiscordStatus { get => _discordStatus; set => Set(ref _discordStatus, value); }

    /// <summary>Сброс к значениям по умолчанию; выбранная сборка и «запомнить меня» сохраняются.</summary>
    public void Reset() => Load(new UserSettings(3072, null, null, _origin.LastPack, null, null, false, true, _origin.RememberMe, true));

    /// <summary>Собирает настоящий UserSettings. <paramref name="error"/> заполняется, если ручное
    /// разрешение не прошло проверку.</summary>
    public UserSettings? Build(out string? error)
    {
        error = null;
        // For a preset these come from the option itself. A custom choice replaces them below,
        // after its fields pass the check.
        int? w = _resolution?.Width, h = _resolution?.Height;
        if (IsCustomResolution)
        {
            // A non-numeric or out-of-range value makes Build return null with a message. For
            // example, a width of 600 fails the 640 minimum.
            if (!int.TryParse(CustomWidth, out var cw) || !int.TryParse(CustomHeight, out var ch)
                || cw < 640 || cw > 7680 || ch < 480 || ch > 4320)
            {
                error = "Разрешение: ширина 640–7680, высота 480–4320.";
                return null;
            }
            (w, h) = (cw, ch);
        }

        return _origin with
        {
            RamMb = (int)(RamGb * 1024),
            // 1280×720 считается значением по умолчанию и хранится как «не задано».
            Width = (w is 1280 && h is 720) ? null : w,
            Height = (w is 1280 && h is 720) ? null : h,
            Fullscreen = Fullscreen,
            GameRoot = string.Equals(GameRoot.Trim(), _defaultGameRoot, StringComparison.OrdinalIgnoreCase)
                       || GameRoot.Trim() == "" ? null : GameRoot.Trim(),
            JavaPath = string.IsNullOrWhiteSpace(JavaPath) ? null : JavaPath.Trim(),
            MinimizeOnLaunch = MinimizeOnLaunch,
            DiscordStatus = DiscordStatus,
        };
    }
}
