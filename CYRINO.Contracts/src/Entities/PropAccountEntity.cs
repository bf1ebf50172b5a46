using CYRINO.Contracts.Constants;
using CYRINO.Contracts.Enums;

namespace CYRINO.Contracts.Entities;

/// <summary>
/// One tracked proprietary-firm account. The <see cref="Account"/> id identifies the broker
/// account, so set-up (firm, rules, margin) and persisted state belong to a single account row.
/// </summary>
public class PropAccountEntity
{
    public bool Enabled { get; set; }
    public string Account { get; set; } = string.Empty;
    public PropFirm Firm { get; set; }
    public PropProgramme Programme { get; set; }
    public PropAccountType AccountType { get; set; }
    public decimal InitialCapital { get; set; }
    public string Currency { get; set; } = "USD";
    /// <summary>
    /// 0.0025 is a quarter of one percent; on 100000 of initial capital that is 250.
    /// </summary>
    public decimal SafetyMarginFraction { get; set; } = 0.0025m;
    /// <summary>
    /// ToList copies the shared defaults so changing one account never changes another.
    /// </summary>
    public List<int> WarnLevels { get; set; } = PropRuleConstants.DefaultWarnLevels.ToList();
    /// <summary>
    /// Seconds after which data counts as stale, 60 by default.
    /// </summary>
    public int StaleSeconds { get; set; } = 60;
    public decimal CommissionPerLot { get; set; } = 2.5m;
    /// <summary>
    /// 0.10 is ten percent.
    /// </summary>
    public decimal SlippageFraction { get; set; } = 0.10m;
    /// <summary>
    /// Null when no loss is assumed for trades without a stop.
    /// </summary>
    public decimal? AssumedLossWithoutStop { get; set; }
    public decimal? HighestKnownBalance { get; set; }
    public DateOnly? PurchaseDate { get; set; }
    public DateOnly? PhaseStart { get; set; }
    /// <summary>
    /// Starts as a new empty state, never null.
    /// </summary>
    public PropAccountStateEntity State { get; set; } = new();
}
