using CYRINO.Contracts.Dtos.Charts;

namespace CYRINO.Contracts.Requests.Calendar;

/// <summary>
/// The lookback defaults to 365 days. TradingHours has no default.
/// </summary>
public class GetEconomicHistoryRequest
{
    public string Country { get; set; } = string.Empty;

    public string Name { get; set; } = string.Empty;

    public TradingScheduleDto TradingHours { get; set; }

    /// <summary>How far back the history reaches, in days.</summary>
    public int LookbackDays { get; set; } = 365;
}
