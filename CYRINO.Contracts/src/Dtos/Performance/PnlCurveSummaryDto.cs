namespace CYRINO.Contracts.Dtos.Performance;

/// <summary>
/// Summary statistics for an account's intraday P&amp;L curve: the day's high / low /
/// final value and the maximum peak-to-trough drawdown so far. All values are in the
/// account currency.
/// </summary>
public class PnlCurveSummaryDto
{
    /// <summary>Most recent sample value.</summary>
    public double? Last { get; set; }

    /// <summary>Highest sample value reached during the day.</summary>
    public double? High { get; set; }

    /// <summary>Lowest sample value reached during the day.</summary>
    public double? Low { get; set; }

    /// <summary>
    /// Largest peak-to-trough decline so far, expressed as a positive amount.
    /// </summary>
    public double? MaxDrawdown { get; set; }
}
