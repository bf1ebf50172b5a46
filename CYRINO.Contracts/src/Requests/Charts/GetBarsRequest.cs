using CYRINO.Contracts.Dtos.Contracts;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Requests.Charts;

/// <summary>
/// TimeZone defaults to UTC and applies to intraday timestamps. Regular hours are on by default.
/// </summary>
public class GetBarsRequest
{
    public ContractDto Contract { get; set; } = new();

    public ChartTimeframe Timeframe { get; set; }

    public ChartPeriod Period { get; set; }

    /// <summary>The chart's display time zone, used to build timestamps for intraday bars.</summary>
    public TimeZoneInfo TimeZone { get; set; } = TimeZoneInfo.Utc;

    public bool UseRegularTradingHours { get; set; } = true;
}
