// Stand-in for one cTrader Open API proxy connection: frames in, answers and pushed events out (part of stubs/Ctrader).
using System.Buffers.Binary;
using System.Net.Sockets;
using System.Threading.Channels;
using CYRINO.Ctrader;
using Google.Protobuf;
using Google.Protobuf.Reflection;

namespace CtraderStub;

/// <summary>Payload id of each message, read from the proto2 default of its field 1, as the client does.</summary>
public static class Payloads
{
    private static readonly Dictionary<uint, MessageParser> Parsers = [];
    private static readonly Dictionary<Type, uint> Ids = [];

    static Payloads()
    {
        foreach (var file in new[] { OpenApiCommonMessagesReflection.Descriptor, OpenApiMessagesReflection.Descriptor })
        foreach (var d in file.MessageTypes)
        {
            if (d.Name == "ProtoMessage" || d.FindFieldByNumber(1) is not { Name: "payloadType", FieldType: FieldType.Enum } field) continue;
            uint id = Convert.ToUInt32(field.Accessor.GetValue((IMessage)Activator.CreateInstance(d.ClrType)!));
            Parsers[id] = d.Parser;
            Ids[d.ClrType] = id;
        }
    }

    public static IMessage? Unwrap(ProtoMessage m) => Parsers.TryGetValue(m.PayloadType, out var p) ? p.ParseFrom(m.Payload) : null;

    public static byte[] Frame(IMessage message, string? clientMsgId)
    {
        var wrapper = new ProtoMessage { PayloadType = Ids[message.GetType()], Payload = message.ToByteString() };
        if (clientMsgId is not null) wrapper.ClientMsgId = clientMsgId;
        var frame = new byte[4 + wrapper.CalculateSize()];
        BinaryPrimitives.WriteInt32BigEndian(frame, frame.Length - 4);
        wrapper.WriteTo(frame.AsSpan(4));
        return frame;
    }
}

/// <summary>One client connection: frames in, answers and pushes out through a queue, and what it subscribed to.</summary>
public sealed class Session(TcpClient client, Broker broker)
{
    private readonly Channel<byte[]> _out = Channel.CreateUnbounded<byte[]>();
    public string? ClientId { get; set; }
    public HashSet<long> Accounts { get; } = [];
    public HashSet<(long Account, long Symbol)> Spots { get; } = [];
    public HashSet<(long Account, long Symbol, ProtoOATrendbarPeriod Period)> LiveBars { get; } = [];
    public Dictionary<(long Account, long Symbol), List<ulong>> Depth { get; } = [];
    public HashSet<long> Pnl { get; } = [];

    public void Send(IMessage message, string? clientMsgId = null) => _out.Writer.TryWrite(Payloads.Frame(message, clientMsgId));

    public async Task RunAsync()
    {
        var stream = client.GetStream();
        _ = Task.Run(async () =>
        {
            try
            {
                await foreach (var frame in _out.Reader.ReadAllAsync()) await stream.WriteAsync(frame);
            }
            catch (Exception e) when (e is IOException or ObjectDisposedException) { }
        });
        broker.Attach(this);
        try
        {
            var header = new byte[4];
            while (true)
            {
                // Frames are read from a plain TCP stream with no TLS, unlike the cTrader Open API
                // proxy, which serves port 5035 only over SSL.
                await stream.ReadExactlyAsync(header);
                var body = new byte[BinaryPrimitives.ReadInt32BigEndian(header)];
                await stream.ReadExactlyAsync(body);
                var wrapper = ProtoMessage.Parser.ParseFrom(body);
                if (Payloads.Unwrap(wrapper) is { } message) broker.Handle(this, message, wrapper.HasClientMsgId ? wrapper.ClientMsgId : null);
            }
        }
        catch (Exception e) when (e is IOException or EndOfStreamException or InvalidProtocolBufferException or ObjectDisposedException) { }
        finally
        {
            broker.Detach(this);
            _out.Writer.TryComplete();
            client.Dispose();
        }
    }
}
