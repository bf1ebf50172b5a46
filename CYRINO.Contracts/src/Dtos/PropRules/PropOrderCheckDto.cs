namespace CYRINO.Contracts.Dtos.PropRules;

/// <summary>
/// One order and the account state the guard checks it against.
/// </summary>
public class PropOrderCheckDto
{
    /// <summary>The pending order's contract symbol.</summary>
    public string Symbol { get; set; } = string.Empty;

    /// <summary>The guard's evaluation instant, injected rather than taken from the wall clock.</summary>
    public DateTimeOffset Now { get; set; }

    /// <summary>Account equity the figures work off; null when the feed has not reported.</summary>
    public decimal? Equity { get; set; }

    /// <summary>When the equity figure was reported; null while the feed is silent.</summary>
    public DateTimeOffset? EquityAt { get; set; }

    /// <summary>Figures arriving on a live clock.</summary>
    public bool IsLive { get; set; }

    /// <summary>Open positions on the account.</summary>
    public bool HasOpenPositions { get; set; }

    /// <summary>Floors sized off the same equity.</summary>
    public PropFloorsDto? Floors { get; set; }

    /// <summary>The leg the pending order would add.</summary>
    public PropRiskLegDto? NewLeg { get; set; }

    /// <summary>Legs already on the account.</summary>
    public IReadOnlyList<PropRiskLegDto> Legs { get; set; } = [];

    /// <summary>Whether the order opens a new position.</summary>
    public bool IsNewPosition { get; set; }

    /// <summary>Direction of the pending order.</summary>
    public bool IsBuy { get; set; }

    /// <summary>Whether the pending order is a market order.</summary>
    public bool IsMarket { get; set; }

    /// <summary>True once the order carries a protective stop.</summary>
    public bool HasProtection { get; set; }

    /// <summary>Currency the account is denominated in.</summary>
    public string Currency { get; set; } = string.Empty;

    /// <summary>Events near enough to fall in the account's no-trade window.</summary>
    public IReadOnlyList<PropRestrictedEventDto> Events { get; set; } = [];

    /// <summary>The next break in which new entries are refused.</summary>
    public PropBreakDto? NextBreak { get; set; }

    /// <summary>False until the trading schedule has been read.</summary>
    public bool IsScheduleKnown { get; set; }

    /// <summary>Request and open-position counters against their ceilings.</summary>
    public PropBudgetDto Budget { get; set; } = new();

    /// <summary>Position currencies involved in the check.</summary>
    public IReadOnlySet<string> Currencies { get; set; } = new HashSet<string>();

    /// <summary>The account configuration.</summary>
    public PropAccountConfigDto Config { get; set; } = new();

    /// <summary>The rules the order is measured against.</summary>
    public PropRulesDto Rules { get; set; } = new();

    /// <summary>Aggregate capital across the other positions.</summary>
    public decimal AggregateCapital { get; set; }

    /// <summary>Exposure outside this order that counts toward the same cap.</summary>
    public IReadOnlyList<PropExposureDto> OtherExposure { get; set; } = [];

    /// <summary>Zone the trading day is drawn in.</summary>
    public TimeZoneInfo Zone { get; set; } = TimeZoneInfo.Utc;
}
