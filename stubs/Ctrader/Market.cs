// Stand-in for the cTrader Open API market data: assets, symbols and their prices, bars, ticks and depth (part of stubs/Ctrader).
using System.Text.Json;
using CYRINO.Ctrader;

namespace CtraderStub;

public sealed record AssetInfo(long Id, string Name, string? DisplayName, int Digits);
public sealed record ClassInfo(long Id, string Name);
public sealed record CategoryInfo(long Id, long AssetClassId, string Name);
public sealed record SymbolInfo(long Id, string Name, string Description, long Base, long Quote, long Category, int Digits,
    int PipPosition, double Price, double Spread, long LotSize, long MinVolume, long StepVolume, long MaxVolume, bool Week, bool Enabled = true);

/// <summary>The symbol table and its prices: a smooth function of time per symbol, so spots, bars and ticks agree for any range.</summary>
public sealed class Market
{
    public List<AssetInfo> Assets { get; init; } = [];
    public List<ClassInfo> AssetClasses { get; init; } = [];
    public List<CategoryInfo> Categories { get; init; } = [];
    public List<SymbolInfo> Symbols { get; init; } = [];
    public const int TickSeconds = 2;

    public static Market Load(string path) =>
        JsonSerializer.Deserialize<Market>(File.ReadAllText(path), new JsonSerializerOptions(JsonSerializerDefaults.Web))!;

    public SymbolInfo? Find(long id) => Symbols.FirstOrDefault(x => x.Id == id);

    /// <summary>Bid and ask in 1/100000 units at a Unix time in seconds.</summary>
    public static (long Bid, long Ask) Quote(SymbolInfo s, double seconds)
    {
        double p = s.Id * 1.7;
        double mid = s.Price * (1 + 0.004 * Math.Sin(seconds / 860 + p) + 0.002 * Math.Sin(seconds / 131 + 2 * p)
            + 0.0008 * Math.Sin(seconds / 17 + 3 * p) + 0.02 * Math.Sin(seconds / 250000 + p));
        double point = Math.Pow(10, -s.Digits);
        long bid = (long)Math.Round(Math.Round((mid - s.Spread / 2) / point) * point * 100000);
        return (bid, bid + (long)Math.Round(s.Spread * 100000));
    }

    public static (long Bid, long Ask) Now(SymbolInfo s) => Quote(s, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0);

    /// <summary>Start of the bar holding the time (Unix seconds); weeks start on Monday, months on the 1st.</summary>
    public static long BarStart(ProtoOATrendbarPeriod period, long seconds)
    {
        var time = DateTimeOffset.FromUnixTimeSeconds(seconds);
        return period switch
        {
            ProtoOATrendbarPeriod.W1 => time.Date.AddDays(-(((int)time.DayOfWeek + 6) % 7)).ToUnixSeconds(),
            ProtoOATrendbarPeriod.Mn1 => new DateTime(time.Year, time.Month, 1).ToUnixSeconds(),
            _ => seconds - seconds % Length(period)
        };
    }

    public static long BarEnd(ProtoOATrendbarPeriod period, long start) => period == ProtoOATrendbarPeriod.Mn1
        ? DateTimeOffset.FromUnixTimeSeconds(start).AddMonths(1).ToUnixTimeSeconds()
        : start + Length(period);

    private static long Length(ProtoOATrendbarPeriod period) => period switch
    {
        ProtoOATrendbarPeriod.M1 => 60, ProtoOATrendbarPeriod.M2 => 120, ProtoOATrendbarPeriod.M3 => 180,
        ProtoOATrendbarPeriod.M4 => 240, ProtoOATrendbarPeriod.M5 => 300, ProtoOATrendbarPeriod.M10 => 600,
        ProtoOATrendbarPeriod.M15 => 900, ProtoOATrendbarPeriod.M30 => 1800, ProtoOATrendbarPeriod.H1 => 3600,
        ProtoOATrendbarPeriod.H4 => 14400, ProtoOATrendbarPeriod.H12 => 43200, ProtoOATrendbarPeriod.D1 => 86400,
        _ => 604800
    };

    /// <summary>The bid bar from start up to the end or now, whichever is first.</summary>
    public static ProtoOATrendbar Bar(SymbolInfo s, ProtoOATrendbarPeriod period, long start)
    {
        long end = Math.Min(BarEnd(period, start), DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 1);
        long step = Math.Max(1, (end - start) / 60);
        long open = Quote(s, start).Bid, close = Quote(s, end - 1).Bid, low = Math.Min(open, close), high = Math.Max(open, close);
        for (long t = start; t < end; t += step)
        {
            long bid = Quote(s, t).Bid;
            low = Math.Min(low, bid);
            high = Math.Max(high, bid);
        }
        return new ProtoOATrendbar
        {
            Period = period, Low = low, DeltaOpen = (ulong)(open - low), DeltaHigh = (ulong)(high - low), DeltaClose = (ulong)(close - low),
            UtcTimestampInMinutes = (uint)(start / 60), Volume = 50 + (end - start) / step * (1 + s.Id % 7)
        };
    }

    /// <summary>Bars starting in [from, to) ms, at most max of them: the newest, with hasMore when older ones were cut.</summary>
    public static (List<ProtoOATrendbar> Bars, bool More) Bars(SymbolInfo s, ProtoOATrendbarPeriod period, long fromMs, long toMs, int max)
    {
        long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        var starts = new List<long>();
        for (long t = BarStart(period, fromMs / 1000); t * 1000 < toMs && t <= now; t = BarEnd(period, t))
            if (t * 1000 >= fromMs) starts.Add(t);
        bool more = starts.Count > max;
        return (starts.Skip(Math.Max(0, starts.Count - max)).Select(t => Bar(s, period, t)).ToList(), more);
    }

    /// <summary>Ticks in [from, to] ms, newest first, the first absolute and the rest as deltas; a tick is kept when its side moved.</summary>
    public static (List<ProtoOATickData> Ticks, bool More) Ticks(SymbolInfo s, bool bid, long fromMs, long toMs, int max)
    {
        long end = Math.Min(toMs, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()) / 1000;
        var ticks = new List<(long Ms, long Value)>();
        long? last = null;
        for (long t = end - end % TickSeconds; t * 1000 >= fromMs && ticks.Count <= max; t -= TickSeconds)
        {
            var q = Quote(s, t);
            long value = bid ? q.Bid : q.Ask;
            if (value != last) ticks.Add((t * 1000, value));
            last = value;
        }
        bool more = ticks.Count > max;
        var result = new List<ProtoOATickData>();
        for (int i = 0; i < Math.Min(max, ticks.Count); i++)
            result.Add(i == 0
                ? new ProtoOATickData { Timestamp = ticks[0].Ms, Tick = ticks[0].Value }
                : new ProtoOATickData { Timestamp = ticks[i].Ms - ticks[i - 1].Ms, Tick = ticks[i].Value - ticks[i - 1].Value });
        return (result, more);
    }

    /// <summary>Five levels a side around the current quote.</summary>
    public static List<ProtoOADepthQuote> Depth(SymbolInfo s, ref ulong nextId)
    {
        var (bid, ask) = Now(s);
        long step = (ask - bid) / 2 + 1;
        var quotes = new List<ProtoOADepthQuote>();
        for (int i = 0; i < 5; i++)
        {
            ulong size = (ulong)(s.MinVolume * (10 + 7 * i + (bid / step + i) % 5));
            quotes.Add(new ProtoOADepthQuote { Id = nextId++, Size = size, Bid = (ulong)(bid - i * step) });
            quotes.Add(new ProtoOADepthQuote { Id = nextId++, Size = size, Ask = (ulong)(ask + i * step) });
        }
        return quotes;
    }
}

internal static class TimeExtensions
{
    public static long ToUnixSeconds(this DateTime utc) => new DateTimeOffset(utc, TimeSpan.Zero).ToUnixTimeSeconds();
}
