namespace CYRINO.Contracts.Constants;

public static class EarningsResultConstants
{
    // The daily polling window in New York time: from pre-market reports to after-close ones.
    public static readonly TimeOnly PollStart = new(6, 0);
    public static readonly TimeOnly PollEnd = new(20, 0);
    public static readonly TimeSpan MinPollInterval = TimeSpan.FromSeconds(15);

    /// <summary>The busy report windows (New York time, start inclusive, end exclusive).</summary>
    public static readonly IReadOnlyList<(TimeOnly, TimeOnly)> SecFastWindows =
    [
        (new TimeOnly(6, 45), new TimeOnly(9, 30)),
        (new TimeOnly(16, 0), new TimeOnly(17, 30))
    ];

    public static readonly TimeSpan SecFastInterval = TimeSpan.FromSeconds(30);
    public static readonly TimeSpan SecInterval = TimeSpan.FromMinutes(2);
    public static readonly TimeSpan NasdaqInterval = TimeSpan.FromMinutes(5);
    public static readonly TimeSpan YahooInterval = TimeSpan.FromMinutes(5);
    public static readonly TimeSpan PastDayTtl = TimeSpan.FromHours(6);
    public static readonly TimeSpan ActualHighlightDuration = TimeSpan.FromMinutes(10);
}
