using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Requests.PropRules;

/// <summary>
/// Prop-firm rule settings for one account. With the default margin of 0.0025, a 2,000 limit keeps
/// 5 back as headroom.
/// </summary>
public class SavePropAccountConfigRequest
{
    public bool Enabled { get; set; }

    public PropFirm Firm { get; set; }

    public PropProgramme Programme { get; set; }

    public string Account { get; set; } = string.Empty;

    public PropAccountType AccountType { get; set; }

    public decimal InitialCapital { get; set; }

    /// <summary>
    /// Defaults to USD when no currency is sent.
    /// </summary>
    public string Currency { get; set; } = "USD";

    /// <summary>The safety-margin share of a limit kept back as headroom, in <c>(0, 1)</c>.</summary>
    public decimal SafetyMarginFraction { get; set; } = 0.0025m;

    /// <summary>The limit-usage percentages that trigger a warning.</summary>
    public IReadOnlyList<int> WarnLevels { get; set; }
        = CYRINO.Contracts.Constants.PropRuleConstants.DefaultWarnLevels;

    /// <summary>How long real-time data may lag before the evaluation is marked stale.</summary>
    public int StaleSeconds { get; set; } = 60;

    public decimal CommissionPerLot { get; set; } = 2.5m;

    public decimal SlippageFraction { get; set; } = 0.1m;

    /// <summary>
    /// Nullable, so the assumed loss without a stop may be left unset.
    /// </summary>
    public decimal? AssumedLossWithoutStop { get; set; }

    public decimal? HighestKnownBalance { get; set; }

    public DateOnly? PurchaseDate { get; set; }

    public DateOnly? PhaseStart { get; set; }
}
