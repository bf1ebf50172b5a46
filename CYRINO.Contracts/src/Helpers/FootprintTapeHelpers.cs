/*
 * Stores trades as an append-only binary tape and turns it back into trade lists and time ranges.
 * EncodeFrame packs a run of trades into one checksummed frame to append after CreateFileHeader's
 * bytes. ReadFrames scans a file into frame descriptors without decoding any trades and reports
 * where the last good frame ends; DecodeTrades later expands one descriptor from the same byte
 * buffer. ToRanges merges decoded frames into contiguous ranges that Slice splits into bounded
 * chunks, while GetGaps and AddCovered keep a sorted, merged list of covered intervals. Varint,
 * zigzag and FNV-1a helpers are shared by the writer and the reader.
 */
using System.Buffers.Binary;

using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Helpers
{
    /// <summary>
    /// Binary format:
    /// file = 8-byte header ("LTFT" magic, version, reserved) then frames:
    ///   frame header: int32 payloadLength | uint32 fnv1a(payload)
    ///   payload  : varint fromUnixSeconds | varint toSpanSeconds | varint tradeCount
    ///              | uint8 priceDecimals | uint8 volumeDecimals
    ///              then tradeCount x { varint (deltaSeconds << 2 | quoteSide) | zigzag deltaPriceFixed | varint sizeFixed }
    /// Malformed or truncated tail frames stop decoding and are ignored.
    /// </summary>
    public static class FootprintTapeHelpers
    {
        /// <summary>
        /// Four magic bytes, the version at index 4, and three reserved bytes that CreateFileHeader
        /// leaves zero.
        /// </summary>
        public const int FileHeaderLength = 8;
        /// <summary>
        /// An int32 payload length followed by a uint32 checksum of the payload, both
        /// little-endian.
        /// </summary>
        private const int FrameHeaderLength = 8;

        private const byte Version = 1;

        /// <summary>
        /// Also the last index of Powers, so Powers must keep MaxDecimals + 1 entries for every
        /// scale lookup to stay in range.
        /// </summary>
        private const int MaxDecimals = 8;
        private static readonly byte[] Magic = "LTFT"u8.ToArray();
        private static readonly double[] Powers = [1, 10, 100, 1000, 10000, 100000, 1000000, 10000000, 100000000];
        /// <summary>
        /// 64 &lt;&lt; 20 is 67,108,864 bytes; ReadFrames treats any larger length as corruption.
        /// </summary>
        private const int MaxPayloadLength = 64 << 20;

        public static byte[] CreateFileHeader()
        {
            var data = new byte[FileHeaderLength];

            Magic.CopyTo(data, 0);
            data[4] = Version;

            return data;
        }

        /// <summary>
        /// The length test runs first so the slice and index never go out of range; the reserved
        /// bytes are not checked.
        /// </summary>
        public static bool IsFileHeader(ReadOnlySpan<byte> data) =>
            data.Length >= FileHeaderLength &&
            data[..Magic.Length].SequenceEqual(Magic) &&
            data[4] == Version;

        /// <summary>
        /// Encodes trades[start..end), end exclusive; trade times are stored as deltas from the
        /// previous trade, starting at from.
        /// </summary>
        public static byte[] EncodeFrame(DateTimeOffset from, DateTimeOffset to, IReadOnlyList<FootprintTapeTradeDto> trades, int start, int end)
        {
            // The first pass picks one decimal count per field for the whole frame, passing the
            // running maximum as atLeast so the search resumes there; prices 101.5 and 101.25 give
            // 1, then 2.
            var priceDecimals = 0;
            var sizeDecimals = 0;

            for (var i = start; i < end; i++)
            {
                priceDecimals = Math.Max(priceDecimals, GetDecimals(trades[i].Price, priceDecimals));
                sizeDecimals = Math.Max(sizeDecimals, GetDecimals(trades[i].Size, sizeDecimals));
            }

            // Only a capacity guess: about 16 header bytes plus about five bytes per trade.
            var payload = new List<byte>(16 + (end - start) * 5);
            var fromSeconds = from.ToUnixTimeSeconds();

            WriteVarint(payload, (ulong)fromSeconds);
            // The end time is stored as a span from the start; ReadFrames rejects a zero span, so
            // a frame needs to later than from to be read back.
            WriteVarint(payload, (ulong)(to.ToUnixTimeSeconds() - fromSeconds));
            WriteVarint(payload, (ulong)(end - start));
            payload.Add((byte)priceDecimals);
            payload.Add((byte)sizeDecimals);

            // The first trade's delta is taken from the frame start and its price delta from zero,
            // so it carries the full scaled price.
            var previousTime = fromSeconds;
            long previousPrice = 0;

            for (var i = start; i < end; i++)
            {
                var item = trades[i];
                // Buy and Sell keep their enum value and anything else becomes 0; the value shares
                // the varint with the time delta, so it must fit in two bits.
                var side = (ulong)(item.QuoteSide is FootprintSide.Buy or FootprintSide.Sell ? (int)item.QuoteSide : 0);

                // A 3-second delta with side 1 encodes as (3 << 2) | 1 = 13, a single byte.
                WriteVarint(payload, ((ulong)(item.UnixSeconds - previousTime) << 2) | side);
                previousTime = item.UnixSeconds;

                // With two decimals, 101.25 becomes 10125; zigzag then keeps small negative moves
                // short, so -3 is written as 5.
                var price = (long)Math.Round(item.Price * Powers[priceDecimals]);

                WriteVarint(payload, ZigZag(price - previousPrice));
                previousPrice = price;

                // Negative sizes are clamped to zero before the unsigned write.
                WriteVarint(payload, (ulong)Math.Max(0L, (long)Math.Round(item.Size * Powers[sizeDecimals])));
            }

            var frame = new byte[FrameHeaderLength + payload.Count];

            payload.CopyTo(frame, FrameHeaderLength);
            BinaryPrimitives.WriteInt32LittleEndian(frame, payload.Count);
            // The checksum covers only the payload bytes, not the length field.
            BinaryPrimitives.WriteUInt32LittleEndian(frame.AsSpan(4), Checksum(frame.AsSpan(FrameHeaderLength)));

            return frame;
        }

        /// <summary>
        /// Decodes frame indices. validLength = end of the last valid frame;
        /// a file / tail beyond it is corrupt or was written mid-frame.
        /// Headers carry no trade data so no list of every tick is allocated for the read path.
        /// </summary>
        public static List<FootprintTapeFrameDto> ReadFrames(ReadOnlySpan<byte> file, out int validLength)
        {
            var frames = new List<FootprintTapeFrameDto>();

            // Stays 0 when the file header is missing; otherwise it ends at the header or at the
            // end of the last accepted frame.
            validLength = 0;

            if (!IsFileHeader(file))
            {
                return frames;
            }

            var position = FileHeaderLength;

            validLength = position;

            // The loop stops once fewer than eight bytes remain, which leaves a partial frame
            // header outside validLength.
            while (file.Length - position >= FrameHeaderLength)
            {
                var payloadLength = BinaryPrimitives.ReadInt32LittleEndian(file[position..]);

                // A non-positive or oversized length, or a payload running past the end of the
                // file, ends the scan at this frame.
                if (payloadLength <= 0 || payloadLength > MaxPayloadLength || payloadLength > file.Length - position - FrameHeaderLength)
                {
                    break;
                }

                var payload = file.Slice(position + FrameHeaderLength, payloadLength);

                // A checksum mismatch also ends the scan, so frames after a bad one are ignored
                // even if they are intact.
                if (Checksum(payload) != BinaryPrimitives.ReadUInt32LittleEndian(file[(position + 4)..]))
                {
                    break;
                }

                var cursor = 0;

                // Only the three leading varints are parsed. The bound on fromSeconds keeps from +
                // span within DateTimeOffset's range, which FromUnixTimeSeconds needs, and count
                // must fit in an int.
                if (!TryReadVarint(payload, ref cursor, out var fromSeconds) ||
                    !TryReadVarint(payload, ref cursor, out var spanSeconds) ||
                    !TryReadVarint(payload, ref cursor, out var count) ||
                    spanSeconds == 0 ||
                    count > int.MaxValue ||
                    fromSeconds > (ulong)(DateTimeOffset.MaxValue.ToUnixTimeSeconds() - (long)spanSeconds))
                {
                    break;
                }

                var end = position + FrameHeaderLength + payloadLength;

                // The payload offset and length are kept so DecodeTrades can slice the same buffer
                // later; end is where the next frame header starts.
                frames.Add(new FootprintTapeFrameDto(
                    DateTimeOffset.FromUnixTimeSeconds((long)fromSeconds),
                    DateTimeOffset.FromUnixTimeSeconds((long)(fromSeconds + spanSeconds)),
                    (int)count,
                    position + FrameHeaderLength,
                    payloadLength,
                    end));

                position = end;
                validLength = position;
            }

            return frames;
        }

        /// <summary>
        /// Decodes a single frame written by EncodeFrame, using the frame's recorded offset and length.
        /// </summary>
        public static void DecodeTrades(ReadOnlySpan<byte> file, FootprintTapeFrameDto frame, List<FootprintTapeTradeDto> into)
        {
            // file must be the buffer the frame was read from, because the offset is absolute
            // within it.
            var payload = file.Slice(frame.PayloadOffset, frame.PayloadLength);
            var position = 0;

            // The start time is re-read as the base for the time deltas; span and count are
            // skipped, and frame.Count sets the loop length.
            TryReadVarint(payload, ref position, out var fromSeconds);
            TryReadVarint(payload, ref position, out _); // span
            TryReadVarint(payload, ref position, out _); // count

            if (position + 2 > payload.Length)
            {
                return;
            }

            // Decimal bytes are clamped to MaxDecimals so a bad byte cannot index past Powers.
            var priceScale = Powers[Math.Min((int)payload[position++], MaxDecimals)];
            var sizeScale = Powers[Math.Min((int)payload[position++], MaxDecimals)];
            var second = (long)fromSeconds;
            long price = 0;

            for (var i = 0; i < frame.Count; i++)
            {
                if (!TryReadVarint(payload, ref position, out var timeSide) ||
                    !TryReadVarint(payload, ref position, out var priceDelta) ||
                    !TryReadVarint(payload, ref position, out var size))
                {
                    // A truncated trade ends decoding quietly; trades already appended stay in
                    // into.
                    return;
                }

                second += (long)(timeSide >> 2);
                price += UnZigZag(priceDelta);

                // The low two bits give the side and the fixed-point price is scaled back, so
                // 10125 / 100 = 101.25.
                into.Add(new FootprintTapeTradeDto(second, price / priceScale, size / sizeScale, (FootprintSide)(timeSide & 3)));
            }
        }

        /// <summary>
        /// Sorted, non-overlapping, merged (items include touching ranges).
        /// </summary>
        public static List<(DateTimeOffset From, DateTimeOffset To)> GetGaps(IReadOnlyList<(DateTimeOffset From, DateTimeOffset To)> covered, DateTimeOffset from, DateTimeOffset to)
        {
            // For covered [(1,3),(5,6)] and 0..8 the walk yields (0,1), (3,5) and (6,8); cursor
            // marks the end of what has been accounted for.
            var gaps = new List<(DateTimeOffset From, DateTimeOffset To)>();
            var cursor = from;

            foreach (var (rangeFrom, rangeTo) in covered)
            {
                // Ranges ending at or before the cursor add nothing; the first range starting at
                // or after to ends the walk.
                if (rangeTo <= cursor)
                {
                    continue;
                }

                if (rangeFrom >= to)
                {
                    break;
                }

                if (rangeFrom > cursor)
                {
                    gaps.Add((cursor, rangeFrom));
                }

                cursor = rangeTo;

                if (cursor >= to)
                {
                    break;
                }
            }

            if (cursor < to)
            {
                gaps.Add((cursor, to));
            }

            return gaps;
        }

        public static void AddCovered(List<(DateTimeOffset From, DateTimeOffset To)> covered, DateTimeOffset from, DateTimeOffset to)
        {
            if (from >= to)
            {
                return;
            }

            int i;

            // Skips ranges ending strictly before from, so a range ending exactly at from is
            // merged as touching.
            for (i = 0; i < covered.Count && covered[i].To < from; i++)
            {
            }

            // Absorbs each range starting at or before to and widens the bounds; adding (3,5) to
            // [(1,3),(5,6)] leaves [(1,6)].
            while (i < covered.Count && covered[i].From <= to)
            {
                from = covered[i].From < from ? covered[i].From : from;
                to = covered[i].To > to ? covered[i].To : to;
                covered.RemoveAt(i);
            }

            // Inserting at i keeps the list sorted, since every range before i ends before the
            // merged one starts.
            covered.Insert(i, (from, to));
        }

        public static List<FootprintTapeRangeDto> ToRanges(IEnumerable<(byte[] File, FootprintTapeFrameDto Frame)> frames)
        {
            var ranges = new List<FootprintTapeRangeDto>();
            List<FootprintTapeTradeDto> current = null;

            // Frames are sorted by start; a frame starting after the last range's end opens a new
            // range, and a touching or overlapping one extends it. current is always set on the
            // first pass because last is null.
            foreach (var (file, frame) in frames.OrderBy(x => x.Frame.From))
            {
                var last = ranges.Count > 0 ? ranges[^1] : null;

                if (last == null || frame.From > last.To)
                {
                    current = new List<FootprintTapeTradeDto>(frame.Count);
                    last = new FootprintTapeRangeDto
                    {
                        From = frame.From,
                        To = frame.To,
                        Trades = current
                    };

                    ranges.Add(last);
                }
                else if (frame.To > last.To)
                {
                    last.To = frame.To;
                }

                // Each frame is decoded from its own file bytes and appended in start order to the
                // open range's list.
                DecodeTrades(file, frame, current);
            }

            return ranges;
        }

        public static IEnumerable<FootprintTapeRangeDto> Slice(FootprintTapeRangeDto range, int maxTrades = 5000)
        {
            var trades = range.Trades;
            var start = 0;
            var from = range.From;

            // Chunks take at least maxTrades trades; Math.Max keeps cut moving when maxTrades is
            // zero or negative.
            while (trades.Count - start > maxTrades)
            {
                var cut = start + Math.Max(1, maxTrades);

                // never split a second across two ranges
                while (cut < trades.Count && trades[cut].UnixSeconds == trades[cut - 1].UnixSeconds)
                {
                    // For seconds [10,11,11,12] and maxTrades 2, cut moves from 2 to 3, giving
                    // [10,11,11] and leaving [12].
                    cut++;
                }

                // If the same-second run reaches the end, the remaining trades go into the final
                // range below.
                if (cut >= trades.Count)
                {
                    break;
                }

                // The next chunk's first trade time closes this chunk and opens the next, so
                // chunks share boundaries without gaps.
                var to = trades[cut].Time;

                yield return new FootprintTapeRangeDto
                {
                    From = from,
                    To = to,
                    Trades = Take(trades, start, cut).ToArray()
                };

                start = cut;
                from = to;
            }

            var rest = new FootprintTapeRangeDto
            {
                From = from,
                To = range.To
            };

            // When nothing was split, the original trade list is reused rather than copied.
            rest.Trades = start == 0 ? trades : Take(trades, start, trades.Count).ToArray();

            yield return rest;
        }

        /// <summary>
        /// Returns the first index whose UnixSeconds is at or after the value, or Count if none;
        /// trades must be sorted by UnixSeconds. For [10,11,11,12] and 11 it returns 1.
        /// </summary>
        public static int LowerBound(IReadOnlyList<FootprintTapeTradeDto> trades, long unixSeconds)
        {
            int lo = 0, hi = trades.Count;

            while (lo < hi)
            {
                var mid = lo + (hi - lo) / 2;

                if (trades[mid].UnixSeconds < unixSeconds)
                {
                    lo = mid + 1;
                }
                else
                {
                    hi = mid;
                }
            }

            return lo;
        }

        /// <summary>
        /// Takes the buffered ticks strictly before the given time (without removing
        /// equal-timestamp ticks the parser has not flushed yet), oldest first.
        /// </summary>
        public static List<FootprintTapeTradeDto> TakeBefore(this List<FootprintTapeTradeDto> buffer, DateTimeOffset before)
        {
            // Compared in whole seconds, so any sub-second part of before is dropped.
            var seconds = before.ToUnixTimeSeconds();
            // OrderBy is stable, so ticks in the same second keep their buffer order.
            var taken = buffer.Where(x => x.UnixSeconds < seconds).OrderBy(x => x.UnixSeconds).ToList();

            buffer.RemoveAll(x => x.UnixSeconds < seconds);

            return taken;
        }

        public static FootprintTapeTradeDto ToTapeTrade(this FootprintTradeDto trade) =>
            new(trade.Time.ToUnixTimeSeconds(), trade.Price, (double)trade.Size, trade.ByTickRule ? FootprintSide.Unknown : trade.Side);

        /// <summary>
        /// 32-bit FNV-1a; unchecked lets the multiply wrap modulo 2^32, and empty data returns the
        /// offset basis.
        /// </summary>
        public static uint Checksum(ReadOnlySpan<byte> data)
        {
            unchecked
            {
                uint hash = 2166136261;

                foreach (var item in data)
                {
                    hash = (hash ^ item) * 16777619;
                }

                return hash;
            }
        }

        private static IEnumerable<FootprintTapeTradeDto> Take(IReadOnlyList<FootprintTapeTradeDto> trades, int start, int end)
        {
            for (var i = start; i < end; i++)
            {
                yield return trades[i];
            }
        }

        /// <summary>
        /// Returns the first count from atLeast up to 7 whose scaled value lies within 1e-6 of an
        /// integer, else 8; for 0.125 from 0 it tries 0.125, 1.25 and 12.5, then returns 3 at 125.
        /// </summary>
        private static int GetDecimals(double value, int atLeast)
        {
            for (var d = atLeast; d < MaxDecimals; d++)
            {
                var scaled = value * Powers[d];

                if (Math.Abs(scaled - Math.Round(scaled)) <= 0.000001)
                {
                    return d;
                }
            }

            return MaxDecimals;
        }

        /// <summary>
        /// Maps 0, -1, 1, -2 to 0, 1, 2, 3 so small magnitudes of either sign stay short as
        /// varints.
        /// </summary>
        private static ulong ZigZag(long value) => (ulong)((value << 1) ^ (value >> 63));

        private static long UnZigZag(ulong value) => (long)(value >> 1) ^ -((long)value & 1);

        /// <summary>
        /// Writes seven bits per byte, low bits first, with the high bit set on every byte but the
        /// last; 300 becomes 0xAC 0x02.
        /// </summary>
        private static void WriteVarint(List<byte> into, ulong value)
        {
            while (value >= 0x80)
            {
                into.Add((byte)(value | 0x80));
                value >>= 7;
            }

            into.Add((byte)value);
        }

        /// <summary>
        /// Reads at most ten bytes and returns false if the data ends first or the tenth byte still
        /// has its continuation bit; position has already advanced when it fails.
        /// </summary>
        private static bool TryReadVarint(ReadOnlySpan<byte> data, ref int position, out ulong value)
        {
            value = 0;

            for (var shift = 0; shift < 64; shift += 7)
            {
                if (position >= data.Length)
                {
                    return false;
                }

                var current = data[position++];

                value |= (ulong)(current & 0x7F) << shift;

                if (current < 0x80)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
