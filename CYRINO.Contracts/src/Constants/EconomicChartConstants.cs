using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Constants;

public static class EconomicChartConstants
{
    public static readonly TimeSpan PageEndAfterRelease = TimeSpan.FromHours(8);

    public static readonly IReadOnlyList<ChartTimeframe> Timeframes =
        [ChartTimeframe.OneMinute, ChartTimeframe.FiveMinutes, ChartTimeframe.FifteenMinutes];

    /// <summary>The New York time of day date-only releases are pinned to.</summary>
    public static readonly TimeSpan AllDayAnchor = new(12, 0, 0);
}
