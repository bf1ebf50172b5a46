namespace CYRINO.Contracts.Constants;

public static class CalendarStatsConstants
{
    /// <summary>How long before a release the intraday span starts.</summary>
    public static readonly TimeSpan Lead = TimeSpan.FromMinutes(15);
    public static readonly TimeSpan ShortWindow = TimeSpan.FromMinutes(15);
    public static readonly TimeSpan LongWindow = TimeSpan.FromMinutes(30);
    public static readonly TimeSpan LiveRefreshInterval = TimeSpan.FromMinutes(1);

    /// <summary>New York time after which a day's stats no longer change.</summary>
    public static readonly TimeOnly DayFinalAt = new(17, 0);

    // Used while the real sessions are not loaded: the extended and the regular US session.
    public static readonly TimeOnly FallbackSessionStart = new(4, 0);
    public static readonly TimeSpan FallbackSessionLength = TimeSpan.FromHours(16);
    public static readonly TimeOnly FallbackRegularSessionStart = new(9, 30);
    public static readonly TimeSpan FallbackRegularSessionLength = TimeSpan.FromHours(6.5);

    public static readonly TimeSpan BackfillPause = TimeSpan.FromSeconds(2);
    public static readonly TimeSpan BackfillRescanInterval = TimeSpan.FromMinutes(30);
    public static readonly TimeSpan BackfillIdleGap = TimeSpan.FromSeconds(10);
    public static readonly TimeSpan BackfillWaitNoticeDelay = TimeSpan.FromSeconds(30);
    public static readonly TimeSpan BackfillPollInterval = TimeSpan.FromSeconds(1);
}
