/*
 * Drives the settings and profile pages through MainViewModel on the Avalonia headless platform. A
 * FakeHost records minimize calls and opened links and returns a preset file-picker result. Each
 * test signs in under a fresh storage folder name and waits until packs, balance and head image
 * have loaded. From then on it acts only through commands. Saved values are checked three ways: in
 * view-model labels, by reloading AppStorage, and in the log the launched game writes.
 */
using Avalonia.Headless.XUnit;
using Launcher.App.ViewModels;
using Launcher.Core.Api;
using Launcher.Core.Storage;
using Xunit;

namespace Launcher.Tests;

/// <summary>The settings page's jobs through MainViewModel and SettingsDraft.</summary>
public class SettingsTests
{
    private readonly FakeHost _host = new();
    /// <summary>
    /// A unique folder per test instance keeps saved settings from leaking between tests.
    /// </summary>
    private readonly string _dir = "launcher-" + Guid.NewGuid().ToString("N")[..8];

    private async Task<MainViewModel> SignedInAsync()
    {
        TestEnv.Configure(_dir);
        var vm = new MainViewModel(_host);
        await vm.InitializeAsync();
        (vm.Login, vm.Password) = ("steve", "creeper123");
        vm.LoginCommand.Execute();
        // LoginCommand finishes asynchronously, so the test polls until sign-in and every
        // follow-up load are done.
        await TestEnv.Until(() => !vm.IsBusy && vm.SelectedPack is not null && vm.HasBalance && vm.HasHead);
        return vm;
    }

    [AvaloniaFact]
    public async Task SavedSettingsReachTheNextLaunch()
    {
        var vm = await SignedInAsync();
        vm.OpenSettingsCommand.Execute(null);
        Assert.IsType<SettingsPage>(vm.CurrentPage);
        Assert.True(vm.IsGameSection && vm.ShowSaveBar && vm.IsPlayTab);
        var draft = vm.Draft!;
        Assert.Equal("Рекомендуем 2 ГБ для «Арена»", draft.RamHint);

        // 4.3 GB snaps to 4.5 GB on save, which is 4.5 × 1024 = 4608 MB, as the label, the stored
        // settings and the -Xmx flag all show.
        draft.RamGb = 4.3;
        draft.SelectResolutionCommand.Execute(draft.Resolutions[1]);
        draft.MinimizeOnLaunch = false;
        vm.SaveSettingsCommand.Execute(null);

        Assert.IsType<HomePage>(vm.CurrentPage);
        Assert.Equal("Настройки сохранены", vm.Status);
        Assert.Equal("4,5 ГБ ОЗУ", vm.RamLabel);
        // Loading through a new AppStorage proves the values reached disk, not just the view
        // model.
        Assert.Equal((4608, 1920, 1080, "arena"), new AppStorage(_dir).LoadSettings() is var s ? (s.RamMb, s.Width, s.Height, s.LastPack) : default);

        vm.PlayCommand.Execute();
        await TestEnv.Until(() => vm.IsGameRunning);
        await TestEnv.Until(() => !vm.IsGameRunning);
        var log = File.ReadAllText(Path.Combine(vm.GameRoot, "arena", "logs", "launcher-latest.log"));
        Assert.Contains("-Xmx4608M", log);
        // Carriage returns are stripped so the multi-line argument check also holds with Windows
        // line endings.
        Assert.Contains("--width\n  1920\n  --height\n  1080", log.Replace("\r", ""));
        // MinimizeOnLaunch was turned off, so launching never minimizes the host window.
        Assert.Equal(0, _host.Minimized);
    }

    [AvaloniaFact]
    public async Task InvalidCustomSizeIsRefusedAndResetRestoresDefaults()
    {
        var vm = await SignedInAsync();
        vm.OpenSettingsCommand.Execute(null);
        var draft = vm.Draft!;
        // The last resolution entry is the custom option, which enables the free-text width and
        // height.
        draft.SelectResolutionCommand.Execute(draft.Resolutions[^1]);
        Assert.True(draft.IsCustomResolution);
        // A width of 600 is below the 640 minimum, so saving is refused, the page stays open and
        // nothing is written.
        draft.CustomWidth = "600";
        vm.SaveSettingsCommand.Execute(null);

        Assert.Equal("Разрешение: ширина 640–7680, высота 480–4320.", vm.Error);
        Assert.IsType<SettingsPage>(vm.CurrentPage);
        Assert.Equal(3072, new AppStorage(_dir).LoadSettings().RamMb);

        draft.RamGb = 6;
        draft.Fullscreen = true;
        _host.PickResult = "/usr/bin/java";
        vm.PickJavaCommand.Execute();
        Assert.True(draft.HasJavaPath);
        // Reset restores defaults in the draft: 3 GB of RAM, windowed, the first preset resolution
        // and no Java path.
        vm.ResetSettingsCommand.Execute(null);
        Assert.Equal((3.0, false, false, false), (draft.RamGb, draft.Fullscreen, draft.IsCustomResolution, draft.HasJavaPath));
        Assert.True(draft.Resolutions[0].IsSelected);
    }

    [AvaloniaFact]
    public async Task LauncherSectionClearsTheImageCache()
    {
        var vm = await SignedInAsync();
        var cache = Path.Combine(vm.DataFolder, "cache", "assets");
        // Images loaded during sign-in have already filled the asset cache.
        Assert.NotEmpty(Directory.GetFiles(cache));

        vm.ClearCacheCommand.Execute(null);
        // The freed size is reported in megabytes with one decimal and a comma separator.
        Assert.Matches(@"^Кэш картинок очищен: \d+,\d МБ$", vm.Status);
        Assert.False(Directory.Exists(cache));
    }

    [AvaloniaFact]
    public async Task ProfileTabShowsTheAccount()
    {
        var vm = await SignedInAsync();
        vm.NavProfileCommand.Execute(null);
        Assert.True(vm.IsProfileTab && vm.IsAccountSection && !vm.ShowSaveBar);
        Assert.Equal("Аккаунт", vm.SectionHeading);
        Assert.Equal(("GOLD", "steve@example.com"), (vm.Rank, vm.Email));
        // Numbers use a no-break space as the thousands separator.
        Assert.Equal(("1\u00a0520", "Кристаллы", "48\u00a0200", "Монеты"), (vm.Coins, vm.CoinCode, vm.Tokens, vm.TokenCode));
        Assert.NotNull(vm.HeadHat);

        vm.OpenAccountCommand.Execute(null);
        // The account link is the server's site/profile page, opened through the host.
        Assert.Equal(TestEnv.Server() + "site/profile", _host.Opened.Single());
        // Choosing the fourth section, About, switches back to the play tab.
        vm.SelectSectionCommand.Execute(vm.Sections[3]);
        Assert.True(vm.IsAboutSection && vm.IsPlayTab);
    }
}

/// <summary>The view-model rules the jobs rest on.</summary>
public class ViewModelRuleTests
{
    private static PackItem Pack(int online, int capacity, bool maintenance = false) =>
        new(new PackSummary("c", "Техно Индустрия", "modded", null, online, capacity, "tag", "notice", "1.12.2", null, "forge",
            null, maintenance, "1", null, 2048));

    [AvaloniaFact]
    public void PackTileFillsByShareOfCapacity()
    {
        int Lit(PackItem p) => p.Fill.Count(b => ReferenceEquals(b, p.AccentBrush));
        // Five segments light by share of capacity: 7 of 100 lights one, 61 lights four (3.05
        // rounded up), and 150 caps at five. With zero capacity, no players lights none and any
        // players light one.
        Assert.Equal([1, 4, 5, 0, 1], new[] { Pack(7, 100), Pack(61, 100), Pack(150, 100), Pack(0, 0), Pack(3, 0) }.Select(Lit));
        // Initials come from the two words of the name. Under maintenance the pack is not ready,
        // and the online text shows the marker instead of a count.
        Assert.Equal(("ТИ", "notice", "ТЕХ", false), Pack(1, 2, maintenance: true) is var m ? (m.Initials, m.Tagline, m.OnlineShort, m.Ready) : default);
        Assert.Equal("Minecraft 1.12.2 · forge", Pack(1, 2).Description);
    }

    [Fact]
    public void FormatsAreRussian()
    {
        Assert.Equal("1\u00a0520", Fmt.Number(1520));
        Assert.Equal(("2 ГБ", "1,5 ГБ"), (Fmt.Gb(2048), Fmt.Gb(1536)));
        // 512 MiB and 2 GiB are shown in one unit with a comma decimal.
        Assert.Equal("0,5 / 2 ГБ", Fmt.Pair(512L << 20, 2L << 30));
        // Durations rounded up: 61.2 s gives 62 seconds, 150 s gives three minutes, and anything
        // under a second gets its own phrase.
        Assert.Equal(("~62 с", "~3 мин", "меньше секунды"), (Fmt.Eta(61.2), Fmt.Eta(150), Fmt.Eta(0.5)));
        // A one-word name gives its first two letters upper-cased, and an empty name falls back to
        // a question mark.
        Assert.Equal(("MN", "?"), (Fmt.Initials("Minecraft"), Fmt.Initials("")));
    }
}
