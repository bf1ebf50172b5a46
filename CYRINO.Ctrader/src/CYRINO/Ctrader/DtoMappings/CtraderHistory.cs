using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Enums;

namespace CYRINO.Ctrader.DtoMappings;

/// <summary>
/// Conversions, bucket snapping and assembly for the cTrader Open API
/// history + quote requests.
/// </summary>
internal static class CtraderHistory
{
    /// <summary>The protocol trendbar period and its multiplier for the chart timeframe; null when there is no trendbar equivalent.</summary>
    public static (ProtoOATrendbarPeriod Period, int Multiplier)? GetPeriod(ChartTimeframe timeframe) => timeframe switch
    {
        ChartTimeframe.OneMinute => (ProtoOATrendbarPeriod.M1, 1),
        ChartTimeframe.TwoMinutes => (ProtoOATrendbarPeriod.M2, 1),
        ChartTimeframe.ThreeMinutes => (ProtoOATrendbarPeriod.M3, 1),
        ChartTimeframe.FiveMinutes => (ProtoOATrendbarPeriod.M5, 1),
        ChartTimeframe.TenMinutes => (ProtoOATrendbarPeriod.M10, 1),
        ChartTimeframe.FifteenMinutes => (ProtoOATrendbarPeriod.M15, 1),
        ChartTimeframe.ThirtyMinutes => (ProtoOATrendbarPeriod.M30, 1),
        ChartTimeframe.OneHour => (ProtoOATrendbarPeriod.H1, 1),
        ChartTimeframe.TwoHours => (ProtoOATrendbarPeriod.H1, 2),
        ChartTimeframe.FourHours => (ProtoOATrendbarPeriod.H4, 1),
        ChartTimeframe.OneDay => (ProtoOATrendbarPeriod.D1, 1),
        ChartTimeframe.OneWeek => (ProtoOATrendbarPeriod.W1, 1),
        ChartTimeframe.OneMonth => (ProtoOATrendbarPeriod.Mn1, 1),
        _ => null
    };

    /// <summary>The duration one trendbar of this cTrader period covers.</summary>
    public static TimeSpan GetLength(ProtoOATrendbarPeriod period) => period switch
    {
        ProtoOATrendbarPeriod.M1 => TimeSpan.FromMinutes(1),
        ProtoOATrendbarPeriod.M2 => TimeSpan.FromMinutes(2),
        ProtoOATrendbarPeriod.M3 => TimeSpan.FromMinutes(3),
        ProtoOATrendbarPeriod.M4 => TimeSpan.FromMinutes(4),
        ProtoOATrendbarPeriod.M5 => TimeSpan.FromMinutes(5),
        ProtoOATrendbarPeriod.M10 => TimeSpan.FromMinutes(10),
        ProtoOATrendbarPeriod.M15 => TimeSpan.FromMinutes(15),
        ProtoOATrendbarPeriod.M30 => TimeSpan.FromMinutes(30),
        ProtoOATrendbarPeriod.H1 => TimeSpan.FromHours(1),
        ProtoOATrendbarPeriod.H4 => TimeSpan.FromHours(4),
        ProtoOATrendbarPeriod.H12 => TimeSpan.FromHours(12),
        ProtoOATrendbarPeriod.D1 => TimeSpan.FromDays(1),
        ProtoOATrendbarPeriod.W1 => TimeSpan.FromDays(7),
        _ => TimeSpan.FromDays(31)
    };

    /// <summary>The widest window the protocol allows per request for the period.</summary>
    public static TimeSpan GetMaxWindow(ProtoOATrendbarPeriod period) => period switch
    {
        <= ProtoOATrendbarPeriod.M5 => TimeSpan.FromDays(7),
        <= ProtoOATrendbarPeriod.M30 => TimeSpan.FromDays(35),
        <= ProtoOATrendbarPeriod.H12 => TimeSpan.FromDays(365),
        _ => TimeSpan.FromDays(20 * 365)
    };

    /// <summary>Builds a bar from the low base and the three deltas; every value is a unit the upstream publishes.</summary>
    public static BarDto ToBar(ProtoOATrendbar bar) => ToBar(
        bar.Low, bar.DeltaOpen, bar.DeltaHigh, bar.DeltaClose, bar.UtcTimestampInMinutes, bar.Volume);

    /// <summary>Builds a bar from the low base and the three deltas; every value is a unit the upstream publishes.</summary>
    public static BarDto ToBar(long low, ulong deltaOpen, ulong deltaHigh, ulong deltaClose, uint utcMinutes, long volume) => new()
    {
        Time = DateTimeOffset.FromUnixTimeSeconds(utcMinutes * 60L),
        Low = CtraderUnits.ToPrice(low),
        Open = CtraderUnits.ToPrice(low + (long)deltaOpen),
        High = CtraderUnits.ToPrice(low + (long)deltaHigh),
        Close = CtraderUnits.ToPrice(low + (long)deltaClose),
        Volume = volume
    };

    /// <summary>
    /// Applies a live bid to the actual open trendbar, or folds a bar-only
    /// feed into a forming bucket; null when neither applies.
    /// </summary>
    public static BarDto? ApplySpot(BarDto? last, BarDto? trendbar, double? spotBid, double? lastBid, DateTimeOffset? spotTime, TimeSpan length)
    {
        // A trendbar from the feed wins; the live bid, or the last known one, only moves its close
        // and extends its high or low.
        if (trendbar is not null)
        {
            return (spotBid ?? lastBid) is not { } bid ? trendbar : WithClose(trendbar, bid);
        }

        // Without a trendbar, a bucket needs both a prior bar and a fresh spot bid; a remembered
        // bid alone is not enough.
        if (last is null || spotBid is not { } close)
        {
            return null;
        }

        // A spot outside [last.Time, last.Time + length) belongs to another bucket, so the bar is
        // left alone; with no spot time the bid is applied as it stands.
        if (spotTime is { } time && (time < last.Time || time >= last.Time + length))
        {
            return null;
        }

        return WithClose(last, close);
    }

    /// <summary>Copies the bar with a new close, widening the high and low to contain it.</summary>
    private static BarDto WithClose(BarDto bar, double close) => new()
    {
        Time = bar.Time,
        Open = bar.Open,
        High = Math.Max(bar.High, close),
        Low = Math.Min(bar.Low, close),
        Close = close,
        Volume = bar.Volume
    };

    /// <summary>Combines each run of base bars into one combined bucket.</summary>
    public static List<BarDto> Combine(IReadOnlyList<BarDto> bars, TimeSpan length, int combine)
    {
        // A multiplier of 1 or less keeps the base bars, copied into a new list.
        if (combine <= 1)
        {
            return [.. bars];
        }

        // With H1 and combine 2, span is 7200 seconds, so bars at 10:00 and 11:00 both fall into
        // the 10:00 bucket.
        var span = (long)(length.TotalSeconds * combine);

        var result = new List<BarDto>();
        // Buckets are aligned to the Unix epoch, not to the first bar, and a bucket exists only if
        // at least one bar falls in it. Open and close come from list order, so bars must arrive
        // oldest-first.
        foreach (var group in bars.GroupBy(x => x.Time.ToUnixTimeSeconds() / span))
        {
            var items = group.ToList();
            result.Add(new()
            {
                Time = DateTimeOffset.FromUnixTimeSeconds(group.Key * span),
                Open = items[0].Open,
                High = items.Max(x => x.High),
                Low = items.Min(x => x.Low),
                Close = items[^1].Close,
                Volume = items.Sum(x => x.Volume)
            });
        }
        return result;
    }

    /// <summary>
    /// The first tick is absolute and the rest are deltas against the running
    /// values; they come back newest-first and are returned oldest-first.
    /// </summary>
    public static List<(DateTimeOffset Time, double Price)> DecodeTicks(IEnumerable<(long Time, long Value)> ticks)
    {
        var result = new List<(DateTimeOffset Time, double Price)>();

        // Running totals; the first tick seeds them and each later tick adds its deltas.
        long time = 0, value = 0;
        var first = true;

        foreach (var (deltaTime, deltaValue) in ticks)
        {
            time = first ? deltaTime : time + deltaTime;
            value = first ? deltaValue : value + deltaValue;

            first = false;

            result.Add((DateTimeOffset.FromUnixTimeMilliseconds(time), CtraderUnits.ToPrice(value)));
        }

        // Decoding must run in the received newest-first order, because each delta is taken
        // against the tick before it; the result is reversed only after that.
        result.Reverse();

        return result;
    }

    /// <summary>
    /// Pairs the two independent bid and ask feeds into LT ticks one
    /// timestamp group at a time; ticks start once both sides have a price
    /// and carry the latest of each.
    /// </summary>
    public static List<TickByTickDto> MergeBidAsk(
        IReadOnlyList<(DateTimeOffset Time, double Price)> bids,
        IReadOnlyList<(DateTimeOffset Time, double Price)> asks,
        bool midpoint)
    {
        var result = new List<TickByTickDto>();
        var i = 0;
        var j = 0;
        double? lastBid = null, lastAsk = null;
        while (i < bids.Count || j < asks.Count)
        {
            DateTimeOffset time;
            // Bids win ties, and an ask with the same timestamp is taken in the same step, so one
            // time yields one merged tick.
            if (j >= asks.Count || (i < bids.Count && bids[i].Time <= asks[j].Time))
            {
                time = bids[i].Time;
                lastBid = bids[i++].Price;
                if (j < asks.Count && asks[j].Time == time)
                {
                    lastAsk = asks[j++].Price;
                }
            }
            else
            {
                time = asks[j].Time;
                lastAsk = asks[j++].Price;
            }

            // Ticks before both sides have a price are dropped; after that, each tick pairs the
            // newest bid with the newest ask.
            if (lastBid is not { } bid || lastAsk is not { } ask)
            {
                continue;
            }

            if (midpoint)
            {
                // Midpoint example: bid 1.1000 and ask 1.1002 give 1.1001.
                result.Add(new TickByTickDto
                {
                    Type = TickByTickType.MidPoint,
                    Time = time,
                    Price = (bid + ask) / 2
                });
            }
            else
            {
                result.Add(new TickByTickDto
                {
                    Type = TickByTickType.BidAsk,
                    Time = time,
                    BidPrice = bid,
                    AskPrice = ask
                });
            }
        }

        return result;
    }
}
