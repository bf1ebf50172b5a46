/*
 * Builds and reads footprint bars. Each trade gets a side, first from the quote and otherwise by
 * the tick rule against the previous trade. Trades are then added to per-price levels keyed by a
 * rounded tick index. GetRows groups those levels into display rows and marks the point of control
 * and imbalances; GetValueArea widens a band around the point of control. AddTrade and SetSide
 * change a bar and its levels in place and keep the bar's totals equal to the sum of its levels.
 * Combine merges bars, and the other helpers find bar times and session starts, choose row heights
 * and format volumes.
 */
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.MarketData;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Helpers;

public static class FootprintHelpers
{
    public const double DefaultTickSize = 0.01;

    /// <summary>
    /// Only positive, finite values below double.MaxValue are used; zero, negative or NaN input
    /// falls back to the default.
    /// </summary>
    public static double GetTickSize(double minTick)
    {
        // Fall back to one cent when the real increment is unknown.
        return minTick > 0 && minTick < double.MaxValue && double.IsFinite(minTick) ? minTick : DefaultTickSize;
    }

    public static long GetTickIndex(double price, double tickSize)
    {
        // Rounding, rather than truncating, absorbs floating-point error: 10.02 / 0.01 can come
        // out just under 1002 and still maps to tick 1002.
        return (long)Math.Round(price / tickSize, MidpointRounding.AwayFromZero);
    }

    public static FootprintSide ClassifyByQuote(double price, double bid, double ask)
    {
        // A missing, non-positive or crossed quote can't decide the side.
        if (bid <= 0 || ask <= 0 || ask < bid)
        {
            return FootprintSide.Unknown;
        }

        // A price at or beyond either edge of the spread takes that edge's side.
        if (price >= ask)
        {
            return FootprintSide.Ask;
        }

        if (price <= bid)
        {
            return FootprintSide.Bid;
        }

        // Inside the spread, distance is (price − bid) − (ask − price). For bid 10.00, ask 10.04
        // and price 10.03 it is 0.02, so the side is Ask. The tolerance scales with price (never
        // below 1e-9), so an exact midpoint stays Unknown.
        var tolerance = 1e-9 * Math.Max(1, Math.Abs(price));
        var distance = price - bid - (ask - price);

        if (distance > tolerance)
        {
            return FootprintSide.Ask;
        }

        if (distance < -tolerance)
        {
            return FootprintSide.Bid;
        }

        return FootprintSide.Unknown;
    }

    public static FootprintSide ClassifyByTickRule(double price, double? previousPrice, FootprintSide previousSide)
    {
        // The first trade has nothing to compare against.
        if (previousPrice is null)
        {
            return FootprintSide.Unknown;
        }

        if (price > previousPrice.Value)
        {
            return FootprintSide.Ask;
        }

        if (price < previousPrice.Value)
        {
            return FootprintSide.Bid;
        }

        // An unchanged price repeats the previous side, which may itself be Unknown.
        return previousSide;
    }

    /// <summary>
    /// Trades are classified in order, each result feeding the next. The previous trade seeds only
    /// the price, so leading trades at an unchanged price stay Unknown. Every output is flagged
    /// ByTickRule.
    /// </summary>
    public static List<FootprintTradeDto> ClassifyByTickRule(IEnumerable<TickByTickDto> trades, TickByTickDto? previous)
    {
        var result = new List<FootprintTradeDto>();
        double? previousPrice = previous?.Price;
        var previousSide = FootprintSide.Unknown;

        foreach (var trade in trades)
        {
            previousSide = ClassifyByTickRule(trade.Price, previousPrice, previousSide);
            previousPrice = trade.Price;

            result.Add(new FootprintTradeDto
                       {
                           Time = trade.Time,
                           Price = trade.Price,
                           Size = trade.Size,
                           Side = previousSide,
                           ByTickRule = true
                       });
        }

        return result;
    }

    /// <summary>
    /// The tick rule runs only when there is no quote or the quote gives Unknown. ByTickRule
    /// records that fallback even when the tick rule also returns Unknown.
    /// </summary>
    public static FootprintTradeDto Classify(TickByTickDto trade, TickByTickDto? quote, double? previousPrice,
                                             FootprintSide previousSide)
    {
        var side = quote is not null ? ClassifyByQuote(trade.Price, quote.BidPrice, quote.AskPrice) : FootprintSide.Unknown;
        var fallback = side == FootprintSide.Unknown;

        if (fallback)
        {
            side = ClassifyByTickRule(trade.Price, previousPrice, previousSide);
        }

        return new FootprintTradeDto
               {
                   Time = trade.Time,
                   Price = trade.Price,
                   Size = trade.Size,
                   Side = side,
                   ByTickRule = fallback
               };
    }

    public static void AddTrade(FootprintBarDto bar, FootprintTradeDto trade)
    {
        AddTrade(bar, trade.Price, trade.Size, trade.Side);
    }

    /// <summary>
    /// Levels are created on demand under the trade's tick index in the bar's own tick size.
    /// </summary>
    public static void AddTrade(FootprintBarDto bar, double price, decimal size, FootprintSide side)
    {
        if (size <= 0 || price <= 0)
        {
            // price must be positive: a zero price would aggregate into tick level 0.
            return;
        }

        var index = GetTickIndex(price, bar.TickSize);

        if (!bar.Levels.TryGetValue(index, out var level))
        {
            level = new FootprintLevelDto { TickIndex = index };
            bar.Levels[index] = level;
        }

        // 'Unknown' splits evenly instead of being dropped, so the totals stay exact.
        var (bid, ask) = side switch
        {
            FootprintSide.Bid => (size, 0m),
            FootprintSide.Ask => (0m, size),
            _ => (size / 2, size / 2)
        };

        level.BidVolume += bid;
        level.AskVolume += ask;
        bar.BidVolume += bid;
        bar.AskVolume += ask;
    }

    /// <summary>
    /// Moves half of size from one side to the other at an existing level, and does nothing if the
    /// level is absent. Example: 10 added as Unknown gives 5/5; SetSide Bid with size 10 then gives
    /// bid 10 and ask 0.
    /// </summary>
    public static void SetSide(FootprintBarDto bar, long tickIndex, decimal size, FootprintSide side)
    {
        if (side == FootprintSide.Unknown || size <= 0)
        {
            return;
        }

        if (!bar.Levels.TryGetValue(tickIndex, out var level))
        {
            return;
        }

        var half = size / 2;
        var (bid, ask) = side == FootprintSide.Bid ? (half, -half) : (-half, half);

        level.BidVolume += bid;
        level.AskVolume += ask;
        bar.BidVolume += bid;
        bar.AskVolume += ask;
    }

    /// <summary>
    /// Gives the tick-rule side a trade at price would get after the previous classified trade.
    /// </summary>
    public static FootprintSide GetSideAfter(double price, FootprintTradeDto? previous)
    {
        return previous is null
                   ? FootprintSide.Unknown
                   : ClassifyByTickRule(price, previous.Price, previous.Side);
    }

    /// <summary>
    /// A matching bar returns its own time. A time after the last bar snaps onto the grid continued
    /// from that bar. An empty list, or an unmatched time before the last bar, gives null.
    /// </summary>
    public static DateTimeOffset? GetBarTime(IReadOnlyList<BarDto> bars, DateTimeOffset time,
                                             ChartTimeframe timeframe)
    {
        var index = ChartTradeHelpers.FindBarIndex(bars, time, timeframe, TimeZoneInfo.Utc);

        if (index >= 0)
        {
            return bars[index].Time;
        }

        if (bars.Count == 0 || time < bars[^1].Time)
        {
            return null;
        }

        return BarHelpers.GetGridTime(bars[^1].Time, time, ChartTimeframeHelpers.GetBarLength(timeframe));
    }

    /// <summary>
    /// Walks back from the last bar while bars fall on its calendar date in zone. With bars at Mon
    /// 22:00, Tue 01:00 and Tue 02:00 local, the result is the Tue 01:00 bar.
    /// </summary>
    public static DateTimeOffset? GetSessionStart(IReadOnlyList<BarDto> bars, TimeZoneInfo zone)
    {
        if (bars.Count == 0)
        {
            return null;
        }

        var day = TimeZoneInfo.ConvertTime(bars[^1].Time, zone).Date;
        var start = bars.Count - 1;

        while (start > 0 && TimeZoneInfo.ConvertTime(bars[start - 1].Time, zone).Date == day)
        {
            start--;
        }

        return bars[start].Time;
    }

    /// <summary>
    /// Picks the smallest 1-2-5 step whose rows are at least minRowHeight pixels tall. For 3 pixels
    /// per tick and a 14-pixel minimum, needed is 4.67, so 1 and 2 fail and 5 is returned.
    /// </summary>
    public static int GetTicksPerRow(double pixelsPerTick, double minRowHeight)
    {
        if (pixelsPerTick <= 0 || double.IsNaN(pixelsPerTick))
        {
            return 1;
        }

        var needed = minRowHeight / pixelsPerTick;

        for (long step = 1; step < int.MaxValue / 10; step *= 10)
        {
            foreach (var multiplier in new[] { 1, 2, 5 })
            {
                var value = multiplier * step;

                if (value >= needed)
                {
                    return (int)value;
                }
            }
        }

        // This cap is reached only when needed exceeds every step tried.
        return int.MaxValue / 10;
    }

    public static IReadOnlyList<FootprintRowDto> GetRows(FootprintBarDto bar, int ticksPerRow,
                                                         double imbalanceRatio,
                                                         double? barLow = null, double? barHigh = null)
    {
        if (bar.Levels.Count == 0)
        {
            return Array.Empty<FootprintRowDto>();
        }

        ticksPerRow = Math.Max(1, ticksPerRow);
        // Optional bounds become tick indexes; without them every level passes the range check.
        var low = barLow is not null ? GetTickIndex(barLow.Value, bar.TickSize) : long.MinValue;
        var high = barHigh is not null ? GetTickIndex(barHigh.Value, bar.TickSize) : long.MaxValue;

        var groups = new Dictionary<long, (decimal Bid, decimal Ask)>();

        foreach (var level in bar.Levels.Values)
        {
            // Empty levels are skipped so they don't stretch the row range.
            if (level.BidVolume == 0 && level.AskVolume == 0)
            {
                continue;
            }

            if (level.TickIndex < low || level.TickIndex > high)
            {
                continue;
            }

            // Floor division keeps groups aligned below zero: with 5 ticks per row, indexes −5..−1
            // form group −1 instead of merging with 0..4.
            var groupIndex = FloorDiv(level.TickIndex, ticksPerRow);
            var current = groups.GetValueOrDefault(groupIndex);
            groups[groupIndex] = (current.Bid + level.BidVolume, current.Ask + level.AskVolume);
        }

        if (groups.Count == 0)
        {
            return Array.Empty<FootprintRowDto>();
        }

        // Every group between the lowest and highest gets a row, including empty ones.
        // Neighbouring list entries are therefore neighbouring price rows, which the imbalance
        // checks rely on.
        var first = groups.Keys.Min();
        var last = groups.Keys.Max();
        var rows = new List<FootprintRowDto>((int)(last - first + 1));

        for (var index = first; index <= last; index++)
        {
            var group = groups.GetValueOrDefault(index);

            // Price is the row's lowest tick and HighPrice its highest.
            rows.Add(new FootprintRowDto
                     {
                         Price = index * ticksPerRow * bar.TickSize,
                         HighPrice = (index * ticksPerRow + ticksPerRow - 1) * bar.TickSize,
                         BidVolume = group.Bid,
                         AskVolume = group.Ask
                     });
        }

        // A ratio below 1 is raised to 1.
        var imbalance = (decimal)Math.Max(1, imbalanceRatio);
        var pocIndex = 0;

        for (var index = 0; index < rows.Count; index++)
        {
            var row = rows[index];

            // The strict comparison keeps the lowest row when volumes tie.
            if (row.Volume > rows[pocIndex].Volume)
            {
                pocIndex = index;
            }

            // Ask volume is compared with the bid of the row below, and bid volume with the ask of
            // the row above. With ratio 3, ask 30 over a bid of 10 is an imbalance. A zero
            // neighbour makes any positive volume an imbalance.
            if (index > 0 && row.AskVolume > 0)
            {
                row.IsAskImbalance = row.AskVolume >= imbalance * rows[index - 1].BidVolume;
            }

            if (index < rows.Count - 1 && row.BidVolume > 0)
            {
                row.IsBidImbalance = row.BidVolume >= imbalance * rows[index + 1].AskVolume;
            }
        }

        rows[pocIndex].IsPoc = true;

        return rows;
    }

    public static bool UsesTrades(this ChartBarStyle style)
    {
        return style is ChartBarStyle.Footprint or ChartBarStyle.VolumeProfile;
    }

    public static FootprintSide GetDominantSide(FootprintRowDto row, double balancedShare)
    {
        var total = row.Volume;

        if (total <= 0)
        {
            return FootprintSide.Unknown;
        }

        var delta = row.AskVolume - row.BidVolume;

        // Too small a lead means no dominant side. With ask 60 and bid 40 (total 100), delta is
        // 20, so a balancedShare of 0.25 (threshold 25) gives Unknown.
        if (Math.Abs(delta) < (decimal)Math.Max(0, balancedShare) * total || delta == 0)
        {
            return FootprintSide.Unknown;
        }

        return delta > 0 ? FootprintSide.Ask : FootprintSide.Bid;
    }

    /// <summary>
    /// Grows a band outward from the point-of-control row until it covers share of total volume,
    /// and returns the inclusive row indexes.
    /// </summary>
    public static (int Low, int High)? GetValueArea(IReadOnlyList<FootprintRowDto> rows, double share = 0.7)
    {
        if (rows.Count == 0)
        {
            return null;
        }

        decimal total = 0;
        var poc = -1;

        for (var index = 0; index < rows.Count; index++)
        {
            total += rows[index].Volume;

            if (rows[index].IsPoc && poc < 0)
            {
                poc = index;
            }
        }

        if (total <= 0)
        {
            return null;
        }

        // If no row is flagged IsPoc, the highest-volume row is used, the first one on ties.
        if (poc < 0)
        {
            poc = 0;

            for (var index = 1; index < rows.Count; index++)
            {
                if (rows[index].Volume > rows[poc].Volume)
                {
                    poc = index;
                }
            }
        }

        var target = total * (decimal)Math.Clamp(share, 0, 1);
        int high = poc, low = poc;
        var covered = rows[poc].Volume;

        while (covered < target && (low > 0 || high < rows.Count - 1))
        {
            // The −1 marks an exhausted edge, so the other side is always taken; on equal volume
            // the band grows upward.
            var upper = high < rows.Count - 1 ? rows[high + 1].Volume : -1m;
            var lower = low > 0 ? rows[low - 1].Volume : -1m;

            if (upper >= lower)
            {
                covered += rows[++high].Volume;
            }
            else
            {
                covered += rows[--low].Volume;
            }
        }

        return (low, high);
    }

    /// <summary>
    /// Tick indexes are copied unchanged, and tickSize only labels the result, so the levels line
    /// up only when the input bars share that size.
    /// </summary>
    public static FootprintBarDto Combine(IEnumerable<FootprintBarDto> bars, double tickSize)
    {
        var result = new FootprintBarDto { TickSize = tickSize };

        foreach (var bar in bars)
        {
            foreach (var level in bar.Levels.Values)
            {
                if (!result.Levels.TryGetValue(level.TickIndex, out var destination))
                {
                    destination = new FootprintLevelDto { TickIndex = level.TickIndex };
                    result.Levels[level.TickIndex] = destination;
                }

                destination.BidVolume += level.BidVolume;
                destination.AskVolume += level.AskVolume;
            }

            result.BidVolume += bar.BidVolume;
            result.AskVolume += bar.AskVolume;
        }

        return result;
    }

    /// <summary>
    /// Examples: 1,234,567 gives "1.2M", 12,345 gives "12.3K" and 12.5 gives "12.5". The sign is
    /// added separately, so negatives format like their absolute values.
    /// </summary>
    public static string FormatVolume(decimal volume)
    {
        var culture = System.Globalization.CultureInfo.InvariantCulture;
        var absolute = Math.Abs(volume);
        var sign = volume < 0 ? "-" : "";

        if (absolute >= 1_000_000m)
        {
            return sign + (absolute / 1_000_000m).ToString(absolute >= 10_000_000m ? "0" : "0.#", culture) + "M";
        }

        if (absolute >= 10_000m)
        {
            return sign + (absolute / 1_000m).ToString(absolute >= 100_000m ? "0" : "0.#", culture) + "K";
        }

        return sign + absolute.ToString(absolute >= 100m ? "0" : "0.##", culture);
    }

    private static long FloorDiv(long value, int divisor)
    {
        // Negative values round toward negative infinity: −1 / 5 gives −((1 + 4) / 5) = −1.
        // GetRows always passes a divisor of at least 1.
        return value < 0 ? -((-value + divisor - 1) / divisor) : value / divisor;
    }
}
