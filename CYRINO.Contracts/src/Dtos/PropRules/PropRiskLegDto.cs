namespace CYRINO.Contracts.Dtos.PropRules;

/// <summary>
/// One position leg the guard measures risk on.
/// </summary>
public class PropRiskLegDto
{
    /// <summary>The leg as shown.</summary>
    public string Label { get; set; } = string.Empty;

    /// <summary>Which side of the book the leg sits on.</summary>
    public bool IsBuy { get; set; }

    /// <summary>Count, contracts or lots.</summary>
    public decimal Units { get; set; }

    /// <summary>Value per point per unit.</summary>
    public decimal? Multiplier { get; set; } = 1;

    /// <summary>The price the leg's risk is measured from.</summary>
    public decimal? FromPrice { get; set; }

    /// <summary>The protective stop in effect.</summary>
    public decimal? StopLoss { get; set; }

    /// <summary>Account-to-position currency rate; null when unknown.</summary>
    public decimal? ConversionRate { get; set; }

    /// <summary>The currency the leg's P/L is reported in.</summary>
    public string PnlCurrency { get; set; } = string.Empty;

    /// <summary>Whether the leg is denominated outside the account currency.</summary>
    public bool IsForeignCurrency { get; set; }

    /// <summary>Multiplier applied to the slippage allowance.</summary>
    public decimal SlippageMultiplier { get; set; } = 1;

    /// <summary>Commission owed for this leg.</summary>
    public decimal Commission { get; set; }
}
