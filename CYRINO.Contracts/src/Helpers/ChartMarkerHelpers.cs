/*
 * Places chart markers by mapping a timestamp to a fractional bar index, and builds a window of
 * slot times centred on that index. Both public methods call GetFirstEndingAfter, a binary search
 * that needs bars sorted by ascending Time. Slots past the last loaded bar are extrapolated in
 * steps of barLength.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYRINO.Contracts.Dtos.Charts;

namespace CYRINO.Contracts.Helpers;

public static class ChartMarkerHelpers
{
    public static double GetPosition(
        IReadOnlyList<BarDto> bars,
        DateTimeOffset time,
        TimeSpan barLength)
    {
        if (bars.Count == 0)
            return 0;

        var first = GetFirstEndingAfter(bars, time, barLength);
        if (first == bars.Count)
            return bars.Count - 1 + Math.Floor((time - bars[bars.Count - 1].Time) / barLength);

        // A time inside a bar maps to that bar's index; a time in a gap before a bar maps to the
        // half step before it.
        return bars[first].Time <= time ? first : first - 0.5;
    }

    public static ChartCenteredWindowDto? GetCenteredWindow(
        IReadOnlyList<BarDto> bars,
        DateTimeOffset time,
        TimeSpan barLength,
        int halfSlots)
    {
        if (bars.Count == 0)
            return null;

        var first = GetFirstEndingAfter(bars, time, barLength);
        // A centre beyond the data is clamped between Count and Count-1+halfSlots.
        var center = first == bars.Count
            ? (int)Math.Clamp(
                GetPosition(bars, time, barLength),
                bars.Count,
                bars.Count - 1 + halfSlots)
            : first;
        var start = Math.Clamp(center - halfSlots, 0, bars.Count - 1);
        var end = center + halfSlots + 1;
        // Bars after the window end are dropped, and slots past the kept bars are extrapolated:
        // with 5 bars kept, slot 6 is the last bar's time plus 2 bar lengths.
        var hydrated = bars.Take(Math.Min(bars.Count, end)).ToList();
        var slots = new List<DateTimeOffset>(end - start);

        for (var i = start; i < end; i++)
        {
            slots.Add(i < hydrated.Count
                ? hydrated[i].Time
                : hydrated[hydrated.Count - 1].Time + barLength * (i - hydrated.Count + 1));
        }

        return new ChartCenteredWindowDto
        {
            Bars = hydrated,
            Window = new ChartWindowDto
            {
                Start = hydrated[start].Time,
                End = slots[slots.Count - 1] + barLength,
                SlotTimes = slots
            },
            CenterIndex = center
        };
    }

    static int GetFirstEndingAfter(
        IReadOnlyList<BarDto> bars,
        DateTimeOffset time,
        TimeSpan barLength)
    {
        var start = 0;
        var end = bars.Count;

        while (start < end)
        {
            var mid = start + (end - start) / 2;
            // The search finds the first bar whose end, Time plus barLength, is after time, or
            // Count when none is.
            if (bars[mid].Time + barLength <= time)
                start = mid + 1;
            else
                end = mid;
        }

        return start;
    }
}
