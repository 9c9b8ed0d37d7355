/*
 * Checks Discord rich presence over the local IPC socket, with the test playing the Discord side.
 * XDG_RUNTIME_DIR points at a fresh directory, so the presence client looks for discord-ipc-0
 * there. The first SetAsync runs before anything listens and must report false. A listener task
 * then reads the handshake, answers READY and echoes the nonce of each following request. The
 * frame helpers read and write an 8-byte header of two little-endian int32 values followed by a
 * UTF-8 JSON body.
 */
using System.Buffers.Binary;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using Launcher.Core.Api;
using Launcher.Core.Discord;
using Xunit;

namespace Launcher.Tests;

public class DiscordTests
{
    [Fact]
    public async Task SetAsyncShowsAndClearsTheCard()
    {
        var dir = Directory.CreateTempSubdirectory("ipc-").FullName;
        Environment.SetEnvironmentVariable("XDG_RUNTIME_DIR", dir);
        var presence = new DiscordPresence("42");
        var card = DiscordStatus.ForLauncher(
            new Branding("Stub Craft", null!, new BrandingUrls("http://site.test", null, null), null!, new BrandingDiscord("42", "logo")),
            DateTimeOffset.FromUnixTimeSeconds(1000));
        // No socket exists yet, so the call fails quietly with false instead of throwing.
        Assert.False(await presence.SetAsync(7, card));

        using var listener = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
        listener.Bind(new UnixDomainSocketEndPoint(Path.Combine(dir, "discord-ipc-0")));
        listener.Listen();
        var received = new List<JsonNode?>();
        var client = Task.Run(async () =>
        {
            await using var stream = new NetworkStream(await listener.AcceptAsync(), true);
            // The first frame is the handshake and must carry the application id given to the
            // constructor.
            Assert.Equal("42", (string?)(await ReadAsync(stream))?["client_id"]);
            await WriteAsync(stream, new JsonObject { ["evt"] = "READY" });
            for (var i = 0; i < 2; i++)
            {
                var frame = await ReadAsync(stream);
                received.Add(frame?["args"]);
                // The reply reuses the request's nonce. DeepClone is needed because a JsonNode can
                // belong to only one parent.
                await WriteAsync(stream, new JsonObject { ["cmd"] = "SET_ACTIVITY", ["evt"] = null, ["nonce"] = frame?["nonce"]?.DeepClone() });
            }
        });

        Assert.True(await presence.SetAsync(7, card));
        // Passing null sends a null activity, which clears the card, as the second received frame
        // shows.
        Assert.True(await presence.SetAsync(7, null));
        await client;
        Assert.Equal(7, (int)received[0]!["pid"]!);
        Assert.Equal("В лаунчере", (string?)received[0]!["activity"]!["details"]);
        // The start timestamp is the Unix seconds value passed to ForLauncher.
        Assert.Equal(1000, (long)received[0]!["activity"]!["timestamps"]!["start"]!);
        Assert.Null(received[1]!["activity"]);

        await presence.DisposeAsync();
        // After disposal, calls must throw rather than reconnect.
        await Assert.ThrowsAsync<ObjectDisposedException>(() => presence.SetAsync(7, null));
    }

    private static async Task<JsonNode?> ReadAsync(Stream stream)
    {
        var header = new byte[8];
        await stream.ReadExactlyAsync(header);
        // Bytes 4 to 7 hold the body length, and the first int32 is read but ignored.
        var body = new byte[BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(4))];
        await stream.ReadExactlyAsync(body);
        return JsonNode.Parse(body);
    }

    private static async Task WriteAsync(Stream stream, JsonNode payload)
    {
        var body = Encoding.UTF8.GetBytes(payload.ToJsonString());
        var header = new byte[8];
        BinaryPrimitives.WriteInt32LittleEndian(header, 1);
        BinaryPrimitives.WriteInt32LittleEndian(header.AsSpan(4), body.Length);
        await stream.WriteAsync(header.Concat(body).ToArray());
    }
}
