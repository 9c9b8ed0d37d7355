// Stand-in for the launcher's web API (stubs/): branding, sign-in with renewal, packs, feed, profile,
// manifests, pack files and images, served from the data files in stubs/data. Passwords are checked against
// PBKDF2 hashes; access tokens expire after the lifetime given on the command line; logout revokes.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace StubServer;

public static class Stub
{
    public static async Task Main(string[] args)
    {
        var data = Arg(args, "--data") ?? "../data";
        var url = Arg(args, "--urls") ?? "http://127.0.0.1:5080";
        var lifetime = TimeSpan.FromSeconds(double.Parse(Arg(args, "--token-lifetime") ?? "3600"));
        var app = await StartAsync(url, data, lifetime);
        Console.WriteLine($"stub API on {url}, data {Path.GetFullPath(data)}, tokens live {lifetime.TotalSeconds} s");
        await app.WaitForShutdownAsync();
    }

    private static string? Arg(string[] args, string name) =>
        Array.IndexOf(args, name) is var i and >= 0 && i + 1 < args.Length ? args[i + 1] : null;

    private sealed record Token(string AccountId, DateTimeOffset Expires);

    /// <summary>Starts the server on url (port 0 picks a free one) and returns it running.</summary>
    public static async Task<WebApplication> StartAsync(string url, string dataDir, TimeSpan tokenLifetime)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.ClearProviders();
        builder.WebHost.UseUrls(url);
        var app = builder.Build();
        var data = Path.GetFullPath(dataDir);
        var access = new ConcurrentDictionary<string, Token>();
        var refresh = new ConcurrentDictionary<string, string>();

        string Base(HttpRequest r) => $"{r.Scheme}://{r.Host}";
        JsonNode Load(HttpRequest r, string name) => JsonNode.Parse(File.ReadAllText(Path.Combine(data, name)).Replace("{base}", Base(r)))!;
        JsonArray Accounts(HttpRequest r) => Load(r, "accounts.json").AsArray();
        JsonArray Packs(HttpRequest r) => Load(r, "packs.json").AsArray();
        IResult Error(int status, string text) => Results.Json(new { error = text }, statusCode: status);
        string? Bearer(HttpRequest r) =>
            r.Headers.Authorization.ToString() is var h && h.StartsWith("Bearer ") ? h[7..] : null;
        JsonNode? Authorized(HttpRequest r) =>
            Bearer(r) is { } t && access.TryGetValue(t, out var tok) && tok.Expires > DateTimeOffset.UtcNow
                ? Accounts(r).FirstOrDefault(a => (string)a!["id"]! == tok.AccountId) : null;

        object Issue(JsonNode account)
        {
            var (accessToken, refreshToken) = (Convert.ToHexString(RandomNumberGenerator.GetBytes(24)), Convert.ToHexString(RandomNumberGenerator.GetBytes(24)));
            var id = (string)account["id"]!;
            var expires = DateTimeOffset.UtcNow + tokenLifetime;
            access[accessToken] = new Token(id, expires);
            refresh[refreshToken] = id;
            return new { accessToken, refreshToken, expiresAt = expires, profile = new { id = (string)account["profileId"]!, name = (string)account["name"]! } };
        }

        app.MapGet("/api/branding", (HttpRequest r) => Results.Text(Load(r, "branding.json").ToJsonString(), "application/json"));

        app.MapPost("/api/auth/login", (HttpRequest r, Credentials c) =>
        {
            var account = Accounts(r).FirstOrDefault(a => string.Equals((string)a!["name"]!, c.Login, StringComparison.OrdinalIgnoreCase)
                                                       || string.Equals((string)a!["email"]!, c.Login, StringComparison.OrdinalIgnoreCase));
            if (account is null || !PasswordMatches(account, c.Password ?? "")) return Error(401, "Неверный никнейм или пароль.");
            return Results.Json(Issue(account));
        });

        app.MapPost("/api/auth/refresh", (HttpRequest r, RefreshRequest body) =>
        {
            if (body.RefreshToken is null || !refresh.TryRemove(body.RefreshToken, out var id)) return Error(401, "Сессия истекла — войдите снова.");
            var account = Accounts(r).FirstOrDefault(a => (string)a!["id"]! == id);
            return account is null ? Error(401, "Аккаунт не найден.") : Results.Json(Issue(account));
        });

        app.MapPost("/api/auth/logout", (HttpRequest r, RefreshRequest body) =>
        {
            if (Bearer(r) is { } t) access.TryRemove(t, out _);
            if (body.RefreshToken is not null) refresh.TryRemove(body.RefreshToken, out _);
            return Results.NoContent();
        });

        app.MapGet("/api/packs", (HttpRequest r) =>
        {
            var packs = Packs(r);
            foreach (var p in packs) p!.AsObject().Remove("launch");
            return Results.Text(packs.ToJsonString(), "application/json");
        });

        app.MapGet("/api/feed", (HttpRequest r, int? limit) =>
        {
            var feed = Load(r, "feed.json");
            var news = new JsonArray(feed["news"]!.AsArray().Take(limit ?? 10).Select(n => n!.DeepClone()).ToArray());
            return Results.Text(new JsonObject { ["news"] = news, ["tips"] = feed["tips"]!.DeepClone() }.ToJsonString(), "application/json");
        });

        app.MapGet("/api/profile", (HttpRequest r) =>
            Authorized(r) is { } account
                ? Results.Text(account["profile"]!.ToJsonString(), "application/json")
                : Error(401, "Сессия истекла — войдите снова."));

        app.MapGet("/api/packs/{code}/manifest", (HttpRequest r, string code) =>
        {
            var pack = Packs(r).FirstOrDefault(p => (string)p!["code"]! == code);
            if (pack is null) return Error(404, "Такой сборки нет.");
            if (pack["release"] is null) return Error(404, "Сборка ещё не выпущена.");
            var launch = pack["launch"]!;
            var dir = Path.Combine(data, "packs", code);
            var files = new JsonArray();
            foreach (var path in Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories).Order(StringComparer.Ordinal))
            {
                var rel = Path.GetRelativePath(dir, path).Replace('\\', '/');
                using var stream = File.OpenRead(path);
                files.Add(new JsonObject
                {
                    ["path"] = rel,
                    ["size"] = stream.Length,
                    ["sha1"] = Convert.ToHexStringLower(SHA1.HashData(stream)),
                    ["url"] = $"{Base(r)}/files/{code}/{rel}",
                    ["executable"] = rel == (string)launch["java"]!,
                });
            }
            var manifest = launch.DeepClone().AsObject();
            manifest["pack"] = new JsonObject { ["code"] = code, ["title"] = pack["title"]!.DeepClone() };
            manifest["files"] = files;
            return Results.Text(manifest.ToJsonString(), "application/json");
        });

        app.MapGet("/files/{code}/{**path}", (string code, string path) => Serve(Path.Combine(data, "packs", code), path));
        app.MapGet("/assets/{**path}", (string path) => Serve(Path.Combine(data, "assets"), path));

        await app.StartAsync();
        return app;
    }

    private static IResult Serve(string root, string path)
    {
        var full = Path.GetFullPath(Path.Combine(root, path));
        return full.StartsWith(root + Path.DirectorySeparatorChar) && File.Exists(full)
            ? Results.File(full, path.EndsWith(".png") ? "image/png" : "application/octet-stream")
            : Results.NotFound();
    }

    /// <summary>PBKDF2-SHA256 of the password with the account's salt, compared in constant time.</summary>
    private static bool PasswordMatches(JsonNode account, string password)
    {
        var salt = Convert.FromHexString((string)account["salt"]!);
        var hash = Rfc2898DeriveBytes.Pbkdf2(password, salt, (int)account["iterations"]!, HashAlgorithmName.SHA256, 32);
        return CryptographicOperations.FixedTimeEquals(hash, Convert.FromHexString((string)account["hash"]!));
    }

    private sealed record Credentials(string? Login, string? Password);

    private sealed record RefreshRequest(string? RefreshToken);
}
