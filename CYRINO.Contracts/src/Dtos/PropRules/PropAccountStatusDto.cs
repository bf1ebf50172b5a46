using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.PropRules;

/// <summary>
/// One account's prop-rule standing, as a read-only snapshot.
/// </summary>
public class PropAccountStatusDto
{
    /// <summary>The user's settings, preset applied.</summary>
    public PropAccountConfigDto Config { get; set; } = new();

    /// <summary>The resolved rules.</summary>
    public PropRulesDto Rules { get; set; } = new();

    /// <summary>The account's trading day being tracked.</summary>
    public DateOnly Today { get; set; }

    /// <summary>Where today's loss count starts; null when it is unknown.</summary>
    public decimal? Balance { get; set; }

    /// <summary>Equity the floors currently measure against.</summary>
    public decimal? Equity { get; set; }

    /// <summary>When the figures were reported; null while the feed is silent.</summary>
    public DateTimeOffset? UpdatedAt { get; set; }

    /// <summary>Figures arriving on a live clock.</summary>
    public bool IsLive { get; set; }

    /// <summary>An update has been missed, so equity trails the actual market.</summary>
    public bool IsStale { get; set; }

    /// <summary>Currency the ledger minimums are expressed in.</summary>
    public string Currency { get; set; } = string.Empty;

    /// <summary>
    /// The floors shown against equity. Null until both the balance and a rule set are available.
    /// </summary>
    public PropFloorsDto? Floors { get; set; }

    /// <summary>
    /// Where the day start was drawn from; null when it is unknown.
    /// </summary>
    public PropDayStartSource? DayStartSource { get; set; }

    /// <summary>API calls and positions against the ceilings.</summary>
    public PropBudgetDto Budget { get; set; } = new();

    /// <summary>Progress toward passing.</summary>
    public PropProgressDto Progress { get; set; } = new();

    /// <summary>Calendar events inside the no-trade window.</summary>
    public IReadOnlyList<PropRestrictedEventDto> UpcomingEvents { get; set; } = [];

    /// <summary>Conditions worth showing that block nothing.</summary>
    public IReadOnlyList<string> Warnings { get; set; } = [];
}
