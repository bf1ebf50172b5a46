using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Dtos.PropRules;

/// <summary>
/// One tracked prop account: which account and firm, what the rules are sized against, and the
/// soft controls the user may tune.
/// </summary>
public class PropAccountConfigDto
{
    /// <summary>
    /// Master switch for the whole feature. When off, every prop code path is dormant regardless of
    /// which account is selected, so no check blocks.
    /// </summary>
    public bool Enabled { get; set; }

    /// <summary>The prop firm account, or blank when none is selected.</summary>
    public string Account { get; set; } = string.Empty;

    /// <summary>The prop firm.</summary>
    public PropFirm Firm { get; set; }

    /// <summary>The firm's programme the account belongs to.</summary>
    public PropProgramme Programme { get; set; }

    /// <summary>How the drawdown is measured (end of day or intraday).</summary>
    public PropAccountType AccountType { get; set; }

    /// <summary>The size the tier is named for; not the balance.</summary>
    public decimal InitialCapital { get; set; }

    /// <summary>Loss assumed for an order that carries no stop; null when not set.</summary>
    public decimal? AssumedLossWithoutStop { get; set; }

    /// <summary>Highest balance known for the account; null when not known.</summary>
    public decimal? HighestKnownBalance { get; set; }

    /// <summary>When the account was purchased.</summary>
    public DateOnly? PurchaseDate { get; set; }

    /// <summary>When the current phase started.</summary>
    public DateOnly? PhaseStart { get; set; }

    /// <summary>Currency the ledger minimums are expressed in.</summary>
    public string Currency { get; set; } = "USD";

    /// <summary>Held this fraction above the hard floor, as a cushion against slippage and commission.</summary>
    public decimal SafetyMarginFraction { get; set; } = 0.0025m;

    /// <summary>Percentages at which each blocking check warns.</summary>
    public IReadOnlyList<int> WarnLevels { get; set; } = PropRuleConstants.DefaultWarnLevels;

    /// <summary>Seconds without an update before the figures count as stale.</summary>
    public int StaleSeconds { get; set; } = 60;

    /// <summary>Commission charged per lot.</summary>
    public decimal CommissionPerLot { get; set; } = 2.5m;

    /// <summary>Slippage allowance as a fraction.</summary>
    public decimal SlippageFraction { get; set; } = 0.10m;
}
