/*
 * Frames protobuf ProtoMessage envelopes on a byte stream as a 4-byte big-endian length followed
 * by that many body bytes. Encode and WriteAsync build a frame and flush it; ReadAsync reads the
 * header, checks the length, then reads the body and parses it. A clean end of stream before any
 * header byte returns null, while one that stops partway through a header or body throws
 * EndOfStreamException.
 */
using System.Buffers.Binary;
using System.IO;
using Google.Protobuf;

namespace CYRINO.Ctrader.Transport;

internal static class CtraderFrameCodec
{
    public const int MaxFrameLength = 16 * 1024 * 1024;

    public static byte[] Encode(ProtoMessage message)
    {
        int length = message.CalculateSize();
        var frame = new byte[sizeof(int) + length];
        BinaryPrimitives.WriteInt32BigEndian(frame, length);
        message.WriteTo(frame.AsSpan(sizeof(int)));
        return frame;
    }

    public static async Task WriteAsync(Stream stream, ProtoMessage message, CancellationToken cancellationToken)
    {
        await stream.WriteAsync(
            Encode(message),
            cancellationToken);
        await stream.FlushAsync(cancellationToken);
    }

    public static async Task<ProtoMessage?> ReadAsync(Stream stream, CancellationToken cancellationToken)
    {
        var header = new byte[sizeof(int)];
        if (!await ReadExactlyAsync(stream, header, cancellationToken))
        {
            return null;
        }

        int length = BinaryPrimitives.ReadInt32BigEndian(header);
        // Rejecting negative or above-16-MiB lengths keeps a corrupt header from allocating a huge
        // buffer.
        if (length is < 0 or > MaxFrameLength)
        {
            throw new InvalidDataException($"A cTrader frame of {length} bytes.");
        }

        var body = new byte[length];
        if (!await ReadExactlyAsync(stream, body, cancellationToken))
        {
            throw new EndOfStreamException("The cTrader connection closed inside a frame.");
        }

        return ProtoMessage.Parser.ParseFrom(body);
    }

    private static async Task<bool> ReadExactlyAsync(
        Stream stream,
        byte[] buffer,
        CancellationToken cancellationToken)
    {
        int read = 0;
        while (read < buffer.Length)
        {
            int count = await stream.ReadAsync(
                buffer.AsMemory(read),
                cancellationToken);
            if (count == 0)
            {
                // Zero bytes on the very first read means the peer closed between frames; zero
                // bytes later means a truncated frame.
                if (read == 0) return false;
                throw new EndOfStreamException("The cTrader connection closed inside a frame.");
            }

            read += count;
        }

        return true;
    }
}
