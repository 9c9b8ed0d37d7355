/*
 * Loads the news feed and loading tips, and exposes them as a full list and a home-page excerpt.
 * LoadFeedAsync refills _allNews and AllNews, then RefreshHomeNews copies the first NewsColumns
 * items into HomeNews. The same refresh runs when the layout changes the column count.
 */
using System.Collections.ObjectModel;
using Launcher.Core.Api;

namespace Launcher.App.ViewModels;

public sealed partial class MainViewModel
{
    private readonly List<NewsItem> _allNews = new();

    public ObservableCollection<NewsItem> HomeNews { get; } = new();

    public ObservableCollection<NewsItem> AllNews { get; } = new();

    public RelayCommand OpenNewsCommand { get; }

    public bool ShowHomeNews => Tall && HomeNews.Count > 0;

    public bool HasNews => AllNews.Count > 0;

    private IReadOnlyList<string> _tips = Array.Empty<string>();

    private async Task LoadFeedAsync()
    {
        Feed feed;
        // Requests 10 items. On an API error the message is shown, and the previous news and tips
        // stay as they were.
        try { feed = await _api!.GetFeedAsync(10); }
        catch (LauncherApiException ex)
        {
            Error = ex.Message;
            return;
        }
        _tips = feed.Tips;

        _allNews.Clear();
        _allNews.AddRange(feed.News.Select(n => new NewsItem(n)));

        AllNews.Clear();
        foreach (var n in _allNews) AllNews.Add(n);

        RefreshHomeNews();
        Raise(nameof(HasNews));
    }

    private void RefreshHomeNews()
    {
        HomeNews.Clear();
        // Take copes with a short feed, so fewer items than columns is fine.
        foreach (var n in _allNews.Take(NewsColumns)) HomeNews.Add(n);
        Raise(nameof(ShowHomeNews));
    }

    private async Task OpenNewsAsync()
    {
        CurrentPage = _newsPage;
        // The page opens immediately, and the feed is fetched only if nothing has loaded yet.
        if (_allNews.Count == 0 && _api is not null) await LoadFeedAsync();
    }
}
