namespace CYRINO.Contracts.Dtos.PropRules;

/// <summary>
/// What the guard decided about an order. Every reason it would block, not merely the first.
/// </summary>
public class PropGuardVerdictDto
{
    /// <summary>False when prop protection was off for the account, in which case nothing blocks.</summary>
    public bool IsGuarded { get; set; }

    /// <summary>One entry per rule the order broke. Empty when it is allowed to go through.</summary>
    public IReadOnlyList<string> Reasons { get; set; } = [];

    /// <summary>
    /// Things worth knowing that block nothing.
    /// </summary>
    public IReadOnlyList<string> Warnings { get; set; } = [];

    /// <summary>True when a rule would be broken.</summary>
    public bool IsBlocked => Reasons.Count > 0;

    /// <summary>Equity as it would stand filled at the stop with the friction added.</summary>
    public decimal? ProjectedEquity { get; set; }

    /// <summary>The binding floor the projection was measured against.</summary>
    public decimal? Floor { get; set; }

    /// <summary>A verdict for an order that was not guarded.</summary>
    public static PropGuardVerdictDto NotGuarded { get; } = new();
}
