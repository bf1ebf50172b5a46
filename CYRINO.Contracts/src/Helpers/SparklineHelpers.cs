using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Dtos.MarketData;

namespace CYRINO.Contracts.Helpers;

/// <summary>
/// The small price lines: the current session of a chart's loaded bars with the previous
/// session's close, kept live by the quote.
/// </summary>
public static class SparklineHelpers
{
    /// <summary>
    /// Null for no bars; otherwise the line starts at the last bar's session.
    /// </summary>
    public static SparklineDto? FromBars(IReadOnlyList<BarDto> bars, TimeSpan barLength)
    {
        if (bars.Count == 0)
            return null;
        int sessionStart = GetSessionStart(bars, bars.Count - 1);
        int sessionBars = bars.Count - sessionStart;
        // The previous session's bar count, or 0 when the loaded bars hold one session only.
        int previousBars = sessionStart > 0 ? sessionStart - GetSessionStart(bars, sessionStart - 1) : 0;
        return new SparklineDto
        {
            Open = bars[sessionStart].Open,
            Closes = [.. bars.Skip(sessionStart).Select(x => x.Close)],
            LastBarTime = bars[^1].Time,
            BarLength = barLength,
            PreviousClose = sessionStart > 0 ? bars[sessionStart - 1].Close : null,
            // A partial current session inherits the previous session's slots, so the
            // line keeps its full width until the current one outgrows it.
            Slots = Math.Max(sessionBars, previousBars),
        };
    }

    /// <summary>
    /// Where the session ending at the given bar starts: back from it while the gap to the
    /// bar before stays within SessionGap and the span stays below MaxSessionSpan.
    /// </summary>
    private static int GetSessionStart(IReadOnlyList<BarDto> bars, int last)
    {
        // Returns last itself when the bar before it is past the gap, so a session can be a single
        // bar.
        int index = last;
        while (index > 0
            && bars[index].Time - bars[index - 1].Time <= SparklineConstants.SessionGap
            && bars[last].Time - bars[index - 1].Time < SparklineConstants.MaxSessionSpan)
            index--;
        return index;
    }

    /// <summary>
    /// The live price into the line: it replaces the last close while the last bar is still
    /// forming, otherwise it starts the next bar. A moment before the last bar, an unchanged
    /// price, or a moment more than a bar late leaves the line as it is.
    /// </summary>
    public static SparklineDto MergePrice(SparklineDto line, double price, DateTimeOffset now)
    {
        // An empty line, zero bar length, or a moment before the last bar leaves the line
        // unchanged.
        if (line.Closes.Count == 0 || line.BarLength <= TimeSpan.Zero || now < line.LastBarTime)
            return line;
        // Still inside the last bar: the price replaces its close, and an equal price returns the
        // same instance.
        if (now < line.LastBarTime + line.BarLength)
            return line.Closes[^1].Equals(price)
                ? line
                : Copy(line, [.. line.Closes.Take(line.Closes.Count - 1), price], line.LastBarTime);
        // Two or more bar lengths late the line is left as it is; the loaded bars must be
        // refreshed instead.
        if (now >= line.LastBarTime + line.BarLength * 2)
            return line;
        // Exactly one new bar is started, timed one bar length after the last.
        List<double> closes = new(line.Closes.Count + 1);
        closes.AddRange(line.Closes);
        closes.Add(price);
        return Copy(line, closes, line.LastBarTime + line.BarLength);
    }

    private static SparklineDto Copy(SparklineDto line, List<double> closes, DateTimeOffset last)
        => new SparklineDto
        {
            Open = line.Open,
            Closes = closes,
            LastBarTime = last,
            BarLength = line.BarLength,
            PreviousClose = line.PreviousClose,
            Slots = Math.Max(line.Slots, closes.Count),
        };

    /// <summary>
    /// The live price: the last trade, otherwise for forex the mid of bid and ask.
    /// Null when none exists.
    /// </summary>
    public static double? GetLivePrice(QuoteDto quote, string? securityType)
        => quote.Last
            ?? (securityType == "CASH" && quote.Bid is { } bid && quote.Ask is { } ask
                ? (bid + ask) / 2
                : null);

    /// <summary>The line's move against the previous close, or the open without one; an empty line counts as up.</summary>
    public static bool IsUp(SparklineDto line)
        => line.Closes.Count == 0 || line.Closes[^1] >= (line.PreviousClose ?? line.Open);

    /// <summary>
    /// The line's points and the previous close's height on a canvas of the given size: the
    /// open at the left, then each close one slot further, the slots being the larger of
    /// Slots and the close count. The previous close only when it lies within the line's range.
    /// </summary>
    public static (IReadOnlyList<(double X, double Y)> Points, double? PreviousY) Project(SparklineDto line, double width, double height)
    {
        if (line.Closes.Count == 0 || width <= 0 || height <= 0)
            return ([], null);
        double low = Math.Min(line.Open, line.Closes.Min());
        double high = Math.Max(line.Open, line.Closes.Max());
        // A flat line has zero range and is drawn at mid height.
        double range = high - low;
        double Y(double price) => range > 0 ? (high - price) / range * height : height / 2;

        // Slots keeps the step fixed while a partial session fills in; e.g. width 100 with 50
        // slots gives 2 per close.
        double step = width / Math.Max(line.Slots, line.Closes.Count);
        List<(double X, double Y)> points = new(line.Closes.Count + 1) { (0, Y(line.Open)) };
        for (int index = 0; index < line.Closes.Count; index++)
            points.Add(((index + 1) * step, Y(line.Closes[index])));
        // A previous close outside low to high would fall off the canvas, so none is drawn then.
        double? previousY = line.PreviousClose is { } previous && previous >= low && previous <= high ? Y(previous) : null;
        return (points, previousY);
    }
}
