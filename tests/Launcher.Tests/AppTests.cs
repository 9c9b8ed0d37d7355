/*
 * Drives MainViewModel end to end in Avalonia headless tests. Each test configures TestEnv with a
 * data folder and API address, builds the view model on FakeHost and awaits InitializeAsync. It
 * then executes commands and polls state with TestEnv.Until, since Execute returns before the work
 * is done. Tests that reuse a data folder build a second view model on it to check what a start
 * keeps from the one before. The last test uses a real MainWindow instead of FakeHost and checks
 * which controls are visible.
 */
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.LogicalTree;
using Launcher.App;
using Launcher.App.ViewModels;
using Launcher.Core.Api;
using Launcher.Core.Storage;
using Xunit;

namespace Launcher.Tests;

/// <summary>The launcher's jobs, through MainViewModel with the real Core against the stub server.</summary>
public class AppTests
{
    /// <summary>
    /// The assertions read its Minimized count and Opened list.
    /// </summary>
    private readonly FakeHost _host = new();

    private async Task<MainViewModel> StartAsync(string? dataDir = null)
    {
        TestEnv.Configure(dataDir);
        var vm = new MainViewModel(_host);
        await vm.InitializeAsync();
        return vm;
    }

    private async Task<MainViewModel> SignedInAsync(string dataDir, bool rememberMe = true)
    {
        var vm = await StartAsync(dataDir);
        (vm.Login, vm.Password, vm.RememberMe) = ("steve", "creeper123", rememberMe);
        vm.LoginCommand.Execute();
        // Waits for every part of the home screen, not just the page switch, so later assertions
        // don't race the remaining loads.
        await TestEnv.Until(() => !vm.IsBusy && vm.SelectedPack is not null && vm.HasBalance && vm.HomeNews.Count > 0);
        return vm;
    }

    /// <summary>
    /// A random eight-hex-character folder name, so each test has its own saved state.
    /// </summary>
    private static string NewDir() => "launcher-" + Guid.NewGuid().ToString("N")[..8];

    private static string GameLog(MainViewModel vm) => File.ReadAllText(Path.Combine(vm.GameRoot, "arena", "logs", "launcher-latest.log"));

    [AvaloniaFact]
    public async Task SignInShowsErrorsThenHome()
    {
        var vm = await StartAsync();
        Assert.IsType<LoginPage>(vm.CurrentPage);
        Assert.Equal("Stub Craft", vm.BrandName);
        Assert.Equal(("STUB", " CRAFT"), (vm.BrandFirst, vm.BrandRest));

        // With empty fields the error is set at once, so no wait is needed.
        vm.LoginCommand.Execute();
        Assert.Equal("Введите никнейм (или почту) и пароль.", vm.Error);

        (vm.Login, vm.Password) = ("steve", "wrong");
        vm.LoginCommand.Execute();
        await TestEnv.Until(() => !vm.IsBusy && vm.Error == "Неверный никнейм или пароль.");
        Assert.IsType<LoginPage>(vm.CurrentPage);
        // A failed sign-in keeps the typed password; a successful one clears it, as asserted
        // further down.
        Assert.Equal("wrong", vm.Password);

        vm.Password = "creeper123";
        vm.LoginCommand.Execute();
        await TestEnv.Until(() => vm.SelectedPack is not null && vm.HomeNews.Count == 3);
        Assert.IsType<HomePage>(vm.CurrentPage);
        Assert.True(vm.ShowTabs);
        Assert.Null(vm.Error);
        Assert.Equal("", vm.Password);
        Assert.Equal(("Steve", "S"), (vm.PlayerName, vm.PlayerInitial));
        Assert.Equal(["МИНИ-ИГРЫ", "МОДЫ"], vm.Groups.Select(g => g.Title));
        // Packs keep their order within a group, and arena, the first, is also the default
        // selection.
        Assert.Equal(["arena", "survival"], vm.Groups[0].Items.Select(p => p.Pack.Code));
        Assert.Equal("arena", vm.SelectedPack!.Pack.Code);
    }

    [AvaloniaFact]
    public async Task RememberMeDecidesWhereTheNextStartGoes()
    {
        var remembered = NewDir();
        await SignedInAsync(remembered);
        // A second view model on the same folder plays the part of the next launcher start.
        var next = await StartAsync(remembered);
        Assert.IsType<HomePage>(next.CurrentPage);
        Assert.Equal("Steve", next.PlayerName);

        var forgotten = NewDir();
        await SignedInAsync(forgotten, rememberMe: false);
        var again = await StartAsync(forgotten);
        Assert.IsType<LoginPage>(again.CurrentPage);
        Assert.False(again.RememberMe);
    }

    [AvaloniaFact]
    public async Task OfflineStartKeepsCachedBrandingAndOffersRetry()
    {
        var dir = NewDir();
        await StartAsync(dir);
        // Nothing normally listens on loopback port 9, so every request fails to connect, while
        // the branding saved by the first start in dir remains.
        TestEnv.Configure(dir, "http://127.0.0.1:9/");
        var vm = new MainViewModel(_host);
        await vm.InitializeAsync();

        Assert.True(vm.Offline);
        Assert.Equal("Stub Craft", vm.BrandName);
        Assert.IsType<LoginPage>(vm.CurrentPage);
        Assert.True(vm.RetryCommand.CanExecute());
    }

    [AvaloniaFact]
    public async Task NewsTabOfflineShowsTheErrorInsteadOfFailing()
    {
        // A data folder that does not exist makes every data route fail. The server is also
        // stopped after start-up, so the news request meets a closed port and has to surface as
        // the connection error.
        var server = await StubServer.Stub.StartAsync("http://127.0.0.1:0", Path.Combine(TestEnv.Temp, "no-data"), TimeSpan.FromHours(1));
        TestEnv.Configure(apiUrl: server.Urls.First() + "/");
        var vm = new MainViewModel(_host);
        await vm.InitializeAsync();
        await server.StopAsync();
        // Clears the error left by the failed start-up, so HasError below can only come from the
        // news tab.
        vm.DismissErrorCommand.Execute(null);

        vm.NavNewsCommand.Execute();
        await TestEnv.Until(() => vm.HasError);
        Assert.IsType<NewsPage>(vm.CurrentPage);
        Assert.StartsWith("Нет связи с сервером", vm.Error);
    }

    [AvaloniaFact]
    public async Task PackSelectionIsKeptAndDecidesThePlayButton()
    {
        var dir = NewDir();
        var vm = await SignedInAsync(dir);
        var packs = vm.Groups.SelectMany(g => g.Items).ToDictionary(p => p.Pack.Code);

        vm.SelectPackCommand.Execute(packs["survival"]);
        // survival, magic and techno each give one play-button state: СКОРО, ТЕХРАБОТЫ and ИГРАТЬ.
        // Under ТЕХРАБОТЫ verifying files is still allowed.
        Assert.Equal(("СКОРО", false), (vm.PlayText, vm.CanPlay));
        vm.SelectPackCommand.Execute(packs["magic"]);
        Assert.Equal(("ТЕХРАБОТЫ", false), (vm.PlayText, vm.CanPlay));
        Assert.True(vm.VerifyFilesCommand.CanExecute());
        vm.SelectPackCommand.Execute(packs["techno"]);
        Assert.Equal(("ИГРАТЬ", true), (vm.PlayText, vm.CanPlay));
        Assert.True(packs["techno"].IsSelected);
        Assert.False(packs["magic"].IsSelected);

        // The selection survives a new start on the same folder.
        var next = await StartAsync(dir);
        await TestEnv.Until(() => next.SelectedPack is not null);
        Assert.Equal("techno", next.SelectedPack!.Pack.Code);
    }

    [AvaloniaFact]
    public async Task PlaySyncsStartsAndWatchesTheGame()
    {
        var vm = await SignedInAsync(NewDir());
        vm.PlayCommand.Execute();
        Assert.IsType<LoadingPage>(vm.CurrentPage);
        // Play switches to LoadingPage at once; the wait then covers the sync and the game start.
        await TestEnv.Until(() => vm.IsGameRunning);

        Assert.Equal("Игра запущена · Арена", vm.Status);
        Assert.Equal(("В ИГРЕ", false), (vm.PlayText, vm.CanPlay));
        Assert.IsType<HomePage>(vm.CurrentPage);
        Assert.Equal(1, _host.Minimized);

        // The game process ends on its own; afterwards the status is empty and no error is set.
        await TestEnv.Until(() => !vm.IsGameRunning);
        Assert.Null(vm.Error);
        Assert.Equal("", vm.Status);
        // The log must contain the -Xmx3072M argument, which shows that the game's output was
        // written to the file.
        Assert.Contains("-Xmx3072M", GameLog(vm));
    }

    [AvaloniaFact]
    public async Task VerifyFilesReportsWhatItMended()
    {
        var vm = await SignedInAsync(NewDir());
        vm.VerifyFilesCommand.Execute();
        await TestEnv.Until(() => vm.Status.StartsWith("«Арена»"));
        // The first check downloads the pack's two files; the second finds nothing to mend.
        Assert.Equal("«Арена»: обновлено файлов 2, удалено лишних 0", vm.Status);
        Assert.Equal(1, vm.Progress);

        vm.VerifyFilesCommand.Execute();
        await TestEnv.Until(() => vm.Status == "Файлы «Арена» в порядке");
        Assert.IsType<HomePage>(vm.CurrentPage);
        Assert.False(vm.IsGameRunning);
    }

    [AvaloniaFact]
    public async Task CancelStopsTheDownload()
    {
        var vm = await SignedInAsync(NewDir());
        vm.PlayCommand.Execute();
        Assert.True(vm.CanCancel);
        // Cancels right after Play, while the sync is still running.
        vm.CancelCommand.Execute(null);
        await TestEnv.Until(() => !vm.IsBusy);

        Assert.Equal("Загрузка отменена", vm.Status);
        Assert.IsType<HomePage>(vm.CurrentPage);
        Assert.False(vm.IsGameRunning);
    }

    [AvaloniaFact]
    public async Task NewsAndShopOpenOnTheSite()
    {
        var vm = await SignedInAsync(NewDir());
        vm.NavNewsCommand.Execute();
        Assert.IsType<NewsPage>(vm.CurrentPage);
        Assert.True(vm.IsNewsTab);
        Assert.Equal(5, vm.AllNews.Count);
        // Distinct keeps first-seen order, so the tags are asserted in feed order.
        Assert.Equal(["ИВЕНТ", "ОБНОВЛЕНИЕ", "АКЦИЯ", "НОВОСТЬ"], vm.AllNews.Select(n => n.Tag).Distinct());

        vm.OpenNewsCommand.Execute(vm.AllNews[0]);
        vm.NavShopCommand.Execute(null);
        var site = TestEnv.Server() + "site";
        // Opened records the links in call order: the first news item's page, then the shop anchor
        // on the site.
        Assert.Equal([site + "/news/1", site + "/#shop"], _host.Opened);

        vm.Back();
        Assert.IsType<HomePage>(vm.CurrentPage);
    }

    [AvaloniaFact]
    public async Task LogoutForgetsTheSession()
    {
        var dir = NewDir();
        var vm = await SignedInAsync(dir);
        vm.LogoutCommand.Execute();
        await TestEnv.Until(() => !vm.IsLoggedIn);

        Assert.IsType<LoginPage>(vm.CurrentPage);
        Assert.Empty(vm.Groups);
        Assert.Equal("", vm.Email);
        // Logout also removes the saved session, so a new start on the folder shows the login
        // page.
        Assert.IsType<LoginPage>((await StartAsync(dir)).CurrentPage);
    }

    [AvaloniaFact]
    public async Task WindowShowsEachPageBuiltFromTheViewModel()
    {
        TestEnv.Configure();
        var window = new MainWindow();
        var vm = new MainViewModel(window);
        window.DataContext = vm;
        window.Show();
        await vm.InitializeAsync();
        // Counts only effectively visible controls, optionally with a given style class, so
        // controls of hidden pages are ignored.
        T[] Shown<T>(string? cls = null) where T : Control =>
            window.GetLogicalDescendants().OfType<T>().Where(c => c.IsEffectivelyVisible && (cls is null || c.Classes.Contains(cls))).ToArray();
        await TestEnv.Until(() => Shown<TextBox>().Any(t => t.Name == "LoginBox"));
        Assert.Equal("Stub Craft", window.Title);

        (vm.Login, vm.Password) = ("alex", "diamond456");
        vm.LoginCommand.Execute();
        // Once alex's home page is rendered it has four pack buttons and three news cards.
        await TestEnv.Until(() => Shown<Button>("pack").Length == 4 && Shown<Button>("news").Length == 3);
        Assert.Equal("ИГРАТЬ", Shown<Button>("play").Single().Content);

        vm.NavNewsCommand.Execute();
        await TestEnv.Until(() => Shown<Launcher.App.Views.NewsView>().Length == 1 && Shown<Button>().Count(b => b.CommandParameter is NewsItem) == 5);
        vm.OpenSettingsCommand.Execute(null);
        // The settings page must show four option buttons and four section buttons.
        await TestEnv.Until(() => Shown<Button>("option").Length == 4 && Shown<Button>("section").Length == 4);
        window.Close();
    }
}
