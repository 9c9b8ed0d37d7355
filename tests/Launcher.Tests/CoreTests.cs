/*
 * Exercises the API client and local storage against the test environment and an in-process HTTP
 * handler. The API tests follow one session from sign-in through renewal to logout. They also
 * check that an unreleased build, an unreachable host and a server error each surface as
 * LauncherApiException with a readable message. The storage tests round-trip settings and the
 * session through AppStorage. They drive AssetCache through a handler whose status the test
 * changes between calls and whose request count it reads.
 */
using System.Net;
using Launcher.Core.Api;
using Launcher.Core.Storage;
using Xunit;

namespace Launcher.Tests;

public class ApiClientTests
{
    [Fact]
    public async Task SignInChecksThePassword()
    {
        var api = TestEnv.Api();
        // A wrong password must be refused with the localized credentials message, not with a
        // generic HTTP error.
        var refused = await Assert.ThrowsAsync<LauncherApiException>(() => api.LoginAsync("steve", "wrong"));
        Assert.Equal("Неверный никнейм или пароль.", refused.Message);

        // Sign-in accepts the email as well as the nickname, and the profile name comes back with
        // its own casing.
        var session = await api.LoginAsync("steve@example.com", "creeper123");
        Assert.Equal("Steve", session.Profile.Name);
        // A session that is still valid comes back as the same instance, so no renewal happens.
        Assert.Same(session, await api.EnsureValidAsync(session));
    }

    [Fact]
    public async Task ExpiredSessionIsRenewedUntilTheServerRefuses()
    {
        // With the five-second argument, the fresh session already counts as expired, so
        // EnsureValidAsync renews it and returns a different access token.
        var api = TestEnv.Api(TimeSpan.FromSeconds(5));
        var session = await api.LoginAsync("alex", "diamond456");

        var renewed = await api.EnsureValidAsync(session);
        Assert.NotNull(renewed);
        Assert.NotEqual(session.AccessToken, renewed.AccessToken);
        Assert.Equal("alex@example.com", (await api.GetProfileAsync(renewed)).User.Email);

        await api.LogoutAsync(renewed);
        // Once logged out, renewal is refused, and EnsureValidAsync yields null instead of
        // throwing.
        Assert.Null(await api.EnsureValidAsync(renewed));
        // The refresh token used once is spent as well.
        Assert.Null(await api.EnsureValidAsync(session));
    }

    [Fact]
    public async Task FailuresBecomeLauncherApiException()
    {
        var notReleased = await Assert.ThrowsAsync<LauncherApiException>(() => TestEnv.Api().GetManifestAsync("survival", "linux", default));
        Assert.Equal("Сборка ещё не выпущена.", notReleased.Message);

        // Nothing answers on this loopback port, so the connection failure itself must be wrapped
        // into the no-connection message.
        var noServer = new ApiClient(new HttpClient(), new Uri("http://127.0.0.1:9/"));
        var offline = await Assert.ThrowsAsync<LauncherApiException>(noServer.GetBrandingAsync);
        Assert.StartsWith("Нет связи с сервером", offline.Message);

        // Every request gets a 500, and the status code must appear in the message.
        var broken = new ApiClient(new HttpClient(new Answer(HttpStatusCode.InternalServerError)), new Uri("http://launcher.test/"));
        var error = await Assert.ThrowsAsync<LauncherApiException>(broken.GetPacksAsync);
        Assert.Contains("код 500", error.Message);
    }
}

public class StorageTests
{
    [Fact]
    public void SettingsAndSessionRoundTrip()
    {
        TestEnv.Server();
        var storage = new AppStorage("storage-" + Guid.NewGuid().ToString("N"));
        // A storage name never used before has no saved files, so defaults come back: 3072 MB of
        // RAM and no session.
        Assert.Equal(3072, storage.LoadSettings().RamMb);
        Assert.Null(storage.LoadSession());

        var settings = new UserSettings(4096, 1920, 1080, "arena", "/games", null, true, false, true, false);
        storage.SaveSettings(settings);
        Assert.Equal(settings, storage.LoadSettings());

        // Records compare by value, so Equal proves every field survived the save and load.
        var session = new Session("a", "r", DateTimeOffset.UnixEpoch, new SessionProfile("p", "Steve"));
        storage.SaveSession(session);
        Assert.Equal(session, storage.LoadSession());
        storage.ClearSession();
        Assert.Null(storage.LoadSession());
    }

    [Fact]
    public async Task AssetCacheServesFreshThenStaleCopies()
    {
        var answer = new Answer(HttpStatusCode.OK);
        var cache = new AssetCache(new HttpClient(answer), Path.Combine(TestEnv.Temp, "cache-" + Guid.NewGuid().ToString("N")));
        var url = "http://launcher.test/img/mark.png";

        var path = await cache.GetAsync(url, TimeSpan.FromHours(1));
        // The second call falls within the one-hour lifetime and is served from disk, so the
        // handler sees only one request.
        Assert.Equal(await cache.GetAsync(url, TimeSpan.FromHours(1)), path);
        Assert.Equal(1, answer.Requests);

        answer.Status = HttpStatusCode.NotFound;
        // A zero lifetime makes the copy stale and forces a refetch. The 404 answer leaves the old
        // file in place, and its path is still returned.
        Assert.Equal(path, await cache.GetAsync(url, TimeSpan.Zero));
        Assert.Equal(2, answer.Requests);
        // A URL that never downloaded has nothing to fall back on, so null is returned.
        Assert.Null(await cache.GetAsync("http://launcher.test/img/other.png", TimeSpan.FromHours(1)));

        // Clear returns the bytes removed, which is one body because only one image was stored.
        Assert.Equal(Answer.Body.Length, cache.Clear());
        Assert.False(File.Exists(path));
    }
}

/// <summary>Answers every request with one status and a fixed body, counting the requests.</summary>
internal sealed class Answer(HttpStatusCode status) : HttpMessageHandler
{
    /// <summary>
    /// The body is static so the cache-size assertion can read its length.
    /// </summary>
    public static readonly byte[] Body = "png-bytes"u8.ToArray();
    public HttpStatusCode Status { get; set; } = status;
    public int Requests { get; private set; }

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken ct)
    {
        Requests++;
        return Task.FromResult(new HttpResponseMessage(Status) { Content = new ByteArrayContent(Body) });
    }
}
