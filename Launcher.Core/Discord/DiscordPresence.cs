/*
 * Keeps at most one connection to the local Discord client and sends SET_ACTIVITY frames over it.
 * SetAsync connects lazily through ConnectAsync, which tries discord-ipc-0 to 9 via OpenAsync and
 * keeps the first one that answers the handshake with READY. Each message is one WriteAsync frame
 * followed by exactly one ReadAsync reply. Any I/O or protocol failure closes the stream, so the
 * next SetAsync starts over with a fresh connection.
 */
using System.Buffers.Binary;
using System.IO.Pipes;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Launcher.Core.Discord;

/// <summary>
/// Rich presence через локальный IPC клиента Discord (discord-ipc-0…9: Unix-сокет под XDG_RUNTIME_DIR, TMPDIR
/// или /tmp, в Windows — именованный канал). Подключается при первом вызове.
/// </summary>
public sealed class DiscordPresence(string appId) : IAsyncDisposable
{
    /// <summary>
    /// Opcodes of the frame header; a Close frame's body is never parsed.
    /// </summary>
    private const int OpHandshake = 0, OpFrame = 1, OpClose = 2;

    /// <summary>
    /// Null both before the first connect and after any failure or close; SetAsync reconnects
    /// whenever it is null.
    /// </summary>
    private Stream? _stream;
    private bool _disposed;

    /// <summary>
    /// Показывает карточку для процесса pid или, при null, убирает её. true — клиент ответил без ошибки; false —
    /// клиента нет или он отказал.
    /// </summary>
    public async Task<bool> SetAsync(int pid, DiscordActivity? presence)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        try
        {
            // While no client is running, every call probes all ten names again.
            _stream ??= await ConnectAsync();
            if (_stream is null) return false;
            // Each command gets a fresh nonce, but replies are not matched against it, because
            // exactly one reply is read after each write.
            var payload = new JsonObject
            {
                ["cmd"] = "SET_ACTIVITY",
                ["args"] = new JsonObject { ["pid"] = pid, ["activity"] = presence is null ? null : Activity(presence) },
                ["nonce"] = Guid.NewGuid().ToString(),
            };
            await WriteAsync(_stream, OpFrame, payload);
            var (op, answer) = await ReadAsync(_stream);
            // A Close frame, an ERROR event or any other opcode falls through to closing, so a
            // refusal also forces a reconnect on the next call.
            if (op == OpFrame && answer?["evt"]?.GetValue<string>() != "ERROR") return true;
        }
        catch (Exception ex) when (ex is IOException or SocketException or JsonException or InvalidOperationException) { }
        // Reached on failure or refusal: dropping the stream makes the next call reconnect.
        await CloseAsync();
        return false;
    }

    public async ValueTask DisposeAsync()
    {
        // A second dispose does nothing; SetAsync after dispose throws ObjectDisposedException.
        if (_disposed) return;
        _disposed = true;
        await CloseAsync();
    }

    private async Task CloseAsync()
    {
        if (_stream is not null) await _stream.DisposeAsync();
        _stream = null;
    }

    /// <summary>
    /// Optional fields are left out instead of being sent as null. details is always present, and
    /// start goes out as Unix seconds.
    /// </summary>
    private static JsonObject Activity(DiscordActivity a)
    {
        var assets = new JsonObject();
        if (a.LargeImage is not null) assets["large_image"] = a.LargeImage;
        if (a.LargeText is not null) assets["large_text"] = a.LargeText;
        var activity = new JsonObject
        {
            ["details"] = a.Details,
            ["timestamps"] = new JsonObject { ["start"] = a.Start.ToUnixTimeSeconds() },
            ["assets"] = assets,
        };
        if (a.State is not null) activity["state"] = a.State;
        return activity;
    }

    /// <summary>Первый отвечающий discord-ipc-N с пройденным рукопожатием, иначе null.</summary>
    private async Task<Stream?> ConnectAsync()
    {
        // Stops at the first index whose endpoint opens and answers READY. An endpoint that opens
        // but fails the handshake is disposed and the next index is tried.
        for (var i = 0; i < 10; i++)
        {
            var stream = await OpenAsync($"discord-ipc-{i}");
            if (stream is null) continue;
            try
            {
                await WriteAsync(stream, OpHandshake, new JsonObject { ["v"] = 1, ["client_id"] = appId });
                var (op, answer) = await ReadAsync(stream);
                if (op == OpFrame && answer?["evt"]?.GetValue<string>() == "READY") return stream;
            }
            catch (Exception ex) when (ex is IOException or SocketException or JsonException) { }
            await stream.DisposeAsync();
        }
        return null;
    }

    private static async Task<Stream?> OpenAsync(string name)
    {
        if (OperatingSystem.IsWindows())
        {
            var pipe = new NamedPipeClientStream(".", name, PipeDirection.InOut, PipeOptions.Asynchronous);
            // The 200 ms limit per pipe bounds the wait when no client runs to about 2 s over ten
            // names.
            try { await pipe.ConnectAsync(200); return pipe; }
            catch (Exception ex) when (ex is TimeoutException or IOException) { await pipe.DisposeAsync(); return null; }
        }

        // Candidate folders in order, with /tmp last. Unset or empty variables are skipped, and
        // Distinct drops repeated values such as TMP and TEMP naming the same path.
        var dirs = new[] { "XDG_RUNTIME_DIR", "TMPDIR", "TMP", "TEMP" }.Select(Environment.GetEnvironmentVariable).Append("/tmp");
        foreach (var dir in dirs.Where(d => !string.IsNullOrEmpty(d)).Distinct())
        {
            var path = Path.Combine(dir!, name);
            // A missing socket file skips the connect attempt instead of waiting for it to fail.
            if (!File.Exists(path)) continue;
            var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
            try
            {
                await socket.ConnectAsync(new UnixDomainSocketEndPoint(path));
                // With ownsSocket set, disposing the stream also closes the socket.
                return new NetworkStream(socket, ownsSocket: true);
            }
            catch (SocketException) { socket.Dispose(); }
        }
        return null;
    }

    /// <summary>Кадр: код операции и длина (int32, little-endian), затем JSON.</summary>
    private static async Task WriteAsync(Stream stream, int op, JsonNode payload)
    {
        // Example: a 40-byte JSON body gives a 48-byte frame, with op in bytes 0–3, 40 in bytes
        // 4–7 and the JSON from byte 8.
        var body = Encoding.UTF8.GetBytes(payload.ToJsonString());
        var frame = new byte[8 + body.Length];
        BinaryPrimitives.WriteInt32LittleEndian(frame, op);
        BinaryPrimitives.WriteInt32LittleEndian(frame.AsSpan(4), body.Length);
        body.CopyTo(frame, 8);
        await stream.WriteAsync(frame);
        await stream.FlushAsync();
    }

    private static async Task<(int Op, JsonNode? Payload)> ReadAsync(Stream stream)
    {
        var header = new byte[8];
        await stream.ReadExactlyAsync(header);
        // The header's length sizes the body buffer. If the peer closes early, ReadExactlyAsync
        // throws EndOfStreamException, which derives from IOException and is caught in SetAsync
        // and ConnectAsync.
        var body = new byte[BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(4))];
        await stream.ReadExactlyAsync(body);
        var op = BinaryPrimitives.ReadInt32LittleEndian(header);
        return (op, op == OpClose ? null : JsonNode.Parse(body));
    }
}
