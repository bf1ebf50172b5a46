namespace CYRINO.Contracts.Dtos.PropRules;

/// <summary>
/// Progress toward passing, kept apart from <see cref="PropFloorsDto"/>.
/// </summary>
public class PropProgressDto
{
    /// <summary>The dollar goal. Null when the programme sets no goal.</summary>
    public decimal? ProfitTarget { get; set; }

    /// <summary>Gain since the initial balance.</summary>
    public decimal Profit { get; set; }

    /// <summary>True once profit has reached <see cref="ProfitTarget"/>.</summary>
    public bool IsTargetMet { get; set; }

    /// <summary>Days traded.</summary>
    public int TradingDays { get; set; }

    /// <summary>Days required.</summary>
    public int MinTradingDays { get; set; }

    /// <summary>Profit of the best single trading day, or null until one has closed.</summary>
    public decimal? BestDay { get; set; }

    /// <summary>Total profit the best-day share is measured against.</summary>
    public decimal? BestDayTotal { get; set; }

    /// <summary>Best day's share of the total. Null before any day has closed.</summary>
    public decimal? BestDayShare { get; set; }

    /// <summary>The share that passes, from <see cref="PropRulesDto.BestDayRatio"/>.</summary>
    public decimal BestDayRatio { get; set; }

    /// <summary>The total the best day must be measured against for the best-day rule to pass. Null before any day has closed.</summary>
    public decimal? BestDayRequiredTotal { get; set; }

    /// <summary>True while best-day share is at or below <see cref="BestDayRatio"/>.</summary>
    public bool IsBestDayMet { get; set; }

    /// <summary>The account's last trading day. Null until one has been recorded.</summary>
    public DateOnly? LastTradeDay { get; set; }
}
