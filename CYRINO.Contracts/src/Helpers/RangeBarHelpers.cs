/*
 * Converts time-based OHLC bars into range bars that each span a fixed price height. Every source
 * bar is replayed as an assumed price path, and the current range bar is carried across source
 * bars. Volume is shared out over the range bars each source bar touched. Bars that produce
 * nothing pass their volume on to the next bar that does.
 */
using System;
using System.Collections.Generic;
using CYRINO.Contracts.Dtos.Charts;

namespace CYRINO.Contracts.Helpers;

/// <summary>Range bars built from an OHLC series.</summary>
public static class RangeBarHelpers
{
    /// <summary>Walks each bar's intrabar path, forms range bars of the given height and splits the bar volume across the range bars it produced.</summary>
    public static IReadOnlyList<BarDto> Build(IReadOnlyList<BarDto> bars, double range)
    {
        List<BarDto> result = [];
        // An empty series or a non-positive, NaN or infinite height yields an empty list.
        if (bars.Count == 0 || !(range > 0) || double.IsNaN(range) || double.IsInfinity(range))
            return result;

        // A tolerance relative to the height absorbs floating-point noise when prices are compared
        // with levels and targets.
        double epsilon = range * 1e-9;
        DateTimeOffset? last = null;
        BarDto? current = null;
        double level = bars[0].Open;
        // This holds volume from source bars that neither opened nor extended a range bar, until
        // one does.
        decimal volume = 0;

        foreach (BarDto bar in bars)
        {
            // An unfinished range bar belongs to this source bar too, so it counts among the bars
            // that share this bar's volume.
            int before = current is null ? result.Count : result.Count - 1;
            // Up bars are assumed to visit the low before the high, and down bars the high before
            // the low.
            ReadOnlySpan<double> path = bar.Close >= bar.Open ? [bar.Open, bar.Low, bar.High, bar.Close] : [bar.Open, bar.High, bar.Low, bar.Close];
            foreach (double price in path)
                while (Math.Abs(price - level) > epsilon && result.Count <= 20000)
                {
                    if (current is null)
                    {
                        current = Open(bar, level, ref last);
                        result.Add(current);
                    }

                    bool up = price > level;
                    // Take a height of 1 and a bar low of 10, with price at 11.5. The target is
                    // 11, so the bar settles at 11 and completes. A new bar then opens at 11, and
                    // 11.5 settles there without reaching 12.
                    double target = up ? current.Low + range : current.High - range;
                    double settle = (up ? price < target - epsilon : price > target + epsilon) ? price : target;
                    current.High = Math.Max(current.High, settle);
                    current.Low = Math.Min(current.Low, settle);
                    current.Close = settle;
                    level = settle;
                    // Settle is assigned target exactly when the target is reached, so exact
                    // equality detects completion.
                    if (settle == target)
                        current = null;
                }

            int added = result.Count - before;
            if (added == 0)
                volume += bar.Volume;
            else
            {
                // The carried volume is split together with this bar's own volume.
                for (int i = 0; i < added; i++)
                    result[before + i].Volume += ChartBarStyleHelpers.SplitVolume(bar.Volume + volume, added, i);

                volume = 0;
            }
        }

        return ChartBarStyleHelpers.KeepLatest(result);
    }

    /// <summary>
    /// Each new bar opens flat at the current level and gets its time from NextTime, which also
    /// updates last.
    /// </summary>
    private static BarDto Open(BarDto bar, double price, ref DateTimeOffset? last)
        => new() { Time = ChartBarStyleHelpers.NextTime(bar.Time, ref last), Open = price, High = price, Low = price, Close = price };
}
