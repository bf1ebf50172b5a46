using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Constants;

public static class NasdaqConstants
{
    /// <summary>Calendars that never list a Saturday or Sunday, so weekend days are not asked.</summary>
    public static readonly IReadOnlySet<NasdaqCalendar> WeekdayOnlyCalendars =
        new HashSet<NasdaqCalendar> { NasdaqCalendar.Earnings, NasdaqCalendar.Dividends, NasdaqCalendar.Eps };

    /// <summary>How long after a US clock change a fetched economic day may still carry the old offset.</summary>
    public static readonly TimeSpan EconomicStaleCopyWindow = TimeSpan.FromDays(2);
}
