using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Helpers;

public static class EconomicChartHelpers
{
    /// <summary>
    /// Slot count on each side of the release; timeframes not listed take 32.
    /// </summary>
    public static int GetHalfWindowSlots(ChartTimeframe timeframe) =>
        timeframe switch
        {
            ChartTimeframe.OneMinute => 60,
            ChartTimeframe.FiveMinutes => 36,
            ChartTimeframe.FifteenMinutes => 32,
            _ => 32,
        };

    /// <summary>The page ends a fixed time past the release, or now while that time is still to come.</summary>
    public static DateTimeOffset GetPageEnd(DateTimeOffset release, DateTimeOffset now) =>
        release + EconomicChartConstants.PageEndAfterRelease < now
            ? release + EconomicChartConstants.PageEndAfterRelease
            : now;
}
