/*
 * Converts a duration of a value and a unit into a start time before a given end, and into a short
 * cache-key fragment.
 */
using CYRINO.Contracts.Dtos.Charts;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Helpers;

public static class HistoryDurationHelpers
{
    public static TimeSpan GetSpan(HistoryDurationDto duration, DateTimeOffset end)
    {
        // Months and years use calendar arithmetic, so the span depends on end. The same "1 month"
        // can cover a different number of days.
        return end - GetStart(duration, end);
    }

    public static DateTimeOffset GetStart(this HistoryDurationDto duration, DateTimeOffset end)
    {
        return duration.Unit switch
        {
            HistoryDurationUnit.Seconds => end.AddSeconds(-duration.Value),
            HistoryDurationUnit.Days => end.AddDays(-duration.Value),
            HistoryDurationUnit.Weeks => end.AddDays(-7d * duration.Value),
            HistoryDurationUnit.Months => end.AddMonths(-duration.Value),
            HistoryDurationUnit.Years => end.AddYears(-duration.Value),
            _ => throw new ArgumentOutOfRangeException(nameof(duration), duration.Unit, null)
        };
    }

    public static string GetCacheKeyPart(this HistoryDurationDto duration)
    {
        // Produces the value followed by a unit letter, for example 30 days gives "30D". Unknown
        // units throw.
        return $"{duration.Value}{GetUnitLetter(duration.Unit)}";
    }

    private static char GetUnitLetter(HistoryDurationUnit unit)
    {
        return unit switch
        {
            HistoryDurationUnit.Seconds => 'S',
            HistoryDurationUnit.Days => 'D',
            HistoryDurationUnit.Weeks => 'W',
            HistoryDurationUnit.Months => 'M',
            HistoryDurationUnit.Years => 'Y',
            _ => throw new ArgumentOutOfRangeException(nameof(unit), unit, null)
        };
    }
}
