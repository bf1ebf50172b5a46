using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.PropRules;

/// <summary>
/// The account's prop-firm rules, resolved: the fractions feed the floors and the
/// limits feed the budget.
/// </summary>
public class PropRulesDto
{
    /// <summary>Daily loss as a fraction of the day-start equity.</summary>
    public decimal DailyLossFraction { get; set; }

    /// <summary>Maximum loss as a fraction of its base.</summary>
    public decimal MaxLossFraction { get; set; }

    /// <summary>What the max-loss fraction measures against.</summary>
    public PropMaxLossMode MaxLossMode { get; set; }

    /// <summary>
    /// The eval goal as a fraction of the initial balance. Null when the programme sets no profit goal.
    /// </summary>
    public decimal? ProfitTargetFraction { get; set; }

    /// <summary>Days that must be traded.</summary>
    public int MinTradingDays { get; set; }

    /// <summary>How the best-day rule measures each day.</summary>
    public PropBestDayMode BestDayMode { get; set; }

    /// <summary>Largest share of the total the best day may hold; see <see cref="PropProgressDto.BestDayShare"/>.</summary>
    public decimal BestDayRatio { get; set; }

    /// <summary>True when trading around restricted news events is not allowed.</summary>
    public bool IsNewsRestricted { get; set; }

    /// <summary>True when holding through a session break is not allowed.</summary>
    public bool IsBreakRestricted { get; set; }

    /// <summary>Gateway-wide API calls per rolling window.</summary>
    public int RequestLimit { get; set; }

    /// <summary>Warn level for the request count.</summary>
    public int RequestWarnAt { get; set; }

    /// <summary>Request ceiling; requests are refused past this.</summary>
    public int RequestBlockAt { get; set; }

    /// <summary>Concurrent-position ceiling.</summary>
    public int MaxOpen { get; set; }

    /// <summary>Warn level for <see cref="PropBudgetDto.OpenCount"/>.</summary>
    public int OpenWarnAt { get; set; }

    /// <summary>Position-opening ceiling per trading day.</summary>
    public int MaxPositionsPerDay { get; set; }

    /// <summary>Aggregate capital ceiling across all positions.</summary>
    public decimal MaxAggregateCapital { get; set; }

    /// <summary>Idle days before the account risks suspension.</summary>
    public int InactivityDays { get; set; }

    /// <summary>The firm's display name.</summary>
    public string FirmName { get; set; } = string.Empty;

    /// <summary>Time zone in which "today" rolls over.</summary>
    public string DayZoneId { get; set; } = string.Empty;
}
