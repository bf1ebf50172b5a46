using System;
using System.Collections.Generic;
using System.Linq;
using CYRINO.Contracts.Dtos.Charts;

namespace CYRINO.Contracts.Helpers;

/// <summary>
/// One brick per new Close extreme — a line break chart. The window's first close opens
/// the first brick; each bar after that either extends the line in the same colour or,
/// past the extreme of the last bricks, opens a brick the other way. Only the last bricks
/// count, so how many are counted back is a parameter rather than the whole window.
/// </summary>
public static class LineBreakHelpers
{
    public static IReadOnlyList<BarDto> Build(IReadOnlyList<BarDto> bars, int count)
    {
        var output = new List<BarDto>();

        if (bars.Count == 0)
            return output;

        // A count of zero or less is raised to 1, so the reversal test always has at least the
        // last brick to look at.
        count = Math.Max(1, count);

        // The first bar is compared with itself, so it never makes a brick. The first brick forms
        // at the first close that differs from it.
        var previous = bars[0].Close;
        var volume = 0m;
        DateTimeOffset? time = null;

        foreach (var bar in bars)
        {
            // Volume keeps adding up across bars that make no brick and is all booked on the next
            // brick that forms, then reset.
            volume += bar.Volume;
            var close = bar.Close;

            double? anchor = null;

            if (output.Count == 0)
            {
                // The window's first close opens the line: any difference from here is a
                // brick, and later bars compare against it like any other edge.
                if (close != previous)
                    anchor = previous;
            }
            else
            {
                // Continue: a close past the last brick's close extends the line by one
                // brick, nothing more.
                var last = output[^1];
                // A brick's open is never equal to its close, so up or down is always defined.
                var up = last.Close > last.Open;
                // Skip is deferred, so the bricks are read at the Min or Max call, after the last
                // brick was taken.
                var recent = output.Skip(Math.Max(0, output.Count - count));

                if (up ? close > last.Close : close < last.Close)
                {
                    anchor = last.Close;
                }
                // Reverse: a close beyond the lowest low (or highest high) of the last
                // bricks opens a brick the other way, from the last brick's open.
                else if (up ? close < recent.Min(x => x.Low) : close > recent.Max(x => x.High))
                {
                    // A reversal brick opens at the last brick's open, not its close, so no price
                    // gap is left between the two bricks.
                    anchor = last.Open;
                }
            }

            if (anchor is not { } opened)
                continue;

            output.Add(new BarDto
            {
                Time = ChartBarStyleHelpers.NextTime(bar.Time, ref time),
                Open = opened,
                High = Math.Max(opened, close),
                Low = Math.Min(opened, close),
                Close = close,
                Volume = volume
            });

            volume = 0;
        }

        return ChartBarStyleHelpers.KeepLatest(output);
    }
}
