// Stand-in for the IB Gateway (the host program that can't be had here): a TWS socket API server at
// server version 178 on 127.0.0.1, simulating a paper account. Usage: IbGateway [port=4002] [seed].
using System.Buffers.Binary;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace IbGateway;

public static class Program
{
    public static async Task Main(string[] args)
    {
        var port = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : 4002;
        var seed = args.Length > 1 ? int.Parse(args[1], CultureInfo.InvariantCulture) : 0;
        using var server = Server.Start(port, seed);
        Console.WriteLine($"IB Gateway stand-in (paper account {Broker.AccountId}) listening on 127.0.0.1:{server.Port}");
        var stop = new TaskCompletionSource();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.TrySetResult(); };
        AppDomain.CurrentDomain.ProcessExit += (_, _) => stop.TrySetResult();
        await stop.Task;
    }
}

/// <summary>The listener, the shared market and account, and the connected sessions by client id.</summary>
public sealed class Server : IDisposable
{
    public const int Version = 178;
    private readonly TcpListener _listener;
    private readonly CancellationTokenSource _stop = new();
    private readonly Dictionary<int, Session> _clients = [];
    internal Market Market { get; }
    internal Broker Broker { get; }
    internal News News { get; }
    public int Port { get; }

    private Server(int port, int seed)
    {
        Market = new Market(Path.Combine(AppContext.BaseDirectory, "symbols.json"), seed);
        Broker = new Broker(this);
        News = new News(Market);
        // The listener binds to loopback only, so only clients on the same machine can connect;
        // the real IB Gateway can also accept connections from other hosts that are configured as
        // trusted.
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
    }

    /// <summary>Listens on 127.0.0.1:<paramref name="port"/> (0 = any free port) and moves prices every 250 ms.</summary>
    public static Server Start(int port, int seed = 0)
    {
        var server = new Server(port, seed);
        _ = server.AcceptAsync();
        _ = server.TickAsync();
        return server;
    }

    private async Task AcceptAsync()
    {
        while (!_stop.IsCancellationRequested)
        {
            TcpClient client;
            try { client = await _listener.AcceptTcpClientAsync(_stop.Token); }
            catch (Exception) when (_stop.IsCancellationRequested) { return; }
            _ = new Session(this, client, _stop.Token).RunAsync();
        }
    }

    private async Task TickAsync()
    {
        using var timer = new PeriodicTimer(TimeSpan.FromMilliseconds(250));
        try
        {
            while (await timer.WaitForNextTickAsync(_stop.Token))
            {
                try
                {
                    // Prices come from a seeded simulation advanced on this timer, not from
                    // exchange data as they do on the real gateway.
                    Market.Step();
                    Broker.OnPrices();
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                }
            }
        }
        catch (OperationCanceledException) { }
    }

    internal bool TryRegister(Session session)
    {
        lock (_clients) return _clients.TryAdd(session.ClientId, session);
    }

    internal void Unregister(Session session)
    {
        lock (_clients)
        {
            if (_clients.TryGetValue(session.ClientId, out var s) && s == session) _clients.Remove(session.ClientId);
        }
    }

    internal Session[] Sessions
    {
        get { lock (_clients) return [.. _clients.Values]; }
    }

    public void Dispose()
    {
        _stop.Cancel();
        _listener.Stop();
    }
}

/// <summary>Frames (4-byte big-endian length + NUL-terminated fields) and field formatting.</summary>
internal static class Wire
{
    public const string UnsetDouble = "1.7976931348623157E308";
    public const string UnsetInt = "2147483647";

    public static string Format(object? value) => value switch
    {
        null => "",
        string s => s,
        bool b => b ? "1" : "0",
        double d => double.IsNaN(d) || d == double.MaxValue ? UnsetDouble : Math.Round(d, 8).ToString(CultureInfo.InvariantCulture),
        IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
        _ => value.ToString() ?? "",
    };

    public static byte[] Frame(IEnumerable<string> fields)
    {
        var payload = Encoding.UTF8.GetBytes(string.Concat(fields.Select(f => f + "\0")));
        var frame = new byte[payload.Length + 4];
        BinaryPrimitives.WriteInt32BigEndian(frame, payload.Length);
        payload.CopyTo(frame, 4);
        return frame;
    }

    public static async Task<byte[]?> ReadExactAsync(Stream stream, int count, CancellationToken ct)
    {
        var buffer = new byte[count];
        var read = 0;
        while (read < count)
        {
            var n = await stream.ReadAsync(buffer.AsMemory(read), ct);
            if (n == 0) return null;
            read += n;
        }
        return buffer;
    }

    public static async Task<string?> ReadFrameAsync(Stream stream, CancellationToken ct)
    {
        var head = await ReadExactAsync(stream, 4, ct);
        if (head is null) return null;
        var length = BinaryPrimitives.ReadInt32BigEndian(head);
        if (length is < 0 or > 1 << 24) throw new IOException($"Bad frame length {length}");
        var body = await ReadExactAsync(stream, length, ct);
        return body is null ? null : Encoding.UTF8.GetString(body);
    }

    public static int Int(string[] f, int i) =>
        i < f.Length && int.TryParse(f[i], NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : 0;

    public static double Dbl(string[] f, int i) =>
        i < f.Length && double.TryParse(f[i], NumberStyles.Float, CultureInfo.InvariantCulture, out var v) && v != double.MaxValue ? v : 0;

    public static string Str(string[] f, int i) => i < f.Length ? f[i] : "";

    public static bool Bool(string[] f, int i) => Str(f, i) is "1" or "true";
}
