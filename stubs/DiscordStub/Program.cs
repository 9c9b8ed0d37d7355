// Stand-in for the Discord client (stubs/): listens on the local IPC socket discord-ipc-0 (under
// XDG_RUNTIME_DIR, TMPDIR or /tmp), answers the handshake and SET_ACTIVITY as the client does, and prints
// every activity it is given. Linux and macOS only.
using System.Buffers.Binary;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;

var dir = new[] { "XDG_RUNTIME_DIR", "TMPDIR", "TMP", "TEMP" }.Select(Environment.GetEnvironmentVariable)
    .FirstOrDefault(d => !string.IsNullOrEmpty(d)) ?? "/tmp";
var path = Path.Combine(dir, "discord-ipc-0");
File.Delete(path);
using var listener = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
listener.Bind(new UnixDomainSocketEndPoint(path));
listener.Listen();
Console.WriteLine($"discord stand-in listening on {path}");
while (true)
{
    var client = await listener.AcceptAsync();
    _ = Task.Run(() => ServeAsync(new NetworkStream(client, ownsSocket: true)));
}

static async Task ServeAsync(NetworkStream stream)
{
    try
    {
        while (true)
        {
            var header = new byte[8];
            await stream.ReadExactlyAsync(header);
            var body = new byte[BinaryPrimitives.ReadInt32LittleEndian(header.AsSpan(4))];
            await stream.ReadExactlyAsync(body);
            var op = BinaryPrimitives.ReadInt32LittleEndian(header);
            var payload = JsonNode.Parse(body);
            var cmd = payload?["cmd"]?.GetValue<string>();
            switch (op)
            {
                case 0: // handshake
                    Console.WriteLine($"handshake: client_id {payload?["client_id"]}");
                    // Any client_id and version get READY here, and the READY data holds only v.
                    // The Discord client also sends config and user data, and it refuses an
                    // unknown application id.
                    await WriteAsync(stream, 1, new JsonObject { ["cmd"] = "DISPATCH", ["evt"] = "READY", ["data"] = new JsonObject { ["v"] = 1 } });
                    break;
                case 1 when cmd == "SET_ACTIVITY":
                    var args = payload!["args"]!;
                    Console.WriteLine($"SET_ACTIVITY pid {args["pid"]}: {args["activity"]?.ToJsonString() ?? "(cleared)"}");
                    await WriteAsync(stream, 1, new JsonObject { ["cmd"] = "SET_ACTIVITY", ["evt"] = null, ["data"] = args["activity"]?.DeepClone(), ["nonce"] = payload["nonce"]?.DeepClone() });
                    break;
                case 1:
                    await WriteAsync(stream, 1, new JsonObject { ["cmd"] = cmd, ["evt"] = "ERROR", ["data"] = new JsonObject { ["message"] = "unknown command" }, ["nonce"] = payload?["nonce"]?.DeepClone() });
                    break;
                case 3: // ping
                    await WriteAsync(stream, 4, payload ?? new JsonObject());
                    break;
                default:
                    return;
            }
        }
    }
    catch (Exception ex) when (ex is IOException or EndOfStreamException) { }
    finally
    {
        Console.WriteLine("connection closed");
        await stream.DisposeAsync();
    }
}

static async Task WriteAsync(Stream stream, int op, JsonNode payload)
{
    var body = Encoding.UTF8.GetBytes(payload.ToJsonString());
    var frame = new byte[8 + body.Length];
    BinaryPrimitives.WriteInt32LittleEndian(frame, op);
    BinaryPrimitives.WriteInt32LittleEndian(frame.AsSpan(4), body.Length);
    body.CopyTo(frame, 8);
    await stream.WriteAsync(frame);
}
