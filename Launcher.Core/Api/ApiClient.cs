/*
 * Wraps the launcher's HTTP API. Each public method names a route and a result type and passes
 * them to SendAsync. SendAsync resolves the route against baseUrl, adds a Bearer header when given
 * a session and a JSON body when given one. It turns network failures, timeouts, error statuses
 * and unreadable JSON into LauncherApiException. For error statuses the code travels in a private
 * HttpStatus inner exception, which EnsureValidAsync inspects to tell a refused refresh from any
 * other failure.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;

namespace Launcher.Core.Api;

/// <summary>Клиент API лаунчера. Сбои сети и ответы 4xx/5xx становятся <see cref="LauncherApiException"/>.</summary>
public sealed class ApiClient(HttpClient http, Uri baseUrl)
{
    /// <summary>
    /// Web defaults read and write camelCase names case-insensitively, so a property such as
    /// RefreshToken matches refreshToken in the server's JSON. The same options serve request
    /// bodies and response reading.
    /// </summary>
    internal static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    /// <summary>Токен, которому осталось меньше этого, уже считается истёкшим.</summary>
    private static readonly TimeSpan ExpiryMargin = TimeSpan.FromSeconds(30);

    public Task<Branding> GetBrandingAsync() => SendAsync<Branding>(HttpMethod.Get, "api/branding");

    /// <summary>
    /// Sign-in sends no Bearer header. A wrong password comes back as 401, which shows the server's
    /// own error text or, when it gives none, the 401 fallback in ErrorTextAsync.
    /// </summary>
    public Task<Session> LoginAsync(string login, string password) =>
        SendAsync<Session>(HttpMethod.Post, "api/auth/login", body: new { login, password });

    /// <summary>
    /// Whatever body comes back is parsed as JsonElement and dropped; a 204 is returned without
    /// reading anything.
    /// </summary>
    public Task LogoutAsync(Session session) =>
        SendAsync<JsonElement>(HttpMethod.Post, "api/auth/logout", session, new { refreshToken = session.RefreshToken });

    /// <summary>Та же сессия, пока токен жив; обновлённая, когда истёк; null, если сервер отказал в обновлении.</summary>
    public async Task<Session?> EnsureValidAsync(Session session, CancellationToken ct = default)
    {
        // Example: with ExpiresAt at 12:00:00 the same session is returned until 11:59:30. From
        // then on a refresh is requested, so a token does not lapse during a call made just before
        // expiry.
        if (session.ExpiresAt - ExpiryMargin > DateTimeOffset.UtcNow) return session;
        try
        {
            // The refresh request carries no Bearer header; only the refresh token in the body
            // identifies the session.
            return await SendAsync<Session>(HttpMethod.Post, "api/auth/refresh", body: new { refreshToken = session.RefreshToken }, ct: ct);
        }
        catch (LauncherApiException ex) when (ex.InnerException is HttpStatus { Code: HttpStatusCode.Unauthorized or HttpStatusCode.BadRequest })
        {
            // Only 401 and 400 count as a refusal. Network failures and other statuses still
            // propagate as LauncherApiException, so being offline is not reported as a refused
            // refresh.
            return null;
        }
    }

    public Task<IReadOnlyList<PackSummary>> GetPacksAsync() => SendAsync<IReadOnlyList<PackSummary>>(HttpMethod.Get, "api/packs");

    public Task<Feed> GetFeedAsync(int limit) => SendAsync<Feed>(HttpMethod.Get, $"api/feed?limit={limit}");

    public Task<AccountProfile> GetProfileAsync(Session session) => SendAsync<AccountProfile>(HttpMethod.Get, "api/profile", session);

    /// <summary>
    /// Both the pack code and the OS name are escaped, so characters such as spaces or slashes
    /// cannot change the route or the query.
    /// </summary>
    public Task<Manifest> GetManifestAsync(string packCode, string os, CancellationToken ct) =>
        SendAsync<Manifest>(HttpMethod.Get, $"api/packs/{Uri.EscapeDataString(packCode)}/manifest?os={Uri.EscapeDataString(os)}", ct: ct);

    private async Task<T> SendAsync<T>(HttpMethod method, string path, Session? auth = null, object? body = null, CancellationToken ct = default)
    {
        using var request = new HttpRequestMessage(method, new Uri(baseUrl, path));
        if (auth is not null) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", auth.AccessToken);
        if (body is not null) request.Content = JsonContent.Create(body, options: Json);
        HttpResponseMessage response;
        try
        {
            // HttpClient reports its own timeout as TaskCanceledException. The filter below lets a
            // cancellation requested through ct propagate unchanged and turns only a timeout into
            // the "not responding" message.
            response = await http.SendAsync(request, ct);
        }
        catch (HttpRequestException ex)
        {
            throw new LauncherApiException("Нет связи с сервером. Проверьте интернет и попробуйте ещё раз.", ex);
        }
        catch (TaskCanceledException ex) when (!ct.IsCancellationRequested)
        {
            throw new LauncherApiException("Сервер не отвечает. Попробуйте позже.", ex);
        }

        // Disposes the response on every path below, including the throws.
        using (response)
        {
            if (!response.IsSuccessStatusCode)
                throw new LauncherApiException(await ErrorTextAsync(response, ct), new HttpStatus(response.StatusCode));
            // A 204 has no body to parse, so T's default comes back; for reference types that is
            // null.
            if (response.StatusCode == HttpStatusCode.NoContent) return default!;
            try
            {
                // The ! only suppresses the nullable warning; a body that is the JSON literal null
                // still returns null.
                return (await response.Content.ReadFromJsonAsync<T>(Json, ct))!;
            }
            catch (JsonException ex)
            {
                throw new LauncherApiException("Сервер прислал непонятный ответ. Попробуйте позже.", ex);
            }
        }
    }

    /// <summary>Текст ошибки от сервера, если он его дал, иначе общий по коду ответа.</summary>
    private static async Task<string> ErrorTextAsync(HttpResponseMessage response, CancellationToken ct)
    {
        try
        {
            // Expects a body shaped like {"error": "..."}. An empty or non-JSON body, a
            // non-object, a missing property or a non-string value each throws one of the
            // exceptions filtered below, and the code then falls through to the generic text.
            var error = (await response.Content.ReadFromJsonAsync<JsonElement>(Json, ct)).GetProperty("error").GetString();
            if (!string.IsNullOrWhiteSpace(error)) return error;
        }
        catch (Exception ex) when (ex is JsonException or InvalidOperationException or KeyNotFoundException or NotSupportedException) { }

        // Example: a 503 with no usable body gives the "временно недоступен (код 503)" text, and a
        // 409 gives the generic rejection with code 409.
        return response.StatusCode switch
        {
            HttpStatusCode.Unauthorized => "Неверный логин или пароль.",
            HttpStatusCode.Forbidden => "Доступ запрещён.",
            HttpStatusCode.NotFound => "Сервер не нашёл запрошенное.",
            _ when (int)response.StatusCode >= 500 => $"Сервер временно недоступен (код {(int)response.StatusCode}). Попробуйте позже.",
            _ => $"Сервер отклонил запрос (код {(int)response.StatusCode}).",
        };
    }

    /// <summary>Код ответа, спрятанный во внутреннее исключение.</summary>
    private sealed class HttpStatus(HttpStatusCode code) : Exception($"HTTP {(int)code}")
    {
        /// <summary>
        /// Read by the exception filter in EnsureValidAsync.
        /// </summary>
        public HttpStatusCode Code { get; } = code;
    }
}
