using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Entities;

/// <summary>
/// The persisted state of a tracked prop account: the balance high-water, the day-start anchors
/// and their sources, the deal and exposure records and the per-day request, opened and
/// trading-day series.
/// </summary>
public class PropAccountStateEntity
{
    /// <summary>
    /// MaxBalance and LastBalance stay null until a first balance arrives.
    /// </summary>
    public decimal? MaxBalance { get; set; }
    public decimal? LastBalance { get; set; }
    public DateTimeOffset? LastBalanceAt { get; set; }
    public DateTimeOffset? LowSince { get; set; }
    /// <summary>
    /// DayStarts and DayStartSources are both keyed by date; each day-start value sits with its
    /// source under the same key.
    /// </summary>
    public Dictionary<DateOnly, decimal> DayStarts { get; set; } = [];
    public Dictionary<DateOnly, PropDayStartSource> DayStartSources { get; set; } = [];
    public List<PropDealEntity> Deals { get; set; } = [];
    public List<PropExposureEntity> Exposure { get; set; } = [];
    /// <summary>
    /// Per-day counts keyed by date; a date not present counts as none.
    /// </summary>
    public Dictionary<DateOnly, int> Requests { get; set; } = [];
    public Dictionary<DateOnly, int> Opened { get; set; } = [];
    public List<DateOnly> TradingDays { get; set; } = [];
}
